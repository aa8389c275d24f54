using System.Diagnostics;
using Autodesk.Revit.DB;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    /// <summary>
    /// Whether the elements of one category are located by rooms or by spaces. The three option
    /// values are the choices the space page presets apply: Default, All MEP in spaces and MEP runs
    /// in spaces.
    /// </summary>
    [DebuggerDisplay("{Name} : {BICValue} asRoom={asRoom}")]
    public class CategoryData : NotifyBase
    {
        public enum RoomOptionTypes
        {
            Room,
            Space
        }

        #region Fields
        private string _name;
        private bool _asRoom;
        #endregion

        #region Properties
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name == value) return;
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// INVALID for a custom category known only by its name.
        /// </summary>
        public BuiltInCategory BICValue { get; }

        public RoomOptionTypes DefaultOption { get; }

        public RoomOptionTypes AllMepOption { get; }

        public RoomOptionTypes MepRunOption { get; }

        /// <summary>
        /// True locates the category by rooms, false by spaces.
        /// </summary>
        public bool asRoom
        {
            get { return _asRoom; }
            set
            {
                if (_asRoom == value) return;
                _asRoom = value;
                isDirty = true;
                OnPropertyChanged("asRoom");
                OnPropertyChanged("asSpace");
            }
        }

        /// <summary>
        /// The inverse of asRoom, for the second radio button; a false write is ignored.
        /// </summary>
        public bool asSpace
        {
            get { return !_asRoom; }
            set { if (value) { asRoom = false; } }
        }

        /// <summary>
        /// The current choice as the value stored in the settings XML.
        /// </summary>
        public RoomOptionTypes RoomOption
        {
            get { return _asRoom ? RoomOptionTypes.Room : RoomOptionTypes.Space; }
        }

        public bool isDirty { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Starts on the default option, clean.
        /// </summary>
        public CategoryData(string name, BuiltInCategory bic, RoomOptionTypes defaultOption, RoomOptionTypes allMepOption, RoomOptionTypes mepRunOption)
        {
            _name = name;
            BICValue = bic;
            DefaultOption = defaultOption;
            AllMepOption = allMepOption;
            MepRunOption = mepRunOption;
            _asRoom = (defaultOption == RoomOptionTypes.Room);
        }
        #endregion

        #region Methods
        public CategoryData Clone()
        {
            return new CategoryData(Name, BICValue, DefaultOption, AllMepOption, MepRunOption) { _asRoom = _asRoom, isDirty = isDirty };
        }
        #endregion
    }
}
