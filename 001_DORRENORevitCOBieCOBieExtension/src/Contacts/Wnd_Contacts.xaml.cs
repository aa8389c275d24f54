/*
 * Code-behind for the contacts dialog. It routes toolbar and keyboard commands to a
 * ContactDialogVM, which holds the contact list and the contact being edited. Selecting a list
 * item loads a clone into EditingContact, so edits do not touch the list until SaveCurrent
 * succeeds. Claim and detach links record which contact belongs to the current Revit user in the
 * shared reference manager. Those two links also write the serialized references back to storage.
 * Closing with unsaved list changes asks for confirmation unless the dialog finished through Save
 * and Close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using xlConnector;
using DORRENO.Common.CMI.StartupTools;

namespace DORRENO.Revit.COBie.COBieExtension.Contacts
{
    /// <summary>
    /// Interaction logic for Wnd_Contacts.xaml
    /// </summary>
    public partial class Wnd_Contacts : Window
    {
        #region Public Properties
        /// <summary>
        /// Also serves as the window's DataContext, so the XAML bindings read from it.
        /// </summary>
        public ContactDialogVM myVM { get; set; }
        #endregion


        #region Routed Commands
        /// <summary>
        /// Static, so these commands and their gestures are shared by every instance of the window.
        /// </summary>
        public static RoutedCommand cmdNew = new RoutedCommand();
        public static RoutedCommand cmdSave = new RoutedCommand();
        public static RoutedCommand cmdSaveClose = new RoutedCommand();
        public static RoutedCommand cmdSaveNew = new RoutedCommand();
        public static RoutedCommand cmdEdit = new RoutedCommand();
        public static RoutedCommand cmdRemove = new RoutedCommand();
        public static RoutedCommand cmdImport = new RoutedCommand();
        public static RoutedCommand cmdExport = new RoutedCommand();
        public static RoutedCommand cmdCancel = new RoutedCommand();
        public static RoutedCommand cmdHelp = new RoutedCommand();
        #endregion

        #region Private Properties
        /// <summary>
        /// Used only to query the Classification Manager for a classification.
        /// </summary>
        private UIApplication _app = null;
        #endregion

        public Wnd_Contacts(ContactDialogVM VM, UIApplication uiApp)
            : base()
        {
            InitializeComponent();

            myVM = VM;
            this.DataContext = myVM;

            _app = uiApp;

            #region Command/Event Bindings
            cmdNew.InputGestures.Add(new KeyGesture(Key.N, ModifierKeys.Control));
            cmdSave.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Control));
            cmdEdit.InputGestures.Add(new KeyGesture(Key.F2));
            cmdRemove.InputGestures.Add(new KeyGesture(Key.Delete));
            cmdCancel.InputGestures.Add(new KeyGesture(Key.Escape));
            cmdHelp.InputGestures.Add(new KeyGesture(Key.F1));

            // Save and SaveNew need edit mode with a contact loaded, Edit needs a selection while
            // not editing, Remove needs a selection, and the rest are always enabled.
            CommandBinding CBnew = new CommandBinding(cmdNew, exec_New, Avail_Always);
            CommandBinding CBsave = new CommandBinding(cmdSave, exec_Save, Avail_IsEditing);
            CommandBinding CBsaveclose = new CommandBinding(cmdSaveClose, exec_SaveClose, Avail_Always);
            CommandBinding CBsavenew = new CommandBinding(cmdSaveNew, exec_SaveNew, Avail_IsEditing);
            CommandBinding CBedit = new CommandBinding(cmdEdit, exec_Edit, Avail_Edit);
            CommandBinding CBremove = new CommandBinding(cmdRemove, exec_Remove, Avail_Remove);
            CommandBinding CBimport = new CommandBinding(cmdImport, exec_Import, Avail_Always);
            CommandBinding CBexport = new CommandBinding(cmdExport, exec_Export, Avail_Always);
            CommandBinding CBcancel = new CommandBinding(cmdCancel, exec_Cancel, Avail_Always);
            CommandBinding CBhelp = new CommandBinding(cmdHelp, exec_Help, Avail_Always);
            #endregion

            CommandBindings.Add(CBnew);
            CommandBindings.Add(CBsave);
            CommandBindings.Add(CBsaveclose);
            CommandBindings.Add(CBsavenew);
            CommandBindings.Add(CBedit);
            CommandBindings.Add(CBremove);
            CommandBindings.Add(CBimport);
            CommandBindings.Add(CBexport);
            CommandBindings.Add(CBcancel);
            CommandBindings.Add(CBhelp);

            //Create my Buttons
            btn_New.Command = cmdNew;
            btn_Save.Command = cmdSave;
            btn_SaveClose.Command = cmdSaveClose;
            btn_SaveNew.Command = cmdSaveNew;
            btn_Edit.Command = cmdEdit;
            btn_Remove.Command = cmdRemove;
            btn_Import.Command = cmdImport;
            btn_Export.Command = cmdExport;
            btn_Cancel.Command = cmdCancel;
            btn_Help.Command = cmdHelp;

            // With no contacts, a blank contact dated now is created for entry. Otherwise
            // selecting the first item fires SelectionChanged, which loads a clone of it.
            if (myVM.Contacts.Count == 0)
            {
                myVM.EditingContact = new Contact(string.Empty, string.Empty, string.Empty, string.Empty, DateTime.Now,
                    string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                    string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
            }
            else
            {
                lb_Contacts.SelectedItem = myVM.Contacts[0];
            }
        }


        #region Command Exec.

        private void exec_New(object sender, ExecutedRoutedEventArgs e)
        {
            // The prompt appears only when the edited contact has changes. Answering No discards
            // them, and a failed save cancels creating the new contact.
            if ((myVM.EditingContact != null) && myVM.EditingContact.Dirty)
            {
                if (System.Windows.MessageBox.Show("You have unsaved changes, would you like to save the current contact before creating a new one?", "Save Changes", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Contact saved;
                    bool result = myVM.SaveCurrent(out saved);

                    //Exit if the data was not saved to a contact.
                    if (!result) return;

                    if (saved != null)
                        lb_Contacts.SelectedItem = saved;
                }
            }

            myVM.CreateNewContact();
        }

        private void exec_Save(object sender, ExecutedRoutedEventArgs e)
        {
            Contact saved;
            bool result = myVM.SaveCurrent(out saved);

            //Exit if the data was not saved to a contact.
            if (!result) return;

            // Editing ends only after a successful save; on failure the form stays editable.
            myVM.EditMode = false;
            // Reselecting the saved contact makes SelectionChanged load a fresh clone of it.
            if (saved != null)
                lb_Contacts.SelectedItem = saved;
        }

        private void exec_SaveClose(object sender, ExecutedRoutedEventArgs e)
        {
            Contact saved;
            bool result = myVM.SaveCurrent(out saved);

            //Exit if the data was not saved to a contact.
            if (!result) return;

            myVM.EditMode = false;
            if (saved != null)
                lb_Contacts.SelectedItem = saved;

            // Setting DialogResult closes the window, and Window_Closing skips its prompt because
            // the result is true.
            DialogResult = true;
        }

        private void exec_SaveNew(object sender, ExecutedRoutedEventArgs e)
        {
            Contact saved;
            bool result = myVM.SaveCurrent(out saved);
            // Edit mode is left as it is, so a new contact can be entered straight away.
            if (result)
            {
                myVM.CreateNewContact();
            }
        }

        private void exec_Edit(object sender, ExecutedRoutedEventArgs e)
        {
            myVM.EditMode = true;
        }

        private void exec_Remove(object sender, ExecutedRoutedEventArgs e)
        {
            // Removes the contact selected in the list, not the clone in EditingContact.
            Contact current = lb_Contacts.SelectedItem as Contact;
            if (current == null) return;

            myVM.Contacts.Remove(current);
            // Marks the list changed, so cancelling the dialog will ask for confirmation.
            myVM.isDirty = true;

            if (myVM.Contacts.Count > 0)
            {
                lb_Contacts.SelectedItem = myVM.Contacts[0];
            }
            else
            {
                lb_Contacts.SelectedItem = null;
                // After the last contact is removed, a fresh contact is opened in edit mode so one
                // can be entered at once.
                myVM.EditingContact = new Contact(ContactDialogVM.selfCreating, string.Empty, string.Empty, string.Empty, DateTime.Now, string.Empty, string.Empty, string.Empty,
                    string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                myVM.EditMode = true;
            }

            // References are keyed by Revit user, so the removed contact's is found by its email.
            ContactReference removal = SharedData.myXS.GetRefMgr(SharedData.ParamMap).AllReferences.FirstOrDefault(x => x.ContactEmail == current.EmailText);
            if (removal != null)
            {
                SharedData.myXS.GetRefMgr(SharedData.ParamMap).AllReferences.Remove(removal);
            }
        }

        private void exec_Import(object sender, ExecutedRoutedEventArgs e)
        {
            ContactDialogVM newData;
            Settings.SettingManager newSettings;
            ParameterMap mapped;
            ContactDialogVM.ImportMode mode;

            // Any out value may be null. Only non-null parts replace current data, and SaveData
            // runs after every successful import.
            if (SharedData.ImportData(true, false, false, out newData, out newSettings, out mapped, out mode))
            {
                if (newData != null)
                {
                    myVM.ImportContacts(newData, mode);
                }

                if (newSettings != null)
                {
                    SharedData.myXS.GetSettingVM(SharedData.ParamMap).SettingMgr = newSettings;
                }

                if (mapped != null)
                {
                    SharedData.ParamMap = mapped;
                }

                SharedData.SaveData();
            }

            // Makes sure something is selected and loaded after an import when contacts exist.
            if ((myVM.Contacts.Count > 0) && (lb_Contacts.SelectedItem == null))
            {
                lb_Contacts.SelectedItem = myVM.Contacts[0];
            }
        }

        private void exec_Export(object sender, ExecutedRoutedEventArgs e)
        {
            // Only the contacts are exported; the other two parts are passed as null.
            SharedData.ExportData(myVM, null, null);
        }

        private void exec_Cancel(object sender, ExecutedRoutedEventArgs e)
        {
            // Closes with a false result; Window_Closing still asks for confirmation if the list
            // changed.
            DialogResult = false;
        }

        private void exec_Help(object sender, ExecutedRoutedEventArgs e)
        {
            // Opens the help page with the system's default handler.
            System.Diagnostics.Process.Start("http://www.help-site.example/cobieextension/help/index.html");
        }
        #endregion


        #region Command Available
        private void Avail_Always(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            // Marking the event handled stops the CanExecute query from routing further.
            e.Handled = true;
        }

        private void Avail_Edit(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ((lb_Contacts.SelectedIndex != -1) && (!myVM.EditMode));
            e.Handled = true;
        }

        private void Avail_Remove(object sender, CanExecuteRoutedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected.
            e.CanExecute = (lb_Contacts.SelectedIndex == -1) ? false : true;
            e.Handled = true;
        }

        private void Avail_IsEditing(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ((myVM.EditMode) && (myVM.EditingContact != null));
            e.Handled = true;
        }
        #endregion


        #region Events
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item is used. Cloning keeps edits away from the list item until
            // a save.
            if (e.AddedItems.Count > 0)
            {
                Contact c = e.AddedItems[0] as Contact;
                if (c != null)
                {
                    myVM.EditingContact = c.Clone();
                }
            }
        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock txt = sender as TextBlock;
            if (txt == null) return;

            Contact c = txt.DataContext as Contact;
            if (c == null) return;

            // The clicked TextBlock's Tag picks the action; any other tag does nothing.
            string mode = txt.Tag.ToString();
            switch (mode)
            {
                case "claim":
                    // Adds a reference tying the current Revit user to this contact's email,
                    // stores the whole reference list as XML in the contact IDs field, and makes
                    // this contact the default creator.
                    SharedData.myXS.GetRefMgr(SharedData.ParamMap).AllReferences.Add(new ContactReference(SharedData.myXS.GetRefMgr(SharedData.ParamMap).RevitUserName, c.EmailText));
                    SharedData.myXS.XSMgr.setFieldData(SharedData.XSContactIDsName, SharedData.myXS.GetRefMgr(SharedData.ParamMap).GetXml().OuterXml, "Store Contact References");
                    myVM.DefaultCreator = c.EmailText;
                    break;
                case "detach":
                    // Looks up the current user's reference by Revit user name. Storage is
                    // rewritten only when one was found and removed.
                    ContactReference userRef = SharedData.myXS.GetRefMgr(SharedData.ParamMap).GetReference(SharedData.myXS.GetRefMgr(SharedData.ParamMap).RevitUserName);
                    if (userRef != null)
                    {
                        SharedData.myXS.GetRefMgr(SharedData.ParamMap).AllReferences.Remove(userRef);
                        SharedData.myXS.XSMgr.setFieldData(SharedData.XSContactIDsName, SharedData.myXS.GetRefMgr(SharedData.ParamMap).GetXml().OuterXml, "Store Contact References");
                    }
                    break;
                default:
                    break;
            }
        }

        private void btn_CMSelect_Click(object sender, RoutedEventArgs e)
        {
            if (myVM.EditingContact != null)
            {
                string val = CMBridge.GetContactClassification(_app);
                // An empty or null result leaves the classification alone. Setting Value marks
                // that field dirty and raises its change events.
                if (!string.IsNullOrEmpty(val))
                    myVM.EditingContact.Classification.Value = val;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            #region Editor Contacts
            // No prompt is shown when nothing changed or when Save and Close set the result to
            // true. Answering No cancels the close.
            if ((!myVM.isDirty) || (DialogResult == true))
            {
                return;
            }

            if (System.Windows.MessageBox.Show("You have made changes to contacts, if you cancel any changes made since you opened this dialog will be lost.  To save your contacts press 'No' below and then select 'Finish' from the main dialog.\n\nDo you wish to proceed?", "Confirm Lose Changes", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                e.Cancel = true;
            }
            #endregion
        }
        #endregion
    }
}
