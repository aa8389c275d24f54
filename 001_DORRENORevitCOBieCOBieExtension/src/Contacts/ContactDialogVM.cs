/*
 * Holds the contact list behind a contact dialog, loading it from XML in the constructor and
 * writing it back through GetXmlNode. One contact at a time is edited through EditingContact:
 * CreateNewContact starts a new one, and SaveCurrent validates it and commits it into Contacts,
 * matching first by ID and then by email. ImportContacts merges contacts from XML or another view
 * model under one of three modes. Saving and importing both update the contact references held by
 * the shared reference manager. Any change to Contacts raises a ContactOptions notification so
 * bound option lists refresh.
 */
using DORRENO.Revit.COBie;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;

namespace DORRENO.Revit.COBie.COBieExtension.Contacts
{
    [DebuggerDisplay("ContactDialogVM, Dirty={isDirty}")]
    public class ContactDialogVM : NotifyBase
    {
        /// <summary>
        /// Replace clears the list first and drops references whose email no longer matches a
        /// contact. AddOverwrite copies incoming data onto a contact with the same email, and
        /// AddIgnore skips such incoming contacts.
        /// </summary>
        public enum ImportMode { Replace, AddOverwrite, AddIgnore };

        private Contact _editing;
        private bool _editMode;
        private Exception _loadError;
        /// <summary>
        /// Shown first in ContactOptions. When a new contact is saved with this or an empty value
        /// as Creator, the contact's own email is written instead.
        /// </summary>
        public const string selfCreating = "<This Contact>";

        public ObservableCollection<Contact> Contacts { get; set; }

        /// <summary>
        /// SelectMode is computed as the negation of this flag, so both notifications are raised on
        /// each real change.
        /// </summary>
        public bool EditMode
        {
            get { return _editMode; }
            set
            {
                if (_editMode == value) return;
                _editMode = value;
                OnPropertyChanged("EditMode");
                OnPropertyChanged("SelectMode");
            }
        }

        public bool SelectMode
        {
            get { return !EditMode; }
        }

        /// <summary>
        /// SelectedCreator is derived from the edited contact, so it is notified here too.
        /// </summary>
        public Contact EditingContact
        {
            get { return _editing; }
            set
            {
                if (_editing == value) return;
                _editing = value;
                OnPropertyChanged("EditingContact");
                OnPropertyChanged("SelectedCreator");
            }
        }

        /// <summary>
        /// Built fresh on every read: the placeholder first, then all emails sorted. Contacts with
        /// emails "b@x" and "a@x" give ["&lt;This Contact&gt;", "a@x", "b@x"].
        /// </summary>
        public List<string> ContactOptions
        {
            get
            {
                List<string> cont = new List<string>(); 
                cont.Add(selfCreating);
                cont.AddRange(Contacts.OrderBy(x => x.Email.Value).Select(x => x.Email.Value).ToList());

                return cont;
            }
        }

        /// <summary>
        /// Set to true after a committed save or any import, and copied by Clone. Nothing in this
        /// class sets it back to false.
        /// </summary>
        public bool isDirty { get; set; }

        
        /// <summary>
        /// The exception caught while parsing the constructor XML. It stays null when loading
        /// succeeded or the input was empty.
        /// </summary>
        public Exception LoadError
        { get { return _loadError; } }

        public string SelectedCreator
        {
            // Falls back from the stored creator to DefaultCreator, then to the placeholder. With
            // an empty Creator and DefaultCreator "a@x" present among the options, the result is
            // "a@x". If DefaultCreator is "z@x" and absent, the result is "<This Contact>".
            get
            {
                if (EditingContact == null)
                    return string.Empty;

                if (!string.IsNullOrEmpty(EditingContact.Creator.Value))
                    return EditingContact.Creator.Value;

                if (!string.IsNullOrEmpty(DefaultCreator) && ContactOptions.Contains(DefaultCreator))
                    return DefaultCreator;

                return selfCreating;
            }
            set
            {
                // Does nothing when no contact is being edited or the value is unchanged, so no
                // notification is raised in those cases.
                if (EditingContact == null || EditingContact.Creator.Value == value)
                    return;

                EditingContact.Creator.Value = value;
                OnPropertyChanged("SelectedCreator");
            }
        }

        public string DefaultCreator { get; set; }

        public Contact DefaultContact
        {
            get
            {
                // Matches on EmailText, while most other lookups here compare Email.Value. Returns
                // null when no contact has that email.
                return Contacts.FirstOrDefault(x => x.EmailText == DefaultCreator);
            }
        }

        public ContactDialogVM()
        {
            Contacts = new ObservableCollection<Contact>();
            // Subscribing here makes additions, removals and Clear refresh ContactOptions.
            Contacts.CollectionChanged += contChange;
        }

        public ContactDialogVM(string contactsXML, ReferenceManager RefMgr)
        {
            Contacts = new ObservableCollection<Contact>();
            Contacts.CollectionChanged += contChange;
            LoadFromXML(contactsXML, RefMgr);
        }

        public XmlNode GetXmlNode(XmlDocument xDoc)
        {
            // The ContactList element is created by xDoc but not appended to it, so the caller
            // must insert the returned node.
            XmlElement lst = xDoc.CreateElement("ContactList");

            foreach (var c in Contacts)
            {
                XmlElement cEl = xDoc.CreateElement("Contact");
                XmlAttribute cAt = xDoc.CreateAttribute("ID");
                cAt.Value = c.ID.ToString();
                cEl.Attributes.Append(cAt);

                foreach (var f in c.AllFields)
                    SharedData.AddXmlChild(cEl, f.DataType.ToString(), f.Value);

                //Add model user reference
                ContactReference reference = SharedData.myXS.GetRefMgr(SharedData.ParamMap).AllReferences.FirstOrDefault(x => x.ContactEmail == c.EmailText);
                // Only the first reference whose ContactEmail equals this contact's email is
                // written, as its RevitID.
                if (reference != null)
                {
                    XmlElement refElement = xDoc.CreateElement("Reference");
                    refElement.InnerText = reference.RevitID;
                    cEl.AppendChild(refElement);
                }
                lst.AppendChild(cEl);
            }

            return lst;
        }

        /// <summary>
        /// Parse and construction errors are returned rather than thrown. A null or empty input is
        /// treated as nothing to import and returns null. Every contact is built before the import
        /// starts, so a construction failure leaves the list as it was.
        /// </summary>
        public Exception ImportContacts(string contactsXML, ImportMode mode)
        {
            if (string.IsNullOrEmpty(contactsXML))
                return null;

            XmlDocument xDoc = new XmlDocument();

            try
            {
                xDoc.LoadXml(contactsXML);
                // GetElementsByTagName finds Contact elements at any depth, so the ContactList
                // wrapper written by GetXmlNode is accepted.
                var cNodes = xDoc.GetElementsByTagName("Contact");
                ImportContacts(cNodes.Cast<XmlNode>().Select(x => new Contact(x, SharedData.myXS.GetRefMgr(SharedData.ParamMap))).ToList(), mode);

            }
            catch (Exception ex)
            {
                return ex;
            }
            return null;
        }

        public void ImportContacts(ContactDialogVM importVM, ImportMode mode)
        {
            // The other view model's Contact instances are used directly, not cloned. Under
            // Replace or AddIgnore, the same objects end up in both lists.
            ImportContacts(importVM.Contacts, mode);
        }

        public void CreateNewContact()
        {
            // The new contact has empty fields and a CreatedOn of now.
            EditingContact = new Contact(string.Empty, string.Empty, string.Empty,
                                            string.Empty, DateTime.Now, "",
                                            "", "", "", "", "", "", "",
                                            "", "", "", "");

            // When DefaultCreator names an existing contact, Creator is preset and Dirty cleared
            // afterwards. Since SaveCurrent skips a contact that is not dirty, a new contact left
            // unedited is not added.
            Contact creator = Contacts.FirstOrDefault(x => x.Email.Value == DefaultCreator);
            if (!string.IsNullOrEmpty(DefaultCreator) && creator != null)
            {
                EditingContact.Creator.Value = creator.Email.Value;
                EditingContact.Dirty = false;
            }
            EditMode = true;
        }

        /// <summary>
        /// Returns false when the save is refused (a missing required field, a bad email or a
        /// cancelled email conflict) and leaves the edit pending. Otherwise returns true, with
        /// newSelection set to the contact now holding the data, or null when nothing was saved.
        /// </summary>
        public bool SaveCurrent(out Contact newSelection)
        {
            newSelection = null;
            if (EditingContact == null || !EditingContact.Dirty)
                return true;

            // CreatedOn is left out of this check even when marked required.
            var reqFields = EditingContact.AllFields.Where(x => x.Required == true && string.IsNullOrEmpty(x.Value) && x.DataType != ContactField.FieldType.CreatedOn).ToList();

            if (reqFields.Count > 0)
            {
                string msg = "The following fields are required but have no value:\n\n";
                foreach (var r in reqFields)
                    msg += r.FieldName + "\n";

                msg += "\nPlease enter a value for these fields before saving contact.  Contact was not saved.";

                MessageBox.Show(msg, "Missing Information", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            // Only needs at least one character on each side of an @: "a@b" passes, while "@b" and
            // "ab" fail.
            Regex emailPattern = new Regex(".+@.+");
            if (!emailPattern.IsMatch(EditingContact.Email.Value))
            {
                MessageBox.Show("The email you have entered is not valid, please enter a valid email address before proceeding.", "Invalid Email", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            // A matching ID means an existing contact was edited. Its fields are copied onto the
            // stored instance, so the object already in Contacts stays in place.
            Contact existingCont = Contacts.FirstOrDefault(x => x.ID.ToString() == EditingContact.ID.ToString());
            if (existingCont == null)
            {
                // A new ID with an email already in use: OK copies the entered data onto that
                // contact instead of adding a second contact with the same email.
                Contact emailMatch = Contacts.FirstOrDefault(x => x.Email.Value == EditingContact.Email.Value);
                if (emailMatch != null)
                {
                    switch (MessageBox.Show("The email you entered already exists as a contact, would you like to update the existing contact with the information entered?", "Email Conflict", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation))
                    {
                        case MessageBoxResult.OK:
                            if (EditingContact.Creator.Value == selfCreating || string.IsNullOrEmpty(EditingContact.Creator.Value))
                                EditingContact.Creator.Value = EditingContact.Email.Value;
                            
                            emailMatch.CloneFromExisting(EditingContact);
                            newSelection = emailMatch;
                            emailMatch.Dirty = false;
                            break;

                        case MessageBoxResult.Cancel:
                            return false;

                        // With OK and Cancel buttons this branch is not normally reached. It
                        // leaves newSelection null but still marks the list dirty.
                        default:
                            break;
                    }
                }
                else
                {
                    //if New Contact
                    if (EditingContact.Creator.Value == selfCreating || string.IsNullOrEmpty(EditingContact.Creator.Value))
                    {
                        // A new contact that creates itself also becomes DefaultCreator. The
                        // current Revit user's reference is then pointed at its email, and the
                        // whole reference list is written back to storage.
                        EditingContact.Creator.Value = EditingContact.Email.Value;
                    
                        DefaultCreator = EditingContact.Email.Value;

                        //Check for existing reference of the current user
                        ContactReference conRef = SharedData.myXS.GetRefMgr(SharedData.ParamMap).GetReference(SharedData.myXS.GetRefMgr(SharedData.ParamMap).RevitUserName);
                        if (conRef == null)
                        {
                            SharedData.myXS.GetRefMgr(SharedData.ParamMap).AllReferences.Add(new ContactReference(SharedData.myXS.GetRefMgr(SharedData.ParamMap).RevitUserName, DefaultCreator));
                            SharedData.myXS.XSMgr.setFieldData(SharedData.XSContactIDsName, SharedData.myXS.GetRefMgr(SharedData.ParamMap).GetXml().OuterXml, "Store Contact References");
                        }
                        else
                        {
                            //Overwrite Local Email
                            SharedData.myXS.GetRefMgr(SharedData.ParamMap).AllReferences.Remove(conRef);
                            // Replacing the reference keeps the old RevitID and swaps only the
                            // email.
                            SharedData.myXS.GetRefMgr(SharedData.ParamMap).AllReferences.Add(new ContactReference(conRef.RevitID, DefaultCreator));
                            SharedData.myXS.XSMgr.setFieldData(SharedData.XSContactIDsName, SharedData.myXS.GetRefMgr(SharedData.ParamMap).GetXml().OuterXml, "Store Contact References");
                        }
                        
                    }
                    // Dirty is cleared before the contact is added, so the stored contact starts
                    // unchanged.
                    EditingContact.Dirty = false;
                    Contacts.Add(EditingContact);
                    newSelection = EditingContact;
                }
            }
            else
            {
                existingCont.CloneFromExisting(EditingContact);
                newSelection = existingCont;
                existingCont.Dirty = false;
            }

            isDirty = true;
            return true;
        }

        public ContactDialogVM Clone()
        {
            // Contacts and the edited contact are cloned rather than shared. EditMode goes through
            // its setter, so the clone raises its own notifications. LoadError is not copied.
            ContactDialogVM clone = new ContactDialogVM();
            foreach (var c in Contacts)
                clone.Contacts.Add(c.Clone());

            clone.isDirty = isDirty;
            clone.EditMode = EditMode;
            clone.EditingContact = EditingContact != null ? EditingContact.Clone() : null;
            clone.DefaultCreator = DefaultCreator;

            return clone;
        }

        private void contChange(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("ContactOptions");
        }

        private void LoadFromXML(string contactsXML, ReferenceManager RefMgr)
        {
            if (string.IsNullOrEmpty(contactsXML))
                return;

            XmlDocument xDoc = new XmlDocument();
            try
            {
                // A parse error is stored in _loadError rather than thrown. Contacts added before
                // a failing Contact constructor stay in the list.
                xDoc.LoadXml(contactsXML);
                var cNodes = xDoc.GetElementsByTagName("Contact");
                foreach (XmlNode n in cNodes)
                {
                    Contacts.Add(new Contact(n, RefMgr));
                }

            }
            catch (Exception ex)
            {
                _loadError = ex;
            }
        }

        private void ImportContacts(IEnumerable<Contact> contacts, ImportMode mode)
        {
            // Clearing first makes Replace discard every existing contact before any incoming one
            // is added.
            if (mode == ImportMode.Replace)
                Contacts.Clear();

            foreach (var c in contacts)
            {
                switch (mode)
                {
                    case ImportMode.Replace:
                        Contacts.Add(c);
                        // Each contact added to the list subscribes to the reference manager.
                        // Existing contacts overwritten under AddOverwrite keep their current
                        // subscription.
                        c.SetupRefMgrSubscription(SharedData.myXS.GetRefMgr(SharedData.ParamMap));
                        break;

                    case ImportMode.AddIgnore:
                        if (Contacts.FirstOrDefault(x => x.Email.Value == c.Email.Value) == null)
                        {
                            Contacts.Add(c);
                            c.SetupRefMgrSubscription(SharedData.myXS.GetRefMgr(SharedData.ParamMap));
                        }
                        break;

                    case ImportMode.AddOverwrite:
                        Contact existing = Contacts.FirstOrDefault(x => x.Email.Value == c.Email.Value);
                        if (existing == null)
                        {
                            Contacts.Add(c);
                            c.SetupRefMgrSubscription(SharedData.myXS.GetRefMgr(SharedData.ParamMap));
                        }
                        else
                            existing.CloneFromExisting(c);

                        break;
                }
            }

            if (mode == ImportMode.Replace)
            {
                //Delete Contact Links
                var cntEmails = Contacts.Select(x => x.EmailText).ToList();
                // The ToList snapshot lets items be removed from AllReferences while looping. A
                // contact importing with an email not among the old contacts keeps its references
                // only if one already matches.
                foreach (var con in SharedData.myXS.GetRefMgr(SharedData.ParamMap).AllReferences.Where(x => !cntEmails.Contains(x.ContactEmail)).ToList())
                    SharedData.myXS.GetRefMgr(SharedData.ParamMap).AllReferences.Remove(con);
            }

            isDirty = true;
        }
    }
}
