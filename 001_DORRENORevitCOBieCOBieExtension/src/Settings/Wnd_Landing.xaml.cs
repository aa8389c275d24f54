using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DORRENO.Revit.COBie.COBieExtension.Contacts;
using Microsoft.Win32;
using System.IO;
using Shared = DORRENO.Revit.COBie.COBieExtension;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    /// <summary>
    /// Interaction logic for Wnd_Landing.xaml
    /// </summary>
    public partial class Wnd_Landing : Window
    {
        Document _doc;
        public bool SettingsFinished { get; set; }

        /// <summary>
        /// If the document has never been saved, PathName cannot give a directory and ProjectPath
        /// keeps its previous value.
        /// </summary>
        public Wnd_Landing(Document doc)
        {
            InitializeComponent();
            _doc = doc;
            try { SharedData.ProjectPath = Path.GetDirectoryName(doc.PathName); }
            catch { }
            SettingsFinished = false;
        }

        private void btn_ManageContacts_Click(object sender, RoutedEventArgs e)
        {
            // Load explicitly if we don't have it or if we have data from a different file
            if (SharedData.myXS == null || SharedData.myXS.DocumentPath != _doc.PathName)
                SharedData.myXS = new COBieXS(_doc);
            // Check if we were successful
            if (SharedData.myXS == null || SharedData.myXS.GetContactVM(SharedData.ParamMap) == null)
            {
                MessageBox.Show("Failed to read extensible storage, could not run command.", "Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Unlike the wizard's contacts command, this dialog edits a clone, so Cancel leaves
            // the stored contacts as they were.
            ContactDialogVM myVM = SharedData.myXS.GetContactVM(SharedData.ParamMap).Clone();
            myVM.isDirty = false;

            UIApplication uiApp = new UIApplication(_doc.Application);
            Wnd_Contacts win = new Wnd_Contacts(myVM, uiApp);
            win.Owner = this;
            if (win.ShowDialog() != true)
                return;
            if (!win.myVM.isDirty)
                return;

            // Update the manager
            SharedData.myXS.SetContactVM(win.myVM);
            SharedData.SaveData();

            // Another form of updating the reference for the current user...
            // Store in the references
            if (SharedData.myXS.GetRefMgr(SharedData.ParamMap).LoadException != null)
                return;

            if (string.IsNullOrEmpty(win.myVM.DefaultCreator))
                return;
            // Save off a reference with the current username
            ContactReference myRef = SharedData.myXS.GetRefMgr(SharedData.ParamMap).GetReference(SharedData.myXS.RevDoc.Application.Username);
            if (myRef == null)
            {
                // Create a new reference
                ContactReference newRef = new ContactReference(SharedData.myXS.RevDoc.Application.Username, win.myVM.DefaultCreator);
                SharedData.myXS.GetRefMgr(SharedData.ParamMap).AllReferences.Add(newRef);
            }
            else
            {
                myRef.ContactEmail = win.myVM.DefaultCreator;
            }
            // Save result to extensible storage
            SharedData.myXS.XSMgr.setFieldData(SharedData.XSContactIDsName, SharedData.myXS.GetRefMgr(SharedData.ParamMap).GetXml().OuterXml, "Store Contact References");
        }

        private void btn_DefaultSettings_Click(object sender, RoutedEventArgs e)
        {
            // Load explicitly if we don't have it or if we have data from a different file
            if (SharedData.myXS == null || SharedData.myXS.DocumentPath != _doc.PathName)
                SharedData.myXS = new COBieXS(_doc);
            // Check if we were successful
            if (SharedData.myXS == null || SharedData.myXS.GetSettingVM(SharedData.ParamMap) == null)
            {
                MessageBox.Show("Failed to read extensible storage, could not run command.", "Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Initialize automatic values if not initialized
            if (SharedData.myXS.GetSettingVM(SharedData.ParamMap)!=null)
                SharedData.myXS.GetSettingVM(SharedData.ParamMap).SettingMgr.InitializeAttributes(_doc, SharedData.myXS, SharedData.ParamMap);

            // The wizard gets a cloned, clean manager; its dirty flag afterwards means the user
            // edited something since opening.
            WizardVM myVM = new WizardVM(SharedData.myXS.GetSettingVM(SharedData.ParamMap).SettingMgr.Clone());
            myVM.SettingMgr.Clean(); // The current confuration is now the saved configuration

            UIApplication uiApp = new UIApplication(_doc.Application);
            Wnd_DefSettings win = new Wnd_DefSettings(myVM, uiApp);
            win.Owner = this;
            if (win.ShowDialog() != true)
                return;
            // A finished wizard with no edits counts as done, without writing anything.
            if (win.myVM.SettingMgr.isDirty)
            {
                // Update the manager
                SharedData.myXS.SetSettingVM(win.myVM);
                SharedData.SaveData();
            }

            SettingsFinished = true;
        }

        private void btn_Help_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.tools.example/cobieextension/help/index.html");
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btn_Finish_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btn_Mappings_Click(object sender, RoutedEventArgs e)
        {
            // Each open starts from a new Custom map marked clean, so IsDirty afterwards shows
            // only edits made in this dialog.
            ParameterMap paramMap = new ParameterMap(_doc, SharedData.myXS);
            paramMap.System = ParameterMap.ParameterSystems.Custom;
            paramMap.Clean();
            Wnd_Mappings win = new Wnd_Mappings(paramMap, _doc);
            if (win.ShowDialog() != true)
                return;
            // If it's dirty then save off a new set
            if (!win.myMap.IsDirty)
                return;

            // Save off
            SharedData.ParamMap = win.myMap;
            SharedData.SaveData();
        }
        private void btn_Import_Click(object sender, RoutedEventArgs e)
        {
            ContactDialogVM contactVM;
            SettingManager settingMgr;
            ParameterMap map;
            ContactDialogVM.ImportMode importMode;

            // All three kinds are offered here: contacts, settings and mappings.
            if (!SharedData.ImportData(true, true, true, out contactVM, out settingMgr, out map, out importMode))
                return;

            // For each valid import, update current extensible settings
            if (contactVM != null)
            {
                SharedData.myXS.GetContactVM(SharedData.ParamMap).ImportContacts(contactVM, importMode);
            }
            if (settingMgr != null)
            {
                SharedData.myXS.GetSettingVM(SharedData.ParamMap).SettingMgr = settingMgr;
                // Importing settings counts as finishing setup, the same as completing the wizard.
                SettingsFinished = true;
                // Try to update category names
                try { SharedData.myXS.GetSettingVM(SharedData.ParamMap).SettingMgr.General.UpdateCategoryNames(_doc); }
                catch { }
            }
            // If mappings were imported, set these
            if (map != null)
            {
                SharedData.ParamMap = map;
            }

            // If we did anything... save result to file
            SharedData.SaveData();
        }
        private void btn_Export_Click(object sender, RoutedEventArgs e)
        {
            // SharedData.myXS holds this document's data: SetupCommand loads it before the window
            // opens.
            SharedData.ExportData(SharedData.myXS.GetContactVM(SharedData.ParamMap), SharedData.myXS.GetSettingVM(SharedData.ParamMap).SettingMgr, SharedData.ParamMap);
        }
    }
}
