using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using DORRENO.Revit.COBie.COBieExtension.Contacts;

namespace DORRENO.Revit.COBie.COBieExtension.Modify
{
    /// <summary>
    /// Data of the Modify Fields dialog: the fields to fill and the options they are filled with.
    /// </summary>
    public class FieldsVM : NotifyBase
    {
        private string _contactEmail;
        private bool _useElementID;
        private bool _cobieOnly = true;
        private bool _ungroup;

        /// <summary>
        /// The sheet/column pairs the Modify Fields command knows how to fill. "All" stands for
        /// the columns every sheet has, set on both instances and types.
        /// </summary>
        public List<FieldData> AllFields { get; } = new List<FieldData> {
            new FieldData("All", "CreatedBy"),
            new FieldData("All", "CreatedOn"),
            new FieldData("All", "ExtIdentifier"),
            new FieldData("Facility", "Name"),
            new FieldData("Facility", "ProjectName"),
            new FieldData("Floor", "Name"),
            new FieldData("Floor", "Elevation"),
            new FieldData("Space", "Name"),
            new FieldData("Space", "GrossArea"),
            new FieldData("Space", "NetArea"),
            new FieldData("Type", "Name"),
            new FieldData("Type", "Category"),
            new FieldData("Type", "Description"),
            new FieldData("Type", "Manufacturer"),
            new FieldData("Type", "ModelNumber"),
            new FieldData("Type", "ReplacementCost"),
            new FieldData("Component", "Name"),
            new FieldData("Component", "Space"),
            new FieldData("System", "Name"),
            new FieldData("System", "Category")
        };

        /// <summary>
        /// The emails of the document's contacts, one of which is written as CreatedBy.
        /// </summary>
        public List<string> ContactEmails { get; }

        public string SelectedContactEmail {
            get { return _contactEmail; }
            set {
                if (_contactEmail == value) return;
                _contactEmail = value;
                OnPropertyChanged(nameof(SelectedContactEmail));
            }
        }

        /// <summary>
        /// ExtIdentifier gets the element id when true, the UniqueId when false.
        /// </summary>
        public bool UseElementID {
            get { return _useElementID; }
            set {
                if (_useElementID == value) return;
                _useElementID = value;
                OnPropertyChanged(nameof(UseElementID));
                OnPropertyChanged(nameof(UseUniqueID));
            }
        }

        public bool UseUniqueID {
            get { return !UseElementID; }
            set { UseElementID = !value; }
        }

        /// <summary>
        /// Only elements that the export would write are changed.
        /// </summary>
        public bool COBieElementsOnly {
            get { return _cobieOnly; }
            set {
                if (_cobieOnly == value) return;
                _cobieOnly = value;
                OnPropertyChanged(nameof(COBieElementsOnly));
            }
        }

        /// <summary>
        /// Grouped elements are ungrouped so they can be changed; otherwise they are left alone.
        /// </summary>
        public bool Ungroup {
            get { return _ungroup; }
            set {
                if (_ungroup == value) return;
                _ungroup = value;
                OnPropertyChanged(nameof(Ungroup));
            }
        }

        /// <summary>
        /// The creator starts as the contact the current Revit user claimed, if any.
        /// </summary>
        public FieldsVM(Document doc) {
            ContactEmails = SharedData.myXS.GetContactVM(SharedData.ParamMap).Contacts.Select(x => x.EmailText).OrderBy(x => x).ToList();
            ContactReference userRef = SharedData.myXS.GetRefMgr(SharedData.ParamMap).GetReference(doc.Application.Username);
            _contactEmail = userRef == null ? null : ContactEmails.FirstOrDefault(x => x == userRef.ContactEmail);
        }
    }
}
