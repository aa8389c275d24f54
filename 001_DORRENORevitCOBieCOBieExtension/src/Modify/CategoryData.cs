using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace DORRENO.Revit.COBie.COBieExtension.Modify
{
    /// <summary>
    /// A category in the Select Elements dialog with its types. Checking it checks all of its
    /// types and their instances.
    /// </summary>
    public class CategoryData : NotifyBase
    {
        private bool _checked;

        public string CategoryName { get; }
        public BuiltInCategory BIC { get; }
        public List<TypeData> Types { get; }

        public bool isChecked {
            get { return _checked; }
            set {
                if (_checked == value) return;
                _checked = value;
                foreach (TypeData t in Types) {
                    t.isChecked = value;
                }
                OnPropertyChanged(nameof(isChecked));
            }
        }

        /// <summary>
        /// The category starts checked only when all of its types and instances are.
        /// </summary>
        public CategoryData(string name, BuiltInCategory bic, List<TypeData> types) {
            CategoryName = name;
            BIC = bic;
            Types = types;
            _checked = types.All(x => x.isChecked && x.Instances.All(y => y.isChecked));
        }
    }

    /// <summary>
    /// An element type with the COBie type flag as its check, and its instances. Checking it
    /// checks all of its instances.
    /// </summary>
    public class TypeData : NotifyBase
    {
        private bool _checked;

        public string Name { get; }
        public int ElemID { get; }
        public List<InstanceData> Instances { get; } = new List<InstanceData>();

        public bool isChecked {
            get { return _checked; }
            set {
                // The instances follow even when the type already had this value, so checking
                // the category also checks the unchecked instances of a checked type.
                foreach (InstanceData i in Instances) {
                    i.isChecked = value;
                }
                if (_checked == value) return;
                _checked = value;
                OnPropertyChanged(nameof(isChecked));
            }
        }

        public TypeData(string name, int elemID, bool isChecked) {
            Name = name;
            ElemID = elemID;
            _checked = isChecked;
        }
    }

    /// <summary>
    /// An element instance with the COBie instance flag as its check.
    /// </summary>
    public class InstanceData : NotifyBase
    {
        private bool _checked;

        public string Name { get; }
        public int ElemID { get; }

        public bool isChecked {
            get { return _checked; }
            set {
                if (_checked == value) return;
                _checked = value;
                OnPropertyChanged(nameof(isChecked));
            }
        }

        public InstanceData(string name, int elemID, bool isChecked) {
            Name = name;
            ElemID = elemID;
            _checked = isChecked;
        }
    }
}
