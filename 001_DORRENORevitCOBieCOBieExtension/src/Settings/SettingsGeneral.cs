/*
 * Holds the general export options edited in a settings control, as bindable properties over
 * private fields. Most setters skip a repeat value, mark the object dirty and raise
 * PropertyChanged both for themselves and for any paired property computed from the same field,
 * such as radio-button pairs over one bool or enum. The constructor seeds a fixed list of Revit
 * categories, and UpdateCategoryNames and GetAttributes later refresh that list and the
 * per-category parameter list from an open Document. isDirty combines this object's own flag with
 * the flags of the category rows, the parameter rows and four naming configurations, and Clean
 * resets all of them. Clone gives a copy whose collections and naming configurations are separate
 * objects, and the read-only lookups return help-popup entries from a shared reader by fixed key.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.DB;


namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    /// <summary>
    /// Part of the COBieSetting system.  Handles most of the checkbox filters within the COBieSettingControl
    /// </summary>
    public class SettingsGeneral : NotifyBase
    {
        #region Fields
        /// <summary>
        /// Set only by this class's own setters. The category rows, parameter rows and naming
        /// configurations keep their own flags, which isDirty reads alongside this one and Clean
        /// clears together with it.
        /// </summary>
        private bool _dirty;

        /// <summary>
        /// One field backs UseRevitID, UseGUID, UseMappedID and IDType, so at most one of the three
        /// flags reads true at a time. It starts as GlobalId, so UseGUID is checked on a new
        /// instance.
        /// </summary>
        private Enums.IDStyle _id = Enums.IDStyle.GlobalId;
        /// <summary>
        /// One bool backs both USTemplate and UKTemplate. True means US, and UKTemplate is its
        /// negation, so the two can never both be checked.
        /// </summary>
        private bool _usTemp = true;
        /// <summary>
        /// The unit and standard fields have no initializer, so they start at the zero value of
        /// their enum.
        /// </summary>
        private Enums.LinearUnit _lin;
        private Enums.AreaUnit _area;
        private Enums.VolumeUnit _vol;
        private Enums.MeasurementStandards _standard;
        /// <summary>
        /// Free-text standard name. AllowMeasurementOverride is true only when _standard is Other,
        /// but the stored text is kept whatever the standard is.
        /// </summary>
        private string _measureName = string.Empty;
        /// <summary>
        /// Each naming configuration is built with its own NamingTypes value. Replacing one through
        /// its property marks this object dirty, while edits inside it are reported through its own
        /// IsDirty.
        /// </summary>
        private NamingConfiguration _nameSpaces = new NamingConfiguration(Enums.NamingTypes.Spaces);
        /// <summary>
        /// _optZones and _optComponents have no initializer and start at the zero value of
        /// ListOptions.
        /// </summary>
        private Enums.ListOptions _optZones;
        private NamingConfiguration _nameType = new NamingConfiguration(Enums.NamingTypes.Types);
        /// <summary>
        /// Priority defaults are first OmniClass, second the zero value of PriorityOptions, third
        /// Keynote and fourth NA. The fourth has no setter and is assigned only here, so it stays
        /// NA for the life of the object.
        /// </summary>
        private Enums.PriorityOptions _firstPriority = Enums.PriorityOptions.OmniClass;
        private Enums.PriorityOptions _secondPriority;
        private Enums.PriorityOptions _thirdPriority = Enums.PriorityOptions.Keynote;
        private Enums.PriorityOptions _fourthPriority = Enums.PriorityOptions.NA;
        private bool _typePropDesc;
        private NamingConfiguration _nameComponent = new NamingConfiguration(Enums.NamingTypes.Components);
        private NamingConfiguration _nameSystem = new NamingConfiguration(Enums.NamingTypes.Systems);
        /// <summary>
        /// Starts at LeaveBlank; SystemCategoryOption writes it and SystemCategoryOptions lists the
        /// display text for every member.
        /// </summary>
        private Enums.SystemCategoryOptions _systemCategory = Enums.SystemCategoryOptions.LeaveBlank;
        private bool _compInSys;
        private Enums.ListOptions _optComponents;
        /// <summary>
        /// The four bounding flags start true, so each ...ByLocationPoint property reads false on a
        /// new instance.
        /// </summary>
        private bool _famBounding = true;
        private bool _floorBounding = true;
        private bool _roomBounding = true;
        private bool _spaceBounding = true;
        /// <summary>
        /// Inclusion toggles, all true on a new instance. Each is read and written only through its
        /// matching bool property.
        /// </summary>
        private bool _fams = true;
        private bool _doors = true;
        private bool _windows = true;
        private bool _types = true;
        private bool _spaces = true;
        private bool _rooms = true;
        private bool _systemsDuct = true;
        private bool _systemsPipe = true;
        private bool _systemsElectrical = true;
        private bool _systemsSwitch = true;
        private bool _omni = true;
        private bool _levels = true;

        #endregion

        #region Properties
        public bool isDirty
        {
            // True if this object's own flag is set or any nested piece reports a change: a
            // category row, a parameter row, or one of the four naming configurations.
            // FirstOrDefault(...) != null works as Any here because the rows are class instances.
            // The getter needs both collections to be non-null, which the constructor provides.
            // Any new source of change has to be added both here and in Clean, or the two fall out
            // of step.
            get { return _dirty || CategorySettings.FirstOrDefault(x => x.isDirty) != null || catData.FirstOrDefault(x => x.IsDirty) != null
                                || NamingComponent.IsDirty || NamingSpaces.IsDirty  || NamingSystem.IsDirty || NamingType.IsDirty; }
        }
        /// <summary>
        /// Radio-style flag: only a true assignment does anything, since a radio button is
        /// unchecked by checking another one. There is no comparison with the current style, so
        /// selecting RevitId again still marks the object dirty. All three flags are raised because
        /// changing _id can change the value of each of them.
        /// </summary>
        public bool UseRevitID
        {
            get { return _id == Enums.IDStyle.RevitId; }
            set
            {
                if (!value) return;
                _id = Enums.IDStyle.RevitId;
                _dirty = true;
                OnPropertyChanged("UseRevitID");
                OnPropertyChanged("UseGUID");
                OnPropertyChanged("UseMappedID");
            }
        }
        /// <summary>
        /// Same pattern as UseRevitID, selecting GlobalId.
        /// </summary>
        public bool UseGUID
        {
            get { return _id == Enums.IDStyle.GlobalId; }
            set
            {
                if (!value) return;
                _id = Enums.IDStyle.GlobalId;
                _dirty = true;
                OnPropertyChanged("UseRevitID");
                OnPropertyChanged("UseGUID");
                OnPropertyChanged("UseMappedID");
            }
        }
        /// <summary>
        /// Selects Mapped. As with the other two flags, a false assignment is ignored.
        /// </summary>
        public bool UseMappedID
        {
            get { return _id == Enums.IDStyle.Mapped; }
            set
            {
                if (!value) return;
                _id = Enums.IDStyle.Mapped;
                _dirty = true;
                OnPropertyChanged("UseRevitID");
                OnPropertyChanged("UseGUID");
                OnPropertyChanged("UseMappedID");
            }
        }
        /// <summary>
        /// Sets the style directly from code rather than from a radio button. It skips a repeat
        /// value and raises IDType and the three flags so bound controls follow, but it does not
        /// set _dirty.
        /// </summary>
        public Enums.IDStyle IDType
        {
            get { return _id; }
            set
            {
                if (_id == value) return;
                _id = value;
                OnPropertyChanged("IDType");
                OnPropertyChanged("UseRevitID");
                OnPropertyChanged("UseGUID");
                OnPropertyChanged("UseMappedID");
            }
        }
        /// <summary>
        /// Skips a repeat value, then raises both names, because UKTemplate is computed from the
        /// same field.
        /// </summary>
        public bool USTemplate
        {
            get { return _usTemp; }
            set
            {
                if (_usTemp == value) return;
                _usTemp = value;
                _dirty = true;
                OnPropertyChanged("USTemplate");
                OnPropertyChanged("UKTemplate");
            }
        }
        /// <summary>
        /// Writes the negation into _usTemp, and the guard skips any assignment that would change
        /// nothing. With _usTemp true, setting UKTemplate to false finds true != false and returns,
        /// while setting it to true passes and stores false. With UK active, setting it to false
        /// passes and switches back to US.
        /// </summary>
        public bool UKTemplate
        {
            get { return !_usTemp; }
            set
            {
                if (_usTemp != value) return;
                _usTemp = !value;
                _dirty = true;
                OnPropertyChanged("USTemplate");
                OnPropertyChanged("UKTemplate");
            }
        }
        /// <summary>
        /// The three unit properties store the enum value, while the matching ...Options lists hold
        /// display text for the same members.
        /// </summary>
        public Enums.LinearUnit Linear
        {
            get { return _lin; }
            set
            {
                if (_lin == value) return;
                _lin = value;
                _dirty = true;
                OnPropertyChanged("Linear");
            }
        }
        public Enums.AreaUnit Area
        {
            get { return _area; }
            set
            {
                if (_area == value) return;
                _area = value;
                _dirty = true;
                OnPropertyChanged("Area");
            }
        }
        public Enums.VolumeUnit Volume
        {
            get { return _vol; }
            set
            {
                if (_vol == value) return;
                _vol = value;
                _dirty = true;
                OnPropertyChanged("Volume");
            }
        }

        public List<string> LinearOptions
        {
            // Builds a new list of display strings on each read, in the order Enum.GetValues
            // returns the members (sorted by underlying value). AreaOptions, VolumeOptions,
            // MeasurementOptions and SystemCategoryOptions follow the same pattern.
            get { return Enum.GetValues(typeof(Enums.LinearUnit)).Cast<Enums.LinearUnit>().Select(x => Enums.GetDisplayValue(x)).ToList(); }
        }

        public List<string> AreaOptions
        {
            get { return Enum.GetValues(typeof(Enums.AreaUnit)).Cast<Enums.AreaUnit>().Select(x => Enums.GetDisplayValue(x)).ToList(); }
        }

        public List<string> VolumeOptions
        {
            get { return Enum.GetValues(typeof(Enums.VolumeUnit)).Cast<Enums.VolumeUnit>().Select(x => Enums.GetDisplayValue(x)).ToList(); }
        }

        /// <summary>
        /// Also raises AllowMeasurementOverride, because that flag is computed from _standard and
        /// changes whenever the standard moves to or from Other.
        /// </summary>
        public Enums.MeasurementStandards MeasurementStandard
        {
            get { return _standard; }
            set
            {
                if (_standard == value) return;
                _standard = value;
                _dirty = true;
                OnPropertyChanged("MeasurementStandard");
                OnPropertyChanged("AllowMeasurementOverride");
            }
        }
        public List<string> MeasurementOptions
        {
            get { return Enum.GetValues(typeof(Enums.MeasurementStandards)).Cast<Enums.MeasurementStandards>().Select(x => Enums.GetDisplayValue(x)).ToList(); }
        }
        public bool AllowMeasurementOverride { get { return _standard == Enums.MeasurementStandards.Other; } }
        /// <summary>
        /// Stores the override text whatever standard is chosen. Switching away from Other keeps
        /// the text, and AllowMeasurementOverride then reads false.
        /// </summary>
        public string MeasurementOverride
        {
            get { return _measureName; }
            set
            {
                if (_measureName == value) return;
                _measureName = value;
                _dirty = true;
                OnPropertyChanged("MeasurementOverride");
            }
        }
        /// <summary>
        /// Filled in the constructor with one row per category, and each row carries its own dirty
        /// flag that isDirty reads. Assigning a new collection raises no notification and does not
        /// mark this object dirty.
        /// </summary>
        public ObservableCollection<CategoryData> CategorySettings { get; set; }

        /// <summary>
        /// The check uses ==, so assigning a different NamingConfiguration instance marks the
        /// object dirty even if its content matches, unless that type overloads the operator.
        /// NamingType, NamingComponent and NamingSystem behave the same way.
        /// </summary>
        public NamingConfiguration NamingSpaces
        {
            get { return _nameSpaces; }
            set
            {
                if (_nameSpaces == value) return;
                _nameSpaces = value;
                _dirty = true;
                OnPropertyChanged("NamingSpaces");
            }
        }
        /// <summary>
        /// Sets the zones list style and raises the two checkbox flags computed from it, so both
        /// radio buttons refresh.
        /// </summary>
        public Enums.ListOptions ListOptionZones
        {
            get { return _optZones; }
            set
            {
                if (_optZones == value) return;
                _optZones = value;
                OnPropertyChanged("ListOptionZones");
                OnPropertyChanged("ZonesAsDelimited");
                OnPropertyChanged("ZonesAsLines");
                _dirty = true;
            }
        }
        public bool ZonesAsDelimited
        {
            // Radio-style: a true assignment goes through ListOptionZones, which does the repeat
            // check, the dirty flag and the notifications. A false assignment is ignored, and
            // ZonesAsLines works the same way.
            get { return _optZones == Enums.ListOptions.AsDelimitedList; }
            set { if (value) { ListOptionZones = Enums.ListOptions.AsDelimitedList; } }
        }
        public bool ZonesAsLines
        {
            get { return _optZones == Enums.ListOptions.AsUniqueLines; }
            set { if (value) { ListOptionZones = Enums.ListOptions.AsUniqueLines; } }
        }


        public NamingConfiguration NamingType
        {
            get { return _nameType; }
            set
            {
                if (_nameType == value) return;
                _nameType = value;
                _dirty = true;
                OnPropertyChanged("NamingType");
            }
        }
        public Enums.PriorityOptions FirstPriority
        {
            get { return _firstPriority; }
            set
            {
                if (_firstPriority == value) return;
                // These flags record which slot gave up its value, so only that slot's change is
                // raised below.
                bool secondSwapped = false;
                bool thirdSwapped = false;
                // When the new first choice is already held by the second or third slot, that slot
                // takes the old first value, so the three slots stay distinct. Both checks read
                // _firstPriority before it is overwritten; moving the assignment above them would copy the
                // new value into both slots. Example: with first OmniClass and third Keynote,
                // setting first to Keynote leaves first Keynote and third OmniClass.
                if (_secondPriority == value) { _secondPriority = _firstPriority; secondSwapped = true; }
                if (_thirdPriority == value) { _thirdPriority = _firstPriority; thirdSwapped = true; }
                _firstPriority = value;
                _dirty = true;
                OnPropertyChanged("FirstPriority");
                if (secondSwapped) OnPropertyChanged("SecondPriority");
                if (thirdSwapped) OnPropertyChanged("ThirdPriority");
                // Both option lists filter on the first slot, so they are raised again on every
                // change, even when no slot was swapped.
                OnPropertyChanged("SecondPriorityOptions");
                OnPropertyChanged("ThirdPriorityOptions");
            }
        }
        public Enums.PriorityOptions SecondPriority
        {
            get { return _secondPriority; }
            set
            {
                if (_secondPriority == value) return;
                // When the new second choice is held by the third slot, the third slot takes the
                // old second value. For example, with first OmniClass, second Keynote and third
                // NA, setting second to NA moves Keynote to third. There is no check against the
                // first slot, so that rule depends on SecondPriorityOptions leaving the first
                // value out.
                if (_thirdPriority == value) { _thirdPriority = _secondPriority; OnPropertyChanged("ThirdPriority"); }
                _secondPriority = value;
                _dirty = true;
                OnPropertyChanged("SecondPriority");
                // Only the third list filters on the second slot, so it is the only list raised
                // again here.
                OnPropertyChanged("ThirdPriorityOptions");
            }
        }
        public Enums.PriorityOptions ThirdPriority
        {
            get { return _thirdPriority; }
            set
            {
                // No swap happens here. The values stay distinct only because ThirdPriorityOptions
                // offers NA or values outside the first two slots.
                if (_thirdPriority == value) return;
                _thirdPriority = value;
                _dirty = true;
                OnPropertyChanged("ThirdPriority");
            }
        }
        public Enums.PriorityOptions FourthPriority
        {
            // Never assigned after construction, so it always returns NA.
            get { return _fourthPriority; }
        }

        public List<string> FirstPriorityOptions
        {
            // NA is not offered for the first slot.
            get { return Enum.GetValues(typeof(Enums.PriorityOptions)).Cast<Enums.PriorityOptions>().Where(x => x != Enums.PriorityOptions.NA).Select(x => Enums.GetDisplayValue(x)).ToList(); }
        }
        public List<string> SecondPriorityOptions
        { 
            // Leaves out the current first choice but always keeps NA. For example, with first
            // OmniClass, the list holds the display value of every other member, NA included.
            get { return Enum.GetValues(typeof(Enums.PriorityOptions)).Cast<Enums.PriorityOptions>().Where(x => x != _firstPriority || x == Enums.PriorityOptions.NA).Select(x => Enums.GetDisplayValue(x)).ToList(); }
        }
        public List<string> ThirdPriorityOptions
        {
            // Leaves out both the first and the second choice, and keeps NA even when the second
            // slot is NA. For example, first OmniClass and second Keynote leave every other
            // member.
            get { return Enum.GetValues(typeof(Enums.PriorityOptions)).Cast<Enums.PriorityOptions>().Where(x => x == Enums.PriorityOptions.NA || (x != _firstPriority && x != _secondPriority)).Select(x => Enums.GetDisplayValue(x)).ToList(); }
        }
        public bool UseDescFromTypeProps
        {
            // UseDescFromTypeProps and UseFamType are a radio pair over one bool, and both names
            // are raised on each change.
            get { return _typePropDesc; }
            set
            {
                if (_typePropDesc == value) return;
                _typePropDesc = value;
                _dirty = true;
                OnPropertyChanged("UseDescFromTypeProps");
                OnPropertyChanged("UseFamType");
            }
        }
        public bool UseFamType
        {
            get { return !_typePropDesc; }
            set
            {
                // The guard mirrors UKTemplate. With _typePropDesc false, setting UseFamType to
                // true finds false != true and returns. Setting it to false stores true, which
                // selects UseDescFromTypeProps.
                if (_typePropDesc != value ) return;
                _typePropDesc = !value;
                _dirty = true;
                OnPropertyChanged("UseDescFromTypeProps");
                OnPropertyChanged("UseFamType");
            }
        }
        public NamingConfiguration NamingComponent
        {
            get { return _nameComponent; }
            set
            {
                if (_nameComponent == value) return;
                _nameComponent = value;
                _dirty = true;
                OnPropertyChanged("NamingComponent");
            }
        }
        public NamingConfiguration NamingSystem
        {
            get { return _nameSystem; }
            set
            {
                if (_nameSystem == value) return;
                _nameSystem = value;
                _dirty = true;
                OnPropertyChanged("NamingSystem");
            }
        }
        public Enums.SystemCategoryOptions SystemCategoryOption
        {
            get { return _systemCategory; }
            set
            {
                if (_systemCategory == value) return;
                _systemCategory = value;
                _dirty = true;
                OnPropertyChanged("SystemCategoryOption");
            }
        }
        public List<string> SystemCategoryOptions { get { return Enum.GetValues(typeof(Enums.SystemCategoryOptions)).Cast<Enums.SystemCategoryOptions>().Select(x => Enums.GetDisplayValue(x)).ToList(); } }

        public bool ComponentsAsDelimited
        {
            // Unlike the zones pair, both component flags act on a false assignment too. Setting
            // ComponentsAsDelimited to false selects AsUniqueLines, and setting ComponentsAsLines
            // to false selects AsDelimitedList. The guard compares the current check state with
            // the value, so asserting the current state again does nothing.
            get { return _optComponents == Enums.ListOptions.AsDelimitedList; }
            set
            {
                if ((_optComponents == Enums.ListOptions.AsDelimitedList) == value) return;
                _optComponents = value? Enums.ListOptions.AsDelimitedList: Enums.ListOptions.AsUniqueLines;
                OnPropertyChanged("ComponentsAsDelimited");
                OnPropertyChanged("ComponentsAsLines");
                OnPropertyChanged("ListOptionComponents");
                _dirty = true;
            }
        }
        public bool ComponentsAsLines
        {
            get { return _optComponents == Enums.ListOptions.AsUniqueLines; }
            set
            {
                if ((_optComponents == Enums.ListOptions.AsUniqueLines) == value) return;
                _optComponents = value ? Enums.ListOptions.AsUniqueLines : Enums.ListOptions.AsDelimitedList;
                OnPropertyChanged("ComponentsAsDelimited");
                OnPropertyChanged("ComponentsAsLines");
                OnPropertyChanged("ListOptionComponents");
                _dirty = true;
            }
        }
        public bool ComponentsInSystems
        {
            get { return _compInSys; }
            set
            {
                if (_compInSys == value) return;
                _compInSys = value;
                _dirty = true;
                OnPropertyChanged("ComponentsInSystems");
            }
        }
        public Enums.ListOptions ListOptionComponents
        {
            // Enum-level setter for the same field as the two component flags. It raises both
            // flags so they follow.
            get { return _optComponents; }
            set
            {
                if (_optComponents == value) return;
                _optComponents = value;
                OnPropertyChanged("ListOptionComponents");
                OnPropertyChanged("ComponentsAsDelimited");
                OnPropertyChanged("ComponentsAsLines");
                _dirty = true;
            }
        }
        /// <summary>
        /// Per-category parameter rows, empty until GetAttributes replaces the list.
        /// GetExportableParams reads it, and isDirty, Clean and Clone walk it.
        /// </summary>
        public List<CategoryParameterData> catData { get; set; }
        public bool FamilyByBoundingBox
        {
            // Bounding box and location point form a radio pair over one bool. The location point
            // side has no setter, so selecting it means setting the bounding flag to false.
            // Floors, rooms and spaces repeat the same shape.
            get { return _famBounding; }
            set
            {
                if (_famBounding == value) return;
                _famBounding = value;
                _dirty = true;
                OnPropertyChanged("FamilyByBoundingBox");
                OnPropertyChanged("FamilyByLocationPoint");
            }
        }
        public bool FamilyByLocationPoint { get{ return !_famBounding;} }
        public bool FloorsByBoundingBox
        {
            get { return _floorBounding; }
            set
            {
                if (_floorBounding == value) return;
                _floorBounding = value;
                _dirty = true;
                OnPropertyChanged("FloorsByBoundingBox");
                OnPropertyChanged("FloorsByLocationPoint");
            }
        }
        public bool FloorsByLocationPoint { get { return !_floorBounding; } }
        public bool RoomsByBoundingBox
        {
            get { return _roomBounding; }
            set
            {
                if (_roomBounding == value) return;
                _roomBounding = value;
                _dirty = true;
                OnPropertyChanged("RoomsByBoundingBox");
                OnPropertyChanged("RoomsByLocationPoint");
            }
        }
        public bool RoomsByLocationPoint { get { return !_roomBounding; } }
        public bool SpacesByBoundingBox
        {
            get { return _spaceBounding; }
            set
            {
                if (_spaceBounding == value) return;
                _spaceBounding = value;
                _dirty = true;
                OnPropertyChanged("SpacesByBoundingBox");
                OnPropertyChanged("SpacesByLocationPoint");
            }
        }
        public bool SpacesByLocationPoint { get { return !_spaceBounding; } }
        public bool Families
        {
            // Plain inclusion toggle: it skips a repeat value, marks the object dirty and raises
            // only its own name. The toggles that follow are built the same way.
            get { return _fams; }
            set
            {
                if (_fams == value) return;
                _fams = value;
                _dirty = true;
                OnPropertyChanged("Families");
            }
        }
        public bool Doors
        {
            get { return _doors; }
            set
            {
                if (_doors == value) return;
                _doors = value;
                _dirty = true;
                OnPropertyChanged("Doors");
            }
        }
        public bool Windows
        {
            get { return _windows; }
            set
            {
                if (_windows == value) return;
                _windows = value;
                _dirty = true;
                OnPropertyChanged("Windows");
            }
        }
        public bool Types
        {
            get { return _types; }
            set
            {
                if (_types == value) return;
                _types = value;
                _dirty = true;
                OnPropertyChanged("Types");
            }
        }
        public bool Levels
        {
            get { return _levels; }
            set
            {
                if (_levels == value) return;
                _levels= value;
                _dirty = true;
                OnPropertyChanged("Levels");
            }
        }
        public bool Spaces
        {
            get { return _spaces; }
            set
            {
                if (_spaces == value) return;
                _spaces = value;
                _dirty = true;
                OnPropertyChanged("Spaces");
            }
        }
        public bool Rooms
        {
            get { return _rooms; }
            set
            {
                if (_rooms == value) return;
                _rooms = value;
                _dirty = true;
                OnPropertyChanged("Rooms");
            }
        }
        public bool DuctSystems
        {
            get { return _systemsDuct; }
            set
            {
                if (_systemsDuct == value) return;
                _systemsDuct = value;
                _dirty = true;
                OnPropertyChanged("DuctSystems");
            }
        }
        public bool PipeSystems
        {
            get { return _systemsPipe; }
            set
            {
                if (_systemsPipe == value) return;
                _systemsPipe = value;
                _dirty = true;
                OnPropertyChanged("PipeSystems");
            }
        }
        public bool ElectricalCircuits
        {
            get { return _systemsElectrical; }
            set
            {
                if (_systemsElectrical == value) return;
                _systemsElectrical = value;
                _dirty = true;
                OnPropertyChanged("ElectricalCircuits");
            }
        }
        public bool SwitchSystems
        {
            get { return _systemsSwitch; }
            set
            {
                if (_systemsSwitch == value) return;
                _systemsSwitch = value;
                _dirty = true;
                OnPropertyChanged("SwitchSystems");
            }
        }
        public bool OmniClass
        {
            get { return _omni; }
            set
            {
                if (_omni == value) return;
                _omni = value;
                _dirty = true;
                OnPropertyChanged("OmniClass");
            }
        }
        #endregion

        #region Constructors
        public SettingsGeneral()
        {
            // Seeds one CategoryData per Revit category, in alphabetical order of the display
            // name. Each row has a BuiltInCategory and three RoomOptionTypes values. The names are
            // fixed text until UpdateCategoryNames replaces them with the names a document gives.
            CategorySettings = new ObservableCollection<CategoryData>();
            CategorySettings.Add(new CategoryData("Air Terminals", BuiltInCategory.OST_DuctTerminal, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Room));
            CategorySettings.Add(new CategoryData("Assemblies", BuiltInCategory.OST_Assemblies, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space));
            CategorySettings.Add(new CategoryData("Cable Tray Fittings", BuiltInCategory.OST_CableTrayFitting, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space));
            CategorySettings.Add(new CategoryData("Cable Trays", BuiltInCategory.OST_CableTray, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space));
            CategorySettings.Add(new CategoryData("Casework", BuiltInCategory.OST_Casework, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
            CategorySettings.Add(new CategoryData("Ceilings", BuiltInCategory.OST_Ceilings, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
            CategorySettings.Add(new CategoryData("Columns", BuiltInCategory.OST_Columns, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
            CategorySettings.Add(new CategoryData("Communication Devices", BuiltInCategory.OST_CommunicationDevices, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Room));
            CategorySettings.Add(new CategoryData("Conduit Fittings", BuiltInCategory.OST_ConduitFitting, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space));
            CategorySettings.Add(new CategoryData("Conduits", BuiltInCategory.OST_Conduit, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space));
            CategorySettings.Add(new CategoryData("Curtain Panels", BuiltInCategory.OST_CurtainWallPanels, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Curtain Wall Mullions", BuiltInCategory.OST_CurtainWallMullions, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Data Devices", BuiltInCategory.OST_DataDevices, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Doors", BuiltInCategory.OST_Doors, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Duct Accessories", BuiltInCategory.OST_DuctAccessory, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space) { });
            CategorySettings.Add(new CategoryData("Duct Fittings", BuiltInCategory.OST_DuctFitting, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space) { });
            CategorySettings.Add(new CategoryData("Ducts", BuiltInCategory.OST_DuctCurves, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space) { });
            CategorySettings.Add(new CategoryData("Electrical Equipment", BuiltInCategory.OST_ElectricalEquipment, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Electrical Fixtures", BuiltInCategory.OST_ElectricalFixtures, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Fire Alarm Devices", BuiltInCategory.OST_FireAlarmDevices, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Flex Ducts", BuiltInCategory.OST_FlexDuctCurves, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space) { });
            CategorySettings.Add(new CategoryData("Flex Pipes", BuiltInCategory.OST_FlexPipeCurves, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space) { });
            CategorySettings.Add(new CategoryData("Floors", BuiltInCategory.OST_Floors, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Furniture", BuiltInCategory.OST_Furniture, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Furniture Systems", BuiltInCategory.OST_FurnitureSystems, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Generic Models", BuiltInCategory.OST_GenericModel, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Lighting Devices", BuiltInCategory.OST_LightingDevices, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Lighting Fixtures", BuiltInCategory.OST_LightingFixtures, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Mass", BuiltInCategory.OST_Mass, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Mass Exterior Wall", BuiltInCategory.OST_MassExteriorWall, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Mass Floor", BuiltInCategory.OST_MassFloor, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Mass Glazing", BuiltInCategory.OST_MassGlazing, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Mass Interior Wall", BuiltInCategory.OST_MassInteriorWall, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Mass Roof", BuiltInCategory.OST_MassRoof, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Mass Skylight", BuiltInCategory.OST_MassSkylight, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Mechanical Equipment", BuiltInCategory.OST_MechanicalEquipment, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Nurse Call Devices", BuiltInCategory.OST_NurseCallDevices, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Parking", BuiltInCategory.OST_Parking, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Pipe Accessories", BuiltInCategory.OST_PipeAccessory, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space) { });
            CategorySettings.Add(new CategoryData("Pipe Fittings", BuiltInCategory.OST_PipeFitting, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space) { });
            CategorySettings.Add(new CategoryData("Pipes", BuiltInCategory.OST_PipeCurves, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space) { });
            CategorySettings.Add(new CategoryData("Planting", BuiltInCategory.OST_Planting, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Plumbing Fixtures", BuiltInCategory.OST_PlumbingFixtures, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Railing Handrails", BuiltInCategory.OST_RailingHandRail, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Railing Supports", BuiltInCategory.OST_RailingSupport, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Railing Terminations", BuiltInCategory.OST_RailingTermination, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Railing Top Rails", BuiltInCategory.OST_RailingTopRail, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Railings", BuiltInCategory.OST_StairsRailing, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Ramps", BuiltInCategory.OST_Ramps, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Roof Fascias", BuiltInCategory.OST_Fascia, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Roof Gutters", BuiltInCategory.OST_Gutter, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Roof Soffits", BuiltInCategory.OST_RoofSoffit, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Roofs", BuiltInCategory.OST_Roofs, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Security Devices", BuiltInCategory.OST_SecurityDevices, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Site", BuiltInCategory.OST_Site, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Site Pads", BuiltInCategory.OST_Pads, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Specialty Equipment", BuiltInCategory.OST_SpecialityEquipment, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Sprinklers", BuiltInCategory.OST_Sprinklers, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Stair Landings", BuiltInCategory.OST_StairsLandings, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Stair Runs", BuiltInCategory.OST_StairsRuns, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Stair Supports", BuiltInCategory.OST_StairsSupports, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Stairs", BuiltInCategory.OST_Stairs, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Structural Area Reinforcement", BuiltInCategory.OST_AreaRein, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Structural Columns", BuiltInCategory.OST_StructuralColumns, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Structural Connections", BuiltInCategory.OST_StructConnections, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Structural Fabric Reinforcement", BuiltInCategory.OST_FabricReinforcement, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Structural Foundations", BuiltInCategory.OST_StructuralFoundation, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Structural Framing", BuiltInCategory.OST_StructuralFraming, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Structural Path Reinforcement", BuiltInCategory.OST_PathRein, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Structural Rebar", BuiltInCategory.OST_Rebar, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Structural Stiffeners", BuiltInCategory.OST_StructuralStiffener, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Structural Trusses", BuiltInCategory.OST_StructuralTruss, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Telephone Devices", BuiltInCategory.OST_TelephoneDevices, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Wall Sweeps", BuiltInCategory.OST_Cornices, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Walls", BuiltInCategory.OST_Walls, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });
            CategorySettings.Add(new CategoryData("Windows", BuiltInCategory.OST_Windows, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room) { });

            // An empty list rather than null lets isDirty, Clean, Clone and GetExportableParams
            // run before any document has been read. Until then, GetExportableParams returns null
            // for every category.
            catData = new List<CategoryParameterData>();
        }
        #endregion

        #region Custom Methods
        public void UpdateCategoryNames(Document doc)
        {
            // Replaces each row's Name with the name the document's category table gives for its
            // BuiltInCategory. A row whose lookup returns null keeps its current name.
            foreach (CategoryData data in CategorySettings)
            {
                // The try sits inside the loop, so a lookup that throws for one category skips
                // only that row and the rest are still renamed.
                try
                {
                    var cat = doc.Settings.Categories[data.BICValue];
                    if (cat != null) data.Name = cat.Name;
                }
                catch { /*supress */}
            }
        }

        /// <summary>
        /// Replaces the whole parameter list with the one built from the document. Parameters
        /// checked in the settings the document holds stay checked, and entries no longer present
        /// are dropped.
        /// </summary>
        public void GetAttributes(Document doc, COBieXS docXs, ParameterMap docParameterMap)
        {
            // Replaces the list reference outright, so the previous rows and their dirty flags are
            // no longer referenced by this object, and no change notification is raised for the
            // new list.
            catData = docParameterMap.GetParamsByCategory(doc, docXs);
        }

        public void Clean()
        {
            // Resets the same sources isDirty reads: this object's flag, every category row, every
            // parameter row, and the four naming configurations through their own Clean.
            _dirty = false;
            foreach (CategoryData data in CategorySettings)
            {
                data.isDirty = false;
            }
            foreach (CategoryParameterData data in catData)
            {
                data.IsDirty = false;
            }
            NamingComponent.Clean();
            NamingSpaces.Clean();
            NamingSystem.Clean();
            NamingType.Clean();
        }

        public SettingsGeneral Clone()
        {
            // MemberwiseClone copies every field as it stands. Value settings such as units,
            // priorities and toggles are copied, but the collections and naming configurations
            // would still be shared with the original, so the lines below replace each of them.
            var returnValue = (SettingsGeneral)MemberwiseClone();

            // New containers filled with cloned rows, so checking a parameter in the copy leaves
            // the original untouched.
            returnValue.catData = new List<CategoryParameterData>();
            returnValue.catData.AddRange(catData.Select(x => x.Clone()));
            returnValue.CategorySettings = new ObservableCollection<CategoryData>();
            foreach (CategoryData data in CategorySettings) { returnValue.CategorySettings.Add(data.Clone()); }

            // Assigning through the property setters runs their == check. Whenever a cloned
            // configuration is a different object, the copy's _dirty is set even if the original
            // was clean.
            returnValue.NamingComponent = NamingComponent.Clone();
            returnValue.NamingSpaces = NamingSpaces.Clone();
            returnValue.NamingSystem = NamingSystem.Clone();
            returnValue.NamingType = NamingType.Clone();

            return returnValue;
        }

        public List<string> GetExportableParams(BuiltInCategory bic, ParamList.ParameterTypes pType)
        {
            // Finds the first parameter row for the category, then that row's first list of the
            // given parameter type. The ?. stops at a missing category, and FirstOrDefault returns
            // null for a missing type, so both cases reach the null check below.
            var paramData = catData.FirstOrDefault(x => x.Cat == bic)?.ParamLists.FirstOrDefault(x => x.ParamType == pType);
            // Null means there is no such category or type, while an empty list means the list
            // exists but nothing in it is checked. For example, a list of three parameters with
            // two checked returns those two names in list order.
            return paramData == null ? null : paramData.Params.Where(x => x.IsChecked).Select(x => x.ParamName).ToList();
        }
        #endregion
        #region Lookup Helpers
        /// <summary>
        /// Returns the Locality US popup info
        /// </summary>
        public PopupData puLocalityUS
        {
            // Each popup property scans SharedData.puReader.SettingPopups on every read for the
            // first entry whose SettingField equals a fixed key, using ordinal, case-sensitive
            // string equality. It returns null when no entry matches. puReader must be set before
            // any of these properties is read.
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Locality US"); }
        }

        /// <summary>
        /// Returns the Locality UK popup info
        /// </summary>
        public PopupData puLocalityUK
        {
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Locality UK"); }
        }

        /// <summary>
        /// Returns the Revit ID popup info
        /// </summary>
        public PopupData puRevitID
        {
            // The three ID popups pair with UseRevitID, UseGUID and UseMappedID.
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Revit Element ID"); }
        }

        /// <summary>
        /// Returns the GUID popup info
        /// </summary>
        public PopupData puGUID
        {
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "GUID"); }
        }
        /// <summary>
        /// Returns the mapped ID popup info
        /// </summary>
        public PopupData puMapped
        {
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Mapped"); }
        }
        /// <summary>
        /// Returns the measurement standard popup info
        /// </summary>
        public PopupData puMeasureStandard
        {
            // Pairs with MeasurementStandard, and the override key below pairs with
            // MeasurementOverride.
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Area Standard"); }
        }
        /// <summary>
        /// Returns the measurement standard override popup info
        /// </summary>
        public PopupData puMeasureOverride
        {
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Area Override"); }
        }
        /// <summary>
        /// Returns the space naming configuration popup info
        /// </summary>
        public PopupData puNameSpace
        {
            // The naming popups pair with NamingSpaces here and NamingType below, and later
            // NamingComponent and NamingSystem; their keys are the Revit element kinds rather than
            // the property names.
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Revit Room / Space"); }
        }
        /// <summary>
        /// Returns the type naming configuration popup info
        /// </summary>
        public PopupData puNameType
        {
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Revit Family Type"); }
        }
        /// <summary>
        /// Returns the first priority configuration popup info
        /// </summary>
        public PopupData puFirstPriority
        {
            // One key per priority slot, including the fourth, whose value is fixed at NA.
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "First Priority"); }
        }
        /// <summary>
        /// Returns the second priority configuration popup info
        /// </summary>
        public PopupData puSecondPriority
        {
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Second Priority"); }
        }
        /// <summary>
        /// Returns the third priority configuration popup info
        /// </summary>
        public PopupData puThirdPriority
        {
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Third Priority"); }
        }
        /// <summary>
        /// Returns the fourth priority configuration popup info
        /// </summary>
        public PopupData puFourthPriority
        {
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Fourth Priority"); }
        }
        /// <summary>
        /// Returns the type props configuration popup info
        /// </summary>
        public PopupData puTypePropsDescription
        {
            // This key and the one below pair with the UseDescFromTypeProps and UseFamType radio
            // pair.
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "TypePropsDescription"); }
        }
        /// <summary>
        /// Returns the family:type configuration popup info
        /// </summary>
        public PopupData puFamilyType
        {
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Family : Type"); }
        }
        /// <summary>
        /// Returns the component naming configuration popup info
        /// </summary>
        public PopupData puNameComponent
        {
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Revit Families"); }
        }
        
        /// <summary>
        /// Returns the system naming configuration popup info
        /// </summary>
        public PopupData puNameSystem
        {
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Revit System"); }
        }
        /// <summary>
        /// Returns the system category configuration popup info
        /// </summary>
        public PopupData puSystemCategory
        {
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "System Category"); }
        }
        /// <summary>
        /// Returns the components in systems configuration popup info
        /// </summary>
        public PopupData puComponentsInSystems
        {
            // Pairs with ComponentsInSystems, the only component option with a popup key here.
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Components In Systems"); }
        }
        /// <summary>
        /// Returns the family location configuration popup info
        /// </summary>
        public PopupData puFamLocation
        {
            // Location and bounding keys come in pairs for families, floors, rooms and spaces,
            // matching the ...ByLocationPoint and ...ByBoundingBox properties.
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Family Location"); }
        }

        /// <summary>
        /// Returns the family bounding configuration popup info
        /// </summary>
        public PopupData puFamBounding
        {
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Family Bounding"); }
        }

        /// <summary>
        /// Returns the floor location configuration popup info
        /// </summary>
        public PopupData puFloorLocation
        {
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Floor Location"); }
        }

        /// <summary>
        /// Returns the floor bounding configuration popup info
        /// </summary>
        public PopupData puFloorBounding
        {
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Floor Bounding"); }
        }

        /// <summary>
        /// Returns the room location configuration popup info
        /// </summary>
        public PopupData puRoomLocation
        {
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Room Location"); }
        }

        /// <summary>
        /// Returns the room bounding configuration popup info
        /// </summary>
        public PopupData puRoomBounding
        {
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Room Bounding"); }
        }

        /// <summary>
        /// Returns the space location configuration popup info
        /// </summary>
        public PopupData puSpaceLocation
        {
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Space Location"); }
        }

        /// <summary>
        /// Returns the space bounding configuration popup info
        /// </summary>
        public PopupData puSpaceBounding
        {
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Space Bounding"); }
        }
        /// <summary>
        /// Returns the levels configuration popup info
        /// </summary>
        public PopupData puLevels
        {
            // The remaining keys pair with the inclusion toggles. Some keys are spaced words, such
            // as Duct Systems for DuctSystems, so a new lookup must use the key text as it appears
            // in the popup data, not the property name.
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Levels"); }
        }
        /// <summary>
        /// Returns the families configuration popup info
        /// </summary>
        public PopupData puFamilies
        {
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Families"); }
        }
        /// <summary>
        /// Returns the doors configuration popup info
        /// </summary>
        public PopupData puDoors
        {
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Doors"); }
        }
        /// <summary>
        /// Returns the windows configuration popup info
        /// </summary>
        public PopupData puWindows
        {
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Windows"); }
        }
        /// <summary>
        /// Returns the types configuration popup info
        /// </summary>
        public PopupData puTypes
        {
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Types"); }
        }
        /// <summary>
        /// Returns the spaces configuration popup info
        /// </summary>
        public PopupData puSpaces
        {
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Spaces"); }
        }
        /// <summary>
        /// Returns the rooms configuration popup info
        /// </summary>
        public PopupData puRooms
        {
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Rooms"); }
        }
        /// <summary>
        /// Returns the duct systems configuration popup info
        /// </summary>
        public PopupData puDuctSystems
        {
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Duct Systems"); }
        }
        /// <summary>
        /// Returns the pipe systems configuration popup info
        /// </summary>
        public PopupData puPipeSystems
        {
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Pipe Systems"); }
        }
        /// <summary>
        /// Returns the electrical circuits configuration popup info
        /// </summary>
        public PopupData puElectricalCircuits
        {
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Electrical Circuits"); }
        }
        /// <summary>
        /// Returns the switch systems configuration popup info
        /// </summary>
        public PopupData puSwitchSystems
        {
            // Like every lookup here, returns null if the reader holds no entry with this key.
            get { return SharedData.puReader.SettingPopups.FirstOrDefault(x => x.SettingField == "Switch Systems"); }
        }
        #endregion
    }
}
