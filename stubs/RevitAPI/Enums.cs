// Stand-in for the Revit API, not the real thing: the enumerations the add-in uses. Values are
// this stand-in's own where the add-in does not depend on them; category ids are the negative
// enum values, as in Revit.
namespace Autodesk.Revit.DB
{
	public enum BuiltInCategory
	{
		INVALID = -1,
		OST_Walls = -2000011,
		OST_Windows = -2000014,
		OST_Doors = -2000023,
		OST_Floors = -2000032,
		OST_Roofs = -2000035,
		OST_Ceilings = -2000038,
		OST_Furniture = -2000080,
		OST_IOSModelGroups = -2000095,
		OST_Columns = -2000100,
		OST_Stairs = -2000120,
		OST_StairsRuns = -2000123,
		OST_StairsSupports = -2000124,
		OST_StairsLandings = -2000125,
		OST_StairsRailing = -2000126,
		OST_GenericModel = -2000151,
		OST_Rooms = -2000160,
		OST_CurtainWallPanels = -2000170,
		OST_CurtainWallMullions = -2000171,
		OST_Ramps = -2000180,
		OST_Levels = -2000240,
		OST_Fascia = -2000260,
		OST_Gutter = -2000261,
		OST_RoofSoffit = -2000263,
		OST_Assemblies = -2000267,
		OST_Views = -2000279,
		OST_Pads = -2000301,
		OST_Materials = -2000700,
		OST_RailingSupport = -2000943,
		OST_RailingTermination = -2000944,
		OST_RailingTopRail = -2000946,
		OST_RailingHandRail = -2000947,
		OST_Cornices = -2000996,
		OST_Casework = -2001000,
		OST_ElectricalEquipment = -2001040,
		OST_ElectricalFixtures = -2001060,
		OST_FurnitureSystems = -2001100,
		OST_LightingFixtures = -2001120,
		OST_MechanicalEquipment = -2001140,
		OST_PlumbingFixtures = -2001160,
		OST_Parking = -2001180,
		OST_Site = -2001260,
		OST_StructuralFoundation = -2001300,
		OST_StructuralFraming = -2001320,
		OST_StructuralColumns = -2001330,
		OST_StructuralTruss = -2001336,
		OST_SpecialityEquipment = -2001350,
		OST_RvtLinks = -2001352,
		OST_StructuralStiffener = -2001354,
		OST_Planting = -2001360,
		OST_ProjectInformation = -2003101,
		OST_Areas = -2003200,
		OST_Mass = -2003400,
		OST_MassFloor = -2003410,
		OST_MassRoof = -2003420,
		OST_MassInteriorWall = -2003421,
		OST_MassExteriorWall = -2003422,
		OST_MassGlazing = -2003423,
		OST_MassSkylight = -2003424,
		OST_MEPSpaces = -2003600,
		OST_Phases = -2003700,
		OST_DuctCurves = -2008000,
		OST_DuctFitting = -2008010,
		OST_DuctTerminal = -2008013,
		OST_DuctSystem = -2008015,
		OST_DuctAccessory = -2008016,
		OST_FlexDuctCurves = -2008020,
		OST_ElectricalCircuit = -2008037,
		OST_PipingSystem = -2008043,
		OST_PipeCurves = -2008044,
		OST_PipeFitting = -2008049,
		OST_FlexPipeCurves = -2008050,
		OST_PipeAccessory = -2008055,
		OST_TelephoneDevices = -2008075,
		OST_NurseCallDevices = -2008077,
		OST_SecurityDevices = -2008079,
		OST_CommunicationDevices = -2008081,
		OST_DataDevices = -2008083,
		OST_FireAlarmDevices = -2008085,
		OST_LightingDevices = -2008087,
		OST_Sprinklers = -2008099,
		OST_CableTrayFitting = -2008126,
		OST_ConduitFitting = -2008128,
		OST_CableTray = -2008130,
		OST_Conduit = -2008132,
		OST_FabricationDuctwork = -2008193,
		OST_FabricationHangers = -2008203,
		OST_FabricationPipework = -2008208,
		OST_FabricationContainment = -2008215,
		OST_FabricationParts = -2008220,
		OST_Rebar = -2009000,
		OST_AreaRein = -2009003,
		OST_PathRein = -2009009,
		OST_FabricReinforcement = -2009016,
		OST_StructConnections = -2009030,
	}

	public enum BuiltInParameter
	{
		ALL_MODEL_TYPE_DESCRIPTION = -1010103,
		ALL_MODEL_MANUFACTURER = -1002002,
		ALL_MODEL_MODEL = -1002003,
		ALL_MODEL_COST = -1001136,
		ALL_MODEL_MARK = -1001203,
		ALL_MODEL_TYPE_MARK = -1001204,
		FAMILY_LEVEL_PARAM = -1001352,
		FAMILY_BASE_LEVEL_PARAM = -1001107,
		INSTANCE_SCHEDULE_ONLY_LEVEL_PARAM = -1001364,
		RBS_START_LEVEL_PARAM = -1114000,
		ROOF_BASE_LEVEL_PARAM = -1001708,
		SCHEDULE_LEVEL_PARAM = -1001367,
		FLOOR_HEIGHTABOVELEVEL_PARAM = -1001301,
		KEYNOTE_PARAM = -1002055,
		OMNICLASS_CODE = -1002500,
		OMNICLASS_DESCRIPTION = -1002501,
		UNIFORMAT_CODE = -1002502,
		RBS_SYSTEM_CLASSIFICATION_PARAM = -1140325,
		ROOM_HEIGHT = -1006916,
		ROOM_PHASE = -1006909,
	}

	/// <summary>
	/// Revit also has None = 0 for parameters that store no value, which is absent here.
	/// </summary>
	public enum StorageType { Integer = 1, Double = 2, String = 3, ElementId = 4 }

	/// <summary>The unit types of the pre-2022 unit API.</summary>
	public enum UnitType
	{
		UT_Undefined = -2,
		UT_Length = 0,
		UT_Area = 1,
		UT_Volume = 2,
		UT_Currency = 61,
	}

	public enum DisplayUnitType
	{
		DUT_METERS = 0,
		DUT_MILLIMETERS = 2,
		DUT_DECIMAL_FEET = 3,
		DUT_FEET_FRACTIONAL_INCHES = 4,
		DUT_DECIMAL_INCHES = 6,
		DUT_SQUARE_FEET = 11,
		DUT_SQUARE_METERS = 12,
		DUT_CUBIC_FEET = 13,
		DUT_CUBIC_METERS = 14,
		DUT_CURRENCY = 48,
	}

	public enum UnitSymbolType
	{
		UST_NONE = -1,
		UST_SF = 8,
		UST_M_SUP_2 = 9,
		UST_CF = 10,
		UST_M_SUP_3 = 11,
	}

	public enum UnitSystem { Metric, Imperial }

	public enum LanguageType
	{
		/// <summary>
		/// Revit lists many more languages, whereas English_USA is the only one here.
		/// </summary>
		English_USA = 0
	}

	/// <summary>
	/// Revit also has Pending = 4 and Proceed = 6, and neither exists here.
	/// </summary>
	public enum TransactionStatus { Uninitialized = 0, Started = 1, RolledBack = 2, Committed = 3, Error = 5 }

	public enum ViewFamily { ThreeDimensional = 101 }

	public enum ViewDetailLevel { Coarse = 1 }

	public enum DisplayStyle { Shading = 3, ShadingWithEdges = 4 }

	public enum FailureSeverity { Warning = 1 }

	public enum FailureProcessingResult { Continue = 0 }
}
