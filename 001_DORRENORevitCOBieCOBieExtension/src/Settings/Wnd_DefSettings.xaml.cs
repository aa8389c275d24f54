/*
 * Hosts the settings wizard as a window bound to a WizardVM and wires eight static routed commands
 * to its own buttons and to buttons on the shared finalize control, so navigation, save, import,
 * export, contacts and finish all run through the handlers below. Saving copies the view model's
 * setting manager into the shared extensible-storage object, persists it through
 * SharedData.SaveData and then marks the working copy clean. That isDirty flag is what both the
 * save handler and the closing prompt test. Contact editing and import write into the same shared
 * SharedData state. Closing with unsaved changes offers to save, to discard by reloading from
 * storage, or to stay open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DORRENO.Revit.COBie.COBieExtension.Contacts;
using Shared = DORRENO.Revit.COBie.COBieExtension;
using Microsoft.Win32;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    /// <summary>
    /// Interaction logic for Wnd_DefSettings.xaml
    /// </summary>
    public partial class Wnd_DefSettings : Window
    {
        /// <summary>
        /// Kept for the contacts dialog and for reading the active document when category names are
        /// refreshed after an import.
        /// </summary>
        private UIApplication _app;

        /// <summary>
        /// Static, so every instance of the window shares these command objects; handlers attach
        /// per instance through CommandBindings in the constructor.
        /// </summary>
        public static RoutedCommand cmdNext = new RoutedCommand();
        public static RoutedCommand cmdPrev = new RoutedCommand();
        public static RoutedCommand cmdSave = new RoutedCommand();
        public static RoutedCommand cmdImport = new RoutedCommand();
        public static RoutedCommand cmdExport = new RoutedCommand();
        public static RoutedCommand cmdFinish = new RoutedCommand();
        public static RoutedCommand cmdSaveExport = new RoutedCommand();
        public static RoutedCommand cmdContacts = new RoutedCommand();

        public WizardVM myVM { get; set; }

        public Wnd_DefSettings(WizardVM vm, UIApplication uiApp)
        {
            InitializeComponent();
            myVM = vm;
            // Lets the XAML bindings read page and setting state from the wizard view model.
            this.DataContext = myVM;
            _app = uiApp;

            // Setup command program bindings
            cmdNext.InputGestures.Add(new KeyGesture(Key.Next));
            // Key.Next and Key.Prior are the Page Down and Page Up keys, so those keys step
            // through the pages; save and import also answer to Ctrl+S and Ctrl+I.
            cmdPrev.InputGestures.Add(new KeyGesture(Key.Prior));
            cmdSave.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Control));
            cmdImport.InputGestures.Add(new KeyGesture(Key.I, ModifierKeys.Control));

            // Each binding pairs a command with its executor and a can-execute check; Next and
            // Previous are enabled only while the view model reports a page in that direction, and
            // Finish is always enabled.
            CommandBinding cmdBindingNext = new CommandBinding(cmdNext, exec_Next, Avail_Forward);
            CommandBinding cmdBindingPrev = new CommandBinding(cmdPrev, exec_Previous, Avail_Back);
            CommandBinding cmdBindingSave = new CommandBinding(cmdSave, exec_Save, Avail_Always);
            CommandBinding cmdBindingSaveExport = new CommandBinding(cmdSaveExport, exec_SaveExport, Avail_Always);
            CommandBinding cmdBindingImport = new CommandBinding(cmdImport, exec_Import, Avail_Always);
            CommandBinding cmdBindingExport = new CommandBinding(cmdExport, exec_Export, Avail_Always);
            CommandBinding cmdBindingFinish = new CommandBinding(cmdFinish, exec_Finish, Avail_Finish);
            CommandBinding cmdBindingContacts = new CommandBinding(cmdContacts, exec_Contacts, Avail_Always);

            this.CommandBindings.Add(cmdBindingNext);
            this.CommandBindings.Add(cmdBindingPrev);
            this.CommandBindings.Add(cmdBindingSave);
            this.CommandBindings.Add(cmdBindingSaveExport);
            this.CommandBindings.Add(cmdBindingImport);
            this.CommandBindings.Add(cmdBindingExport);
            this.CommandBindings.Add(cmdBindingFinish);
            this.CommandBindings.Add(cmdBindingContacts);

            // Tie command to the buttons
            btn_Next.Command = cmdNext;
            btn_Prev.Command = cmdPrev;

            btn_Save.Command = cmdSave;
            // The finalize control's buttons reuse these commands, so clicking them runs this
            // window's handlers instead of needing handlers of their own.
            SharedData.FinalizeControl.btn_Save.Command = cmdSave;
            SharedData.FinalizeControl.btn_SaveExport.Command = cmdSaveExport;

            btn_Import.Command = cmdImport;
            btn_Export.Command = cmdExport;
            btn_Finish.Command = cmdFinish;
            SharedData.FinalizeControl.btn_Finish.Command = cmdFinish;
            SharedData.FinalizeControl.btn_Contacts.Command = cmdContacts;
        }

        private void exec_Next(object sender, ExecutedRoutedEventArgs e)
        {
            myVM.NextPage();
        }
        
        private void exec_Previous(object sender, ExecutedRoutedEventArgs e)
        {
            myVM.PreviousPage();
        }

        private void exec_Save(object sender, ExecutedRoutedEventArgs e)
        {
            // If the settings manager has been modified it should be saved
            if (myVM.SettingMgr.isDirty)
            {
                try
                {
                    // The setting manager is cloned into a fresh WizardVM before it is handed to
                    // the shared storage object, which keeps the window's own view model as the
                    // working copy.
                    SharedData.myXS.SetSettingVM(new WizardVM(myVM.SettingMgr.Clone()));
                    SharedData.SaveData();
                    myVM.SettingMgr.Clean(); // The current confuration is now the saved configuration
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Failed to save settings:\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Save Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                    // Returning here skips the success message and leaves the dirty flag set, so
                    // closing the window will still prompt about unsaved changes.
                    return;
                }
            }
            // Also shown when nothing was dirty, in which case no save took place.
            MessageBox.Show("Settings saved to project successfully.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void exec_SaveExport(object sender, ExecutedRoutedEventArgs e)
        {
            // exec_Save returns nothing and reports failure only in a message box, so the export
            // below runs whether or not the save succeeded.
            exec_Save(sender, e);
            exec_Export(sender, e);
        }

        private void exec_Contacts(object sender, ExecutedRoutedEventArgs e)
        {
            // Open up contact utility, exchange current set of data
            // When complete, check dirty flag, save new set if so
            if (SharedData.myXS.GetContactVM(SharedData.ParamMap) == null)
                return;
            // The contact view model is fetched again here and handed to the dialog; the dialog's
            // isDirty flag afterwards decides whether anything is saved.
            Wnd_Contacts win = new Wnd_Contacts(SharedData.myXS.GetContactVM(SharedData.ParamMap), _app);
            win.Owner = this;
            if (win.ShowDialog() != true)
                return;
            // Else they saved so save it
            if (!win.myVM.isDirty)
                return;
            // Persisted before the reference step, so the contact changes are kept even when that
            // step returns early.
            SharedData.SaveData();

            // If the reference manager failed to load, the references are neither updated nor
            // rewritten.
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

        private void exec_Import(object sender, ExecutedRoutedEventArgs e)
        {
            ContactDialogVM contactVM;
            SettingManager settingMgr;
            ParameterMap map;
            ContactDialogVM.ImportMode importMode;

            // A false return ends the import before anything is saved; after that, each out value
            // that is null is treated as a part that was not imported.
            if (!SharedData.ImportData(false, true, false, out contactVM, out settingMgr, out map, out importMode))
                return;

            // For each valid import, update current extensible settings
            if (contactVM != null)
            {
                SharedData.myXS.GetContactVM(SharedData.ParamMap).ImportContacts(contactVM, importMode);
            }
            if (settingMgr != null)
            {
                // The imported manager replaces the window's working one outright rather than
                // being merged; category names are then refreshed against the active document, and
                // any failure there is ignored so the import still completes.
                myVM.SettingMgr = settingMgr;
                // Try to update category names
                try { myVM.SettingMgr.General.UpdateCategoryNames(_app.ActiveUIDocument.Document); }
                catch { }
            }
            // If mappings were imported, set these
            if (map != null)
            {
                // Mappings go straight to the shared parameter map that every later GetContactVM
                // and GetRefMgr call receives.
                SharedData.ParamMap = map;
            }

            // If we did anything... save result to file
            SharedData.SaveData();
        }
        private void exec_Export(object sender, ExecutedRoutedEventArgs e)
        {
            // Only the settings are exported; contacts and mappings are passed as null.
            SharedData.ExportData(null, myVM.SettingMgr, null);
        }
        private void exec_Finish(object sender, ExecutedRoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog and makes ShowDialog return true to the
            // caller.
            DialogResult = true;
        }

        private void Avail_Always(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void Avail_Back(object sender, CanExecuteRoutedEventArgs e)
        {
            // Re-evaluated whenever WPF requeries commands, so the Previous button and Page Up
            // follow the current page.
            e.CanExecute = myVM.BackAvailable;
            e.Handled = true;
        }

        private void Avail_Forward(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = myVM.ForwardAvailable;
            e.Handled = true;
        }
        private void Avail_Finish(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // A window with no unsaved changes closes without a prompt.
            if (myVM.SettingMgr.isDirty)
            {
                switch (MessageBox.Show("You have unsaved changes.  If you cancel your settings will not be saved and your project will not be set up; do you wish to save your settings and finalize before closing?", "Save Changes?", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning))
                {
                    // Saving with a null sender and null args works because exec_Save reads
                    // neither of them.
                    case MessageBoxResult.Yes:
                        // Save and finalize option
                        exec_Save(null, null);
                        myVM.SelectPage(Shared.SharedData.Pages.General); // Go back to the first page (current page will be invalid)
                        // Closes as finished, so the caller sees a true dialog result.
                        DialogResult = true;
                        break;
                    case MessageBoxResult.No:
                        // Build a new clean set of attributes...
                        myVM.SettingMgr.SetFromXml((SharedData.myXS.XSMgr != null && !SharedData.myXS.XSMgr.StartupError) ? SharedData.myXS.XSMgr.getFieldData(SharedData.XSDataName, true) : string.Empty);
                        myVM.SelectPage(Shared.SharedData.Pages.General); // Go back to the first page (current page will be invalid)
                        break;
                    case MessageBoxResult.Cancel:
                        // Cancelling the close keeps the window open with the edits intact.
                        e.Cancel = true;
                        break;
                }
            }
        }
    }
}
