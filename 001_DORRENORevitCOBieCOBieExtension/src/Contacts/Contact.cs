using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Security.Principal;
using static DORRENO.Revit.COBie.COBieExtension.Settings.Enums;
using System.Collections.Specialized;

namespace DORRENO.Revit.COBie.COBieExtension.Contacts
{
    [System.Diagnostics.DebuggerDisplay("{EmailText}")]
    public class Contact : NotifyBase
    {
        #region Properties

        /// <summary>
        /// The list of all fields belonging to this Contact
        /// </summary>
        public List<ContactField> AllFields { get; set; }
        /// <summary>
        /// Get the list of required fields belonging to this Contact. Need filter out ExternalID field when Contact Strategy is not Mapped in General tab
        /// </summary>
        public List<ContactField> RequiredFields => AllFields.Where(x => x.Required == true && x.DataType != ContactField.FieldType.Unknown && x.DataType != ContactField.FieldType.CreatedOn && (x.DataType != ContactField.FieldType.ExternalID || SharedData.myXS.GetSettingVM(SharedData.ParamMap).SettingMgr.General.IDType == IDStyle.Mapped)).ToList();
        /// <summary>
        /// Get the list of optional fields belonging to this Contact. Need to filter out ExternalID field when Contact Strategy is not Mapped in General tab
        /// </summary>
        public List<ContactField> OptionalFields => AllFields.Where(x => x.Required != true && x.DataType != ContactField.FieldType.Unknown && x.DataType != ContactField.FieldType.CreatedOn && (x.DataType != ContactField.FieldType.ExternalID || SharedData.myXS.GetSettingVM(SharedData.ParamMap).SettingMgr.General.IDType == IDStyle.Mapped)).ToList();

        /// <summary>
        /// The value of the contact's Email field
        /// </summary>
        public string EmailText
        {
            // An empty string when there is no Email field, so ToString and the debugger display
            // never show null.
            get { return Email == null ? string.Empty : Email.Value; }
        }

        /// <summary>
        /// The Creator field of the Contact
        /// </summary>
        public ContactField Creator { get { return AllFields.FirstOrDefault(x => x.DataType == ContactField.FieldType.CreatedBy); } }
        /// <summary>
        /// The created on field of the Contact
        /// </summary>
        public ContactField CreationTime { get { return AllFields.FirstOrDefault(x => x.DataType == ContactField.FieldType.CreatedOn); } }
        public Guid ID { get; }
        /// <summary>
        /// Whether this contact has been modified since the last save
        /// </summary>
        public bool Dirty
        {
            get { return AllFields.Any(x => x.Dirty) || Creator.Dirty; }
            // Assigning either true or false clears every field's flag. The setter can only mark
            // the contact clean.
            set
            {
                Creator.Dirty = false;
                foreach (var f in AllFields) f.Dirty = false;
            }
        }

        /// <summary>
        /// Whether the current Revit user can claim this contact
        /// </summary>
        public bool CanClaim
        {
            // True whenever the current Revit user has no reference at all. It does not depend on
            // this contact, so every contact gives the same answer.
            get { return SharedData.myXS.GetRefMgr(SharedData.ParamMap).AllReferences.FirstOrDefault(x => x.RevitID == SharedData.myXS.GetRefMgr(SharedData.ParamMap).RevitUserName) == null; }
        }
        /// <summary>
        /// Whether the current Revit user already has this Contact, which means they can detach it
        /// </summary>
        public bool CanDetach
        {
            get
            {
                ContactReference refr = SharedData.myXS.GetRefMgr(SharedData.ParamMap).GetReference(SharedData.myXS.GetRefMgr(SharedData.ParamMap).RevitUserName);
                if (refr == null)
                {
                    return false;
                }
                else
                {
                    // Ordinal, case-sensitive comparison, so emails differing only in case do not
                    // count as this contact.
                    return refr.ContactEmail == EmailText;
                }
            }
        }

        /// <summary>
        /// The Email field of the Contact
        /// </summary>
        public ContactField Email { get{return AllFields.FirstOrDefault(x => x.DataType == ContactField.FieldType.Email);} }
        /// <summary>
        /// The FirstName field of the Contact
        /// </summary>
        public ContactField FirstName { get { return AllFields.FirstOrDefault(x => x.DataType == ContactField.FieldType.FirstName); } }
        /// <summary>
        /// The LastName field of the Contact
        /// </summary>
        public ContactField LastName { get { return AllFields.FirstOrDefault(x => x.DataType == ContactField.FieldType.LastName); } }
        /// <summary>
        /// The Company field of the Contact
        /// </summary>
        public ContactField Company { get { return AllFields.FirstOrDefault(x => x.DataType == ContactField.FieldType.Company); } }
        /// <summary>
        /// The Department field of the Contact
        /// </summary>
        public ContactField Department { get { return AllFields.FirstOrDefault(x => x.DataType == ContactField.FieldType.Department); } }
        /// <summary>
        /// The OrganizationCode field of the Contact
        /// </summary>
        public ContactField OrganizationCode { get { return AllFields.FirstOrDefault(x => x.DataType == ContactField.FieldType.OrganizationCode); } }
        /// <summary>
        /// The Phone field of the Contact
        /// </summary>
        public ContactField Phone { get { return AllFields.FirstOrDefault(x => x.DataType == ContactField.FieldType.Phone); } }
        /// <summary>
        /// The Street field of the Contact
        /// </summary>
        public ContactField Street { get { return AllFields.FirstOrDefault(x => x.DataType == ContactField.FieldType.Street); } }
        /// <summary>
        /// The POBox field of the Contact
        /// </summary>
        public ContactField POBox { get { return AllFields.FirstOrDefault(x => x.DataType == ContactField.FieldType.POBox); } }
        /// <summary>
        /// The Town field of the Contact
        /// </summary>
        public ContactField Town { get { return AllFields.FirstOrDefault(x => x.DataType == ContactField.FieldType.Town); } }
        /// <summary>
        /// The State field of the Contact
        /// </summary>
        public ContactField State { get { return AllFields.FirstOrDefault(x => x.DataType == ContactField.FieldType.State); } }
        /// <summary>
        /// The Zip field of the Contact
        /// </summary>
        public ContactField Zip { get { return AllFields.FirstOrDefault(x => x.DataType == ContactField.FieldType.Zip); } }
        /// <summary>
        /// The Country field of the Contact
        /// </summary>
        public ContactField Country { get { return AllFields.FirstOrDefault(x => x.DataType == ContactField.FieldType.Country); } }
        /// <summary>
        /// The Classification field of the Contact
        /// </summary>
        public ContactField Classification { get { return AllFields.FirstOrDefault(x => x.DataType == ContactField.FieldType.Classification); } }
        /// <summary>
        /// The ExternalID field of the Contact
        /// </summary>
        public ContactField ExternalId { get { return AllFields.FirstOrDefault(x => x.DataType == ContactField.FieldType.ExternalID); } }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a blank Contact with a generated internal ID and no reference
        /// </summary>
        /// <param name="contactCreator">The name of the Revit user creating the Contact</param>
        /// <param name="email">The text of the Email field</param>
        /// <param name="company">The text of the Company field. Required.</param>
        /// <param name="phone">The text of the Phone field. Required.</param>
        /// <param name="creationTime">The text of the Date Created field. This is an override, normally you should omit this parameter to save the current time as the creation time.</param>
        /// <param name="firstName">The text of the FirstName field</param>
        /// <param name="lastName">The text of the LastName field</param>
        /// <param name="department">The text of the Department field</param>
        /// <param name="orgCode">The text of the OrganizationCode field</param>
        /// <param name="street">The text of the Street field</param>
        /// <param name="POBox">The text of the POBox field</param>
        /// <param name="town">The text of the Town field</param>
        /// <param name="state">The text of the State field</param>
        /// <param name="zip">The text of the Zip field</param>
        /// <param name="country">The text of the Country field</param>
        /// <param name="IDOverride">Defines a known value of the contact's internal ID. Only specify this if you know what you are doing.</param>
        public Contact(string contactCreator, string email, string company, string phone, DateTime? creationTime, string firstName = "", string lastName = "", string department = "", string orgCode = "", string street = "", string POBox = "", string town = "", string state = "", string zip = "", string country = "", string IDOverride = "", string classification = "")
        {
            // A non-empty override must be a valid Guid string, or Guid.Parse throws.
            ID = string.IsNullOrEmpty(IDOverride) ? Guid.NewGuid() : Guid.Parse(IDOverride);
            AllFields = new List<ContactField>
            {
                new ContactField(ContactField.FieldType.CreatedBy, contactCreator),
                creationTime == null ? new ContactField(ContactField.FieldType.CreatedOn, DateTime.Now.ToString()) : new ContactField(ContactField.FieldType.CreatedOn, creationTime.ToString()),
                new ContactField(ContactField.FieldType.Email, email), new ContactField(ContactField.FieldType.FirstName, firstName),
                new ContactField(ContactField.FieldType.LastName, lastName),
                new ContactField(ContactField.FieldType.Company, company),
                new ContactField(ContactField.FieldType.Department, department),
                new ContactField(ContactField.FieldType.OrganizationCode, orgCode),
                new ContactField(ContactField.FieldType.Phone, phone),
                new ContactField(ContactField.FieldType.Street, street), new ContactField(ContactField.FieldType.POBox, POBox),
                new ContactField(ContactField.FieldType.Town, town),
                new ContactField(ContactField.FieldType.State, state),
                new ContactField(ContactField.FieldType.Zip, zip),
                new ContactField(ContactField.FieldType.Country, country),
                new ContactField(ContactField.FieldType.Classification,classification),
                new ContactField(ContactField.FieldType.ExternalID,ID.ToString())
            };

            // Lets Email edits raise EmailText notifications through FieldChange.
            foreach (var c in AllFields)
            {
                c.ValueChanged += FieldChange;
            }

            // This constructor subscribes to the shared manager itself. The XML constructor does
            // not, and relies on SetupRefMgrSubscription.
            SharedData.myXS.GetRefMgr(SharedData.ParamMap).AllReferences.CollectionChanged += refsChanged;
        }
        /// <summary>
        /// Creates a Contact from stored XML data
        /// </summary>
        /// <param name="contactNode">The XML node of the contact read from the store</param>
        /// <param name="refMgr">The reference manager. It is needed because the Contact holds the reference, but the ReferenceManager handles outside world.</param>
        public Contact(XmlNode contactNode, ReferenceManager refMgr)
        {
            // A node with no attributes gets a new Guid on every load, so its ID is not stable
            // across reads. Any attribute present means an "ID" attribute holding a Guid string is
            // expected.
            ID = contactNode.Attributes.Count == 0 ? Guid.NewGuid() : new Guid(contactNode.Attributes["ID"].Value);
            AllFields = new List<ContactField>();
            foreach (XmlNode n in contactNode.ChildNodes)
            {
                // Reset for each child so only the Reference element triggers the reference update
                // below.
                string refId = string.Empty;
                if (n.Name == "Creator")
                {
                    AllFields.Add(new ContactField(ContactField.FieldType.CreatedBy, n.InnerText));
                }
                else if (n.Name == "Reference")
                {
                    refId = n.InnerText;
                }
                else
                {
                    // Every child name other than Creator and Reference must match a FieldType
                    // member name exactly, case included; otherwise Enum.Parse throws and the
                    // contact is not built.
                    AllFields.Add(new ContactField((ContactField.FieldType)Enum.Parse(typeof(ContactField.FieldType), n.Name),
                        n.InnerText));
                }
                // This runs after every child, but refId is only non-empty on the Reference
                // element. EmailText is read at that moment, so the Email element must come before
                // Reference for the reference to be keyed by this contact's email.
                if (!string.IsNullOrEmpty(refId) && refMgr != null && refMgr.LoadException == null)
                {
                    // References are matched by email. An existing one keeps its entry and only
                    // has its Revit user replaced by the stored one.
                    var existingRef = refMgr.AllReferences.FirstOrDefault(x => x.ContactEmail == EmailText);
                    if (existingRef == null)
                    {
                        refMgr.AllReferences.Add(new ContactReference(refId, EmailText));
                    }
                    else
                    {
                        existingRef.RevitID = refId;
                    }
                }
            }
            // If the contact file doesn't have a ExternalID set for some unknow reason, we give it one.
            if (AllFields.FirstOrDefault(x => x.DataType == ContactField.FieldType.ExternalID) == null)
            {
                // Falls back to the internal ID, the same default the other constructor uses.
                AllFields.Add(new ContactField(ContactField.FieldType.ExternalID, ID.ToString()));
            }

            // If the contact file doesn't have creation time set, we give it the time of created.
            if (CreationTime == null)
            {
                // The load time is used as the creation time, so it changes on each load until the
                // contact is saved with a CreatedOn element.
                AllFields.Add(new ContactField(ContactField.FieldType.CreatedOn, DateTime.Now.ToString()));
            }

            // Lets Email edits raise EmailText notifications through FieldChange, as in the other
            // constructor.
            foreach (var c in AllFields)
            {
                c.ValueChanged += FieldChange;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Replaces the values of this Contact's fields with those of another's. Is used to load new data from files.
        /// </summary>
        /// <param name="c">The Contact to clone values from</param>
        public void CloneFromExisting(Contact c)
        {
            // Only fields this contact already has are updated. A field type the source lacks
            // keeps its value. The ID is not copied.
            foreach (var ownField in AllFields)
            {
                var cField = c.AllFields.FirstOrDefault(x => x.DataType == ownField.DataType);
                if (cField != null) ownField.Value = cField.Value;
            }
        }
        /// <summary>
        /// Creates a new copy of this Contact
        /// </summary>
        /// <returns>A dirty clone of this Contact</returns>
        public Contact Clone()
        {
            // The clone keeps the same internal ID. ExternalId is set after construction because
            // the constructor fills it with the ID string, which would lose a mapped external
            // value.
            return new Contact(Creator.Value, Email.Value, Company.Value, Phone.Value, CreationTime.ValueAsDate, FirstName.Value, LastName.Value, Department.Value,
               OrganizationCode.Value, Street.Value, POBox.Value, Town.Value, State.Value, Zip.Value, Country.Value, ID.ToString(), Classification.Value) { ExternalId = { Value = ExternalId.Value } };
        }
        public override string ToString()
        {
            return EmailText;
        }
        /// <summary>
        /// Subscribes to changes in a full collection of contact references
        /// </summary>
        /// <param name="mgr">The full collection</param>
        public void SetupRefMgrSubscription(ReferenceManager mgr)
        {
            // Each call adds another handler, so calling it twice raises each notification twice.
            mgr.AllReferences.CollectionChanged += refsChanged;
        }
        private void FieldChange(ContactField sender, string oldValue, string newValue)
        {
            // Only Email changes are forwarded, because EmailText is the only derived property
            // bound to a field value.
            if (sender.DataType == ContactField.FieldType.Email)
            {
                OnPropertyChanged("EmailText");
            }
        }
        private void refsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Both properties read the shared reference manager, so any add, remove or replace
            // there can change them.
            OnPropertyChanged("CanClaim");
            OnPropertyChanged("CanDetach");
        }
        #endregion
    }
}
