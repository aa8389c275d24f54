/*
 * Holds one Revit parameter's name and level (instance or type) with a checked flag that marks it
 * dirty whenever the flag changes.
 */
using System.Diagnostics;
using Autodesk.Revit.DB;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    /// <summary>
    /// One Revit parameter offered for the COBie Attributes worksheet. Checked parameters are
    /// exported.
    /// </summary>
    [DebuggerDisplay("{ParamName} Instance={IsInstance} Checked={IsChecked}")]
    public class ParameterData : NotifyBase
    {
        private bool _checked;

        public string ParamName { get; }

        public bool IsInstance { get; }

        public bool IsChecked
        {
            get { return _checked; }
            set
            {
                if (_checked == value) return;
                _checked = value;
                // Only a caller writing IsDirty clears it again, so checking and then unchecking a
                // parameter still leaves it dirty.
                IsDirty = true;
                OnPropertyChanged("IsChecked");
            }
        }

        public bool IsDirty { get; set; }

        public ParameterData(Parameter p, bool isInstance)
        {
            ParamName = p.Definition.Name;
            IsInstance = isInstance;
        }

        /// <summary>
        /// The copy writes the backing field, so cloning raises no notification and keeps the
        /// source's dirty state as it is.
        /// </summary>
        private ParameterData(ParameterData cloneBase)
        {
            ParamName = cloneBase.ParamName;
            IsInstance = cloneBase.IsInstance;
            _checked = cloneBase._checked;
            IsDirty = cloneBase.IsDirty;
        }

        public ParameterData Clone()
        {
            return new ParameterData(this);
        }
    }
}
