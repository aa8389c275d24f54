/*
 * Describes one page of a settings wizard: its heading, description, button label, selection state
 * and the WPF control shown as the page body. The constructor picks the texts and control from the
 * page kind, then binds that control to the manager's General settings. Selection changes are
 * announced through NotifyBase so bound views can follow which page is active.
 */
using System.Diagnostics;
using System.Windows;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    /// <summary>
    /// The debugger shows the page by its Title, which tells the wizard pages apart while stepping.
    /// </summary>
    [DebuggerDisplay("{Title}")]
    public class SettingPage : NotifyBase
    {
        #region fields
        private bool _isSelected;
        /// <summary>
        /// Set once in the constructor and only exposed through WizardContent, so a page keeps the
        /// same control for its lifetime.
        /// </summary>
        private readonly FrameworkElement _content;
        #endregion

        #region properties
        public string Title { get; }

        public string Description { get; }

        public string ButtonText { get; }

        /// <summary>
        /// The property-change notice uses the exact lowercase name, so bindings must use
        /// "isSelected" as written.
        /// </summary>
        public bool isSelected
        {
            get { return _isSelected; }
            set
            {
                // Raising the notice only on a real change keeps repeated assignments of the same
                // value from refreshing bound views.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("isSelected");
                }
            }
        }

        public SharedData.Pages Page { get; }

        public FrameworkElement WizardContent => _content;
        #endregion

        #region constructor
        /// <summary>
        /// The page kind decides every text and the control, while the manager only supplies the
        /// binding source.
        /// </summary>
        public SettingPage(SharedData.Pages pageType, SettingManager mgr)
        {
            Page = pageType;

            #region switch
            switch(Page)
            {
                #region case
                case SharedData.Pages.General:
                    Title = "General";
                    Description = "These settings affect all elements across multiple COBie worksheets.";
                    ButtonText = "General";
                    // Only the General page starts selected, going through the setter; every other
                    // page keeps the false default, so the wizard opens on General.
                    isSelected = true;
                    _content = new UC_General();
                    break;
                #endregion

                #region case
                case SharedData.Pages.Space:
                    Title = "Space";
                    Description = "Choose whether or not Revit elements are located by Rooms or Spaces.";
                    ButtonText = "Space";
                    _content = new UC_Spaces();
                    break;
                #endregion

                #region case
                case SharedData.Pages.Type:
                    Title = "Type";
                    Description = "Specify properties for the COBie type spreadsheet.";
                    ButtonText = "Type";
                    _content = new UC_Type();
                    break;
                #endregion

                #region case
                case SharedData.Pages.Component:
                    Title = "Component";
                    Description = "Specify properties for the COBie component spreadsheet.";
                    ButtonText = "Component";
                    _content = new UC_Component();
                    break;
                #endregion

                #region case
                case SharedData.Pages.System:
                    Title = "System";
                    Description = "Specify properties for the COBie system spreadsheet.";
                    ButtonText = "System";
                    _content = new UC_System();
                    break;
                #endregion

                #region case
                case SharedData.Pages.Attribute:
                    Title = "Attribute";
                    Description = "Choose other Revit parameters to export to the COBie Attributes worksheet.";
                    ButtonText = "Attribute";
                    _content = new UC_Attributes();
                    break;
                #endregion

                #region case
                case SharedData.Pages.Coordinate:
                    Title = "Coordinate";
                    Description = "Specify the data used when documenting the coordinates of items in a COBie spreadsheet.";
                    ButtonText = "Coordinate";
                    _content = new UC_Coords();
                    break;
                #endregion

                #region case
                case SharedData.Pages.Schedules:
                    Title = "Schedules";
                    Description = "Choose which Revit schedules to create in your model to help with editing individual COBie fields.";
                    ButtonText = "Schedules";
                    _content = new UC_Schedules();
                    break;
                #endregion

                #region case
                case SharedData.Pages.Finalize:
                    Title = "Finalize";
                    Description = "Perform any final tasks before setting up your model for COBie.";
                    ButtonText = "Finalize";
                    // Unlike the other cases, the Finalize control is taken from SharedData rather
                    // than created here.
                    _content = SharedData.FinalizeControl;
                    break; 
                #endregion
            }
            #endregion

            // Every page's control gets the same General settings object as its DataContext, so
            // all wizard pages bind against one shared source.
            _content.DataContext = mgr.General;
        } 
        #endregion
    }
}
