/*
 * Represents one field of a COBie Contact row, identified by its FieldType. The type alone decides
 * the field's display label, its COBie column on the Contact sheet, and whether it is required.
 * Value holds the text. A real change to it marks the field dirty, raises ValueChanged, and then
 * notifies bindings about Value and ValueAsDate. The remaining properties drive the Classification
 * Manager controls, which only the Classification field can use.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace DORRENO.Revit.COBie.COBieExtension.Contacts
{
    [System.Diagnostics.DebuggerDisplay("{DataType} : {FieldName} : {RequiredText}")]
    public class ContactField : NotifyBase
    {
        /// <summary>
        /// Handlers get the text before and after the change, and they are called only when the
        /// text actually differs.
        /// </summary>
        public delegate void ValueChangeHandler(ContactField sender, string oldValue, string newValue);
        public event ValueChangeHandler ValueChanged;

        /// <summary>
        /// Unknown is not handled by any switch below, so it gets the "-Error-" label, an empty
        /// COBie column and a null requirement.
        /// </summary>
        public enum FieldType
        {
            Unknown,
            CreatedBy,
            CreatedOn,
            Email,
            FirstName,
            LastName,
            Company,
            Department,
            OrganizationCode,
            Phone,
            Street,
            POBox,
            Town,
            State,
            Zip,
            Country,
            Classification,
            ExternalID
        }

        /// <summary>
        /// Set by every real change to Value and cleared by the constructor; otherwise it changes
        /// only through the Dirty setter.
        /// </summary>
        private bool _dirty;
        /// <summary>
        /// Starting at empty means a constructor call with the default empty value leaves the text
        /// unchanged.
        /// </summary>
        private string _val = string.Empty;


        /// <summary>
        /// Every derived property reads this, but setting it raises no change notification, so
        /// bound labels do not refresh if it changes after construction.
        /// </summary>
        public FieldType DataType { get; set; }

        #region Informational Feeds
        public string FieldName
        {
            get
            {
                // User-facing label; it is not always the same as the COBie column name given by
                // COBieColumn.
                switch (DataType)
                {
                    case FieldType.CreatedBy:
                        return "Created By";
                    case FieldType.CreatedOn:
                        return "Created On";
                    case FieldType.Email:
                        return "Email";
                    case FieldType.FirstName:
                        return "First/Given Name";
                    case FieldType.LastName:
                        return "Last/Family Name";
                    case FieldType.Company:
                        return "Company";
                    case FieldType.Department:
                        return "Department";
                    case FieldType.OrganizationCode:
                        return "Organization Code";
                    case FieldType.Phone:
                        return "Phone";
                    case FieldType.Street:
                        return "Street";
                    case FieldType.POBox:
                        return "Post Office (P.O.) Box";
                    case FieldType.Town:
                        return "Town";
                    case FieldType.State:
                        return "State/Region";
                    case FieldType.Zip:
                        return "Zip/Postal Code";
                    case FieldType.Country:
                        return "Country";
                    case FieldType.Classification:
                        return "Classification";
                    case FieldType.ExternalID:
                        return "External Identifier";
                    default:
                        return "-Error-";
                }
            }
        }

        public string DisplayText
        {
            get
            {
                return FieldName;
            }
        }

        /// <summary>
        /// All fields of this class map to the same worksheet.
        /// </summary>
        public string COBieWorksheet
        {
            get
            {
                return "Contact";
            }
        }

        public string COBieColumn
        {
            get
            {
                // Column names differ from the labels in several places, for example FirstName
                // becomes GivenName, Zip becomes PostalCode and Classification becomes Category.
                switch (DataType)
                {
                    case FieldType.CreatedBy:
                        return "CreatedBy";
                    case FieldType.CreatedOn:
                        return "CreatedOn";
                    case FieldType.Email:
                        return "Email";
                    case FieldType.FirstName:
                        return "GivenName";
                    case FieldType.LastName:
                        return "FamilyName";
                    case FieldType.Company:
                        return "Company";
                    case FieldType.Department:
                        return "Department";
                    case FieldType.OrganizationCode:
                        return "OrganizationCode";
                    case FieldType.Phone:
                        return "Phone";
                    case FieldType.Street:
                        return "Street";
                    case FieldType.POBox:
                        return "PostalBox";
                    case FieldType.Town:
                        return "Town";
                    case FieldType.State:
                        return "StateRegion";
                    case FieldType.Zip:
                        return "PostalCode";
                    case FieldType.Country:
                        return "Country";
                    case FieldType.Classification:
                        return "Category";
                    case FieldType.ExternalID:
                        return "ExtIdentifier";
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Three states: true means a value is needed, false means explicitly optional, and null
        /// means required only if specified.
        /// </summary>
        public bool? Required
        {
            get
            {
                return GetRequirement(DataType);
            }
        }
        #endregion


        #region Presented Data Properties
        public string Value
        {
            get
            {
                return _val;
            }
            set
            {
                // Assigning the same text does nothing: the field is not marked dirty and no
                // events fire.
                if (_val != value)
                {
                    var oldVal = _val;
                    _val = value;
                    // Dirty is set before any handler runs, so handlers already see the field as
                    // changed.
                    Dirty = true;

                    // ValueChanged subscribers run before the property-change notifications.
                    if (ValueChanged != null)
                    {
                        ValueChanged(this, oldVal, _val);
                    }

                    OnPropertyChanged("Value");
                    // ValueAsDate is computed from the same text, so its bindings must be
                    // refreshed too.
                    OnPropertyChanged("ValueAsDate");
                }
            }
        }

        public DateTime? ValueAsDate
        {
            get
            {
                // Parses with the current culture, and the catch-all turns empty, null or
                // unparsable text into null rather than an error.
                try
                {
                    return DateTime.Parse(_val);
                }
                catch
                {
                    return null;
                }
            }
        }

        public PopupData PopUpInfo
        {
            get
            {
                // Returns the first popup whose DataField matches this type, or null when none
                // does.
                return SharedData.puReader.ContactPopups.FirstOrDefault(x => x.DataField == DataType);
            }
        }

        public string RequiredText
        {
            get
            {
                // Maps the three states: true gives "Yes", false gives "No" (ExternalID), and null
                // gives "If Specified" (for example Street).
                return (Required.HasValue ? (Required == true ? "Yes" : "No") : "If Specified");
            }
        }
        #endregion


        #region Control Properties
        /// <summary>
        /// A plain flag that raises no change notification.
        /// </summary>
        public bool Dirty
        {
            get { return _dirty; }
            set { _dirty = value; }
        }
        #endregion


        #region Classification Manager Properties
        public bool ShowClassificationSelection
        {
            get
            {
                return (DataType == FieldType.Classification);
            }
        }

        public bool AllowCMSelection
        {
            get
            {
                // Selection needs both the Classification field and a live Classification Manager
                // connection.
                return (DataType == FieldType.Classification && CMBridge.HasClassificationManagerConnection);
            }
        }

        public string CMTooltip
        {
            get
            {
                return CMBridge.ConnectionFeedback;
            }
        }

        public bool ShowCMTooltip
        {
            get
            {
                // This is also true for every field other than Classification, because
                // AllowCMSelection is false for them.
                return !AllowCMSelection;
            }
        }
        #endregion


        public ContactField(FieldType typ, string val="")
        {
            DataType = typ;
            // Goes through the setter, so a non-empty val marks the field dirty; that flag is
            // reset on the next line.
            Value = val;

            //Reset this to false, because Value will set it to true.
            Dirty = false;
        }

        /// <summary>
        /// Static so the requirement can be looked up without an instance; CreatedOn has no case
        /// and falls to the default, so it is treated as "If Specified".
        /// </summary>
        public static bool? GetRequirement(FieldType typ)
        {
            switch (typ)
            {
                case FieldType.CreatedBy:
                    return true;
                case FieldType.Email:
                    return true;
                case FieldType.FirstName:
                    return null;
                case FieldType.LastName:
                    return null;
                case FieldType.Company:
                    return true;
                case FieldType.Department:
                    return null;
                case FieldType.OrganizationCode:
                    return null;
                case FieldType.Phone:
                    return true;
                case FieldType.Street:
                    return null;
                case FieldType.POBox:
                    return null;
                case FieldType.Town:
                    return null;
                case FieldType.State:
                    return null;
                case FieldType.Zip:
                    return null;
                case FieldType.Country:
                    return null;
                case FieldType.Classification:
                    return true;
                case FieldType.ExternalID:
                    return false;
                default:
                    return null;
            }
        }
    }
}
