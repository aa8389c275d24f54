/*
 * Shared static state and helpers for exporting Revit elements to COBie and for keeping the
 * add-in's settings. Export code first asks ShouldElementExport, then builds names, IDs,
 * categories, descriptions, space names and parameter text; nearly every helper reads the
 * document's general settings through docXs.GetSettingVM(docParameterMap).SettingMgr.General.
 * Mapped parameter values go from GetExportParameterValue to FindBestParameter (instance to type)
 * and then GetParamValue, which converts units through GetConvertedUnit. Settings are serialized
 * by GetSaveData and written either to extensible storage (SaveData) or to XML files (ExportData,
 * read back by ImportData). myXS and ParamMap must be assigned before the parameterless
 * GetSaveData or SaveData run, and RunStartupChecks or ShowAbout create the startup connector
 * before it is used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using DORRENO.Common.Lumberjack;
using Microsoft.Win32;
using DORRENO.Common.CMI.StartupTools;
using DORRENO.Revit.COBie.COBieExtension.Contacts;
using DORRENO.Revit.COBie.COBieExtension.Settings;
using static DORRENO.Revit.COBie.COBieExtension.Settings.Enums;
using Element = Autodesk.Revit.DB.Element;
namespace DORRENO.Revit.COBie.COBieExtension {
	public static class SharedData
	{
		/// <summary>
		/// Created once when the class is first used; FinalizeControl hands out this same instance
		/// on every call.
		/// </summary>
		private static readonly UC_Finalize _fc = new UC_Finalize();

		/// <summary>
		/// The log lives under the roaming application data folder in an Autodesk\COBie Extension
		/// subfolder; the last two arguments are handed to Logger as given.
		/// </summary>
		public static Logger Log = new Logger(Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk", "COBie Extension"),
		                                      "COBieLog", "COBie Extension");

		/// <summary>
		/// A single PopupReader shared by every caller for as long as the class is loaded.
		/// </summary>
		public static PopupReader puReader = new PopupReader();
		/// <summary>
		/// Set by RunStartupChecks so the update dialog is shown at most once while the class stays
		/// loaded, even though the checks run again.
		/// </summary>
		private static bool _updatesDialogGiven;
		/// <summary>
		/// Null until Initialize runs; RunStartupChecks replaces it on every call, while ShowAbout
		/// creates it only when it is still missing.
		/// </summary>
		private static StartupToolsConnector _startupConnector;
		/// <summary>
		/// Schema identifiers, names and descriptions for two extensible storage schemas: one holds
		/// settings and contact data, the other holds zones. GetFields and GetFieldsZones pair the
		/// field names with their descriptions.
		/// </summary>
		public const string XSID = "6f6a9a2a-414a-4973-9307-96b37b79878d";
		public const string XSIDZones = "e0fc673a-2f54-4f88-b168-186716faaff4";
		public const string XSVendor = "";
		public const string XSName = "COBie_XS";
		public const string XSNameZones = "COBie_XS_Zones";
		public const string XSDesc = "Extensible storage data related to COBie extension.";
		public const string XSDescZones = "Extensible storage data related to COBie extension Zones.";
		public const string XSDataName = "COBieDataStore";
		public const string XSDataDesc = "The stored COBie settings data.";
		public const string XSContactIDsName = "IDList";
		public const string XSContactIDsDesc = "List of all Revit ID's and their related contacts.";
		public const string XSZoneName = "Zones";
		public const string XSZoneDesc = "All zones stored in this project for COBie";
		/// <summary>
		/// Year-month-day, a literal T, then 24-hour time to the second, with no fraction and no
		/// time zone offset.
		/// </summary>
		public const string DateTimeFormat = @"yyyy-MM-ddTHH:mm:ss";

		public const string HelpLink = @"http://www.vendor.example/cobieextension/help/index.html";

		/// <summary>
		/// Used as the starting folder of the import and export file dialogs, but only when the
		/// folder exists.
		/// </summary>
		public static string ProjectPath { get; set; }
		/// <summary>
		/// The current document's storage wrapper; the parameterless GetSaveData and SaveData, and
		/// ImportData, read it directly, so it must be assigned first.
		/// </summary>
		public static COBieXS myXS { get; set; }

		/// <summary>
		/// The current document's parameter map, used together with myXS by the parameterless
		/// GetSaveData.
		/// </summary>
		public static ParameterMap ParamMap { get; set; }

		public static UC_Finalize FinalizeControl {
			get { return _fc; }
		}

		public enum Pages
		{
			General,
			Space,
			Type,
			Component,
			System,
			Attribute,
			Coordinate,
			Schedules,
			Finalize
		}

		/// <summary>
		/// Returns a new dictionary on every call, so a caller can change it without affecting
		/// later callers; keys are field names and values their descriptions.
		/// </summary>
		public static Dictionary<string, string> GetFields()
		{
			return new Dictionary<string, string>()
			{
				{XSDataName, XSDataDesc},
				{XSContactIDsName, XSContactIDsDesc}
			};
		}

		/// <summary>
		/// Same as GetFields, but with the single field of the zones schema.
		/// </summary>
		public static Dictionary<string, string> GetFieldsZones()
		{
			return new Dictionary<string, string>()
			{
				{XSZoneName, XSZoneDesc}
			};
		}

		/// <summary>
		/// Builds a "Family : Type" label. FamilySymbol is tested before ElementType because a
		/// FamilySymbol is also an ElementType and would otherwise get the generic branch. Wall
		/// types use their Kind in place of a family name. Instances are labelled with their type's
		/// family and name, not their own name.
		/// </summary>
		public static string GetElementDisplayName(Element e, Document d)
		{
			var symbol = e as FamilySymbol;
			if(symbol != null) {
				if(symbol.Family != null) {
					return symbol.Family.Name + " : " + symbol.Name;
				}
				else {
					return symbol.Name;
				}
			}
			var wt = e as WallType;
			if(wt != null) {
				// Kind is the wall type's kind value, so a basic wall type called Generic reads
				// "Basic : Generic".
				return wt.Kind + " : " + e.Name;
			}
			var t = e as ElementType;
			if(t != null) {
				return t.FamilyName + " : " + e.Name;
			}
			// Elements without a type, compared by integer value against the invalid id, keep only
			// their own name.
			if(e.GetTypeId().IntegerValue == ElementId.InvalidElementId.IntegerValue) {
				return e.Name;
			}
			var typeEl = d.GetElement(e.GetTypeId());
			var fst = typeEl as FamilySymbol;
			if(fst != null) {
				return fst.Family.Name + " : " + fst.Name;
			}
			// Fabrication part types carry FamilyName themselves, so they are handled separately
			// from family symbols.
			var ftt = typeEl as FabricationPartType;
			if(ftt != null) {
				return ftt.FamilyName + " : " + ftt.Name;
			}

			// Fallback for any other type element: the type's name followed by the element's own
			// name.
			return typeEl.Name + " : " + e.Name;
		}

		/// <summary>
		/// Puts a space before each capital letter unless it is the first character, follows '_' or
		/// ' ', or lies inside the first "COBie" in the string. For example, "MyCOBieData" has
		/// cobieIndex 2 and insertion point 7: 'C' at 2 gets a space, 'O' and 'B' at 3 and 4 do
		/// not, and 'D' at 7 does, giving "My COBie Data". Digits are not letters and never get a
		/// space.
		/// </summary>
		public static string ExpandByCapitals(string orString)
		{
			string rString = string.Empty;
			// Only the first occurrence is protected, and the insertion point marks the index just
			// past its five characters.
			int cobieIndex = orString.IndexOf("COBie");
			int cobieInsertionPoint = cobieIndex == -1
				                          ? -1
				                          : cobieIndex + 5;
			for(int i = 0; i < orString.Length; i++) {
				var t = orString[i];
				// A letter counts as a capital when upper-casing leaves it unchanged, so letters
				// that have no case also get a leading space.
				if(char.IsLetter(t) && (t.ToString() == t.ToString().ToUpper())) {
					rString += (i == 0 || orString[i - 1] == '_' || orString[i - 1] == ' ' ||
					           (i > cobieIndex && i < cobieInsertionPoint))
						           ? t.ToString()
						           : " " + t.ToString();
				}
				else {
					rString += t.ToString();
				}
			}
			// The loop never adds a leading space at index 0, so Trim only removes whitespace that
			// was already at either end of the input.
			return rString.Trim();
		}

		/// <summary>
		/// Decides whether an element is exported. Project info always is. Otherwise the mapped
		/// "COBie" yes/no parameter must equal 1. Elements without that parameter fall back to the
		/// mapped "COBie.Type" parameter, and are excluded when neither exists.
		/// </summary>
		public static bool ShouldElementExport(Element e, COBieXS docXs, ParameterMap docParameterMap,
		                                       bool ignoreSystemComponentState = false)
		{
			if(e is ProjectInfo) {
				return true;
			}
			// The name is resolved through the parameter map, so a document can export by a
			// renamed flag parameter.
			var cp = e.LookupParameter(docParameterMap.GetSingleParamName("COBie"));
			if(cp == null) {
				Parameter tlp = e.LookupParameter(docParameterMap.GetSingleParamName("COBie.Type"));
				return tlp != null && tlp.AsInteger() == 1;
			}
			// A system is exported only when it has at least one usable member: a categorised
			// element whose category name does not contain "placeholder" (any case) and which
			// either passes this check itself or is allowed by the ComponentsInSystems setting.
			// Callers that pass ignoreSystemComponentState skip this member test.
			if(e is MEPSystem && !ignoreSystemComponentState) {
				var firstSysElement = ((MEPSystem)e).Elements.Cast<Element>().Where(
						x => x.Category != null && !x.Category.Name.ToLower().Contains("placeholder") && (
							                     docXs.GetSettingVM(docParameterMap).SettingMgr.General.ComponentsInSystems ||
							                     ShouldElementExport(x, docXs, docParameterMap))).FirstOrDefault();
				if(firstSysElement == null) {
					return false;
				}
			}

			// Yes/no parameters store 1 for checked, so any other integer, including 0, excludes
			// the element.
			return cp.AsInteger() == 1;
		}

		/// <summary>
		/// Chooses which unit setting GetConvertedUnit applies to a value.
		/// </summary>
		public enum UnitTypes
		{
			Linear,
			Area,
			Volume,
			Currency
		}

		/// <summary>
		/// Converts a value from Revit internal units (feet-based) to the unit chosen in the
		/// general settings. Default uses the document's own display units for that quantity.
		/// </summary>
		public static double GetConvertedUnit(UnitTypes uType, double val, Document revDoc, COBieXS docXs,
		                                      ParameterMap docParameterMap)
		{
			SettingsGeneral gs = docXs.GetSettingVM(docParameterMap).SettingMgr.General;
			var rVal = val;
			switch(uType) {
				case UnitTypes.Area:
					switch(gs.Area) {
						case AreaUnit.Default:
							rVal = UnitUtils.ConvertFromInternalUnits(val,
							                                          revDoc.GetUnits().GetFormatOptions(UnitType.UT_Area).
								                                          DisplayUnits);
							break;
						case AreaUnit.SqFt:
							rVal = UnitUtils.ConvertFromInternalUnits(val, DisplayUnitType.DUT_SQUARE_FEET);
							break;
						case AreaUnit.SqKM:
							// Square kilometres are square metres divided by 1E6, so 1E6 m² of
							// converted area gives 1.
							rVal = UnitUtils.ConvertFromInternalUnits(val, DisplayUnitType.DUT_SQUARE_METERS) / 1E6;
							break;
						case AreaUnit.SqMeter:
							rVal = UnitUtils.ConvertFromInternalUnits(val, DisplayUnitType.DUT_SQUARE_METERS);
							break;
						case AreaUnit.SqMi:
							// Square miles are square feet divided by 5280², which is 27,878,400,
							// so 27,878,400 ft² gives exactly 1.
							rVal = UnitUtils.ConvertFromInternalUnits(val, DisplayUnitType.DUT_SQUARE_FEET) / 2.78784E7;
							break;
					}
					break;
				case UnitTypes.Currency:
					// Currency has no unit conversion, so the stored value passes through
					// unchanged.
					rVal = val;
					break;
				case UnitTypes.Linear:
					switch(gs.Linear) {
						case LinearUnit.Default:
							rVal = UnitUtils.ConvertFromInternalUnits(val,
							                                          revDoc.GetUnits().GetFormatOptions(UnitType.UT_Length).
								                                          DisplayUnits);
							break;
						case LinearUnit.Foot:
							rVal = UnitUtils.ConvertFromInternalUnits(val, DisplayUnitType.DUT_DECIMAL_FEET);
							break;
						case LinearUnit.Inch:
							rVal = UnitUtils.ConvertFromInternalUnits(val, DisplayUnitType.DUT_DECIMAL_INCHES);
							break;
						case LinearUnit.meter:
							rVal = UnitUtils.ConvertFromInternalUnits(val, DisplayUnitType.DUT_METERS);
							break;
						case LinearUnit.mm:
							rVal = UnitUtils.ConvertFromInternalUnits(val, DisplayUnitType.DUT_MILLIMETERS);
							break;
					}
					break;
				case UnitTypes.Volume:
					switch(gs.Volume) {
						case VolumeUnit.CubicFeet:
							rVal = UnitUtils.ConvertFromInternalUnits(val, DisplayUnitType.DUT_CUBIC_FEET);
							break;
						case VolumeUnit.CubicMeter:
							rVal = UnitUtils.ConvertFromInternalUnits(val, DisplayUnitType.DUT_CUBIC_METERS);
							break;
						case VolumeUnit.Default:
							rVal = UnitUtils.ConvertFromInternalUnits(val,
							                                          revDoc.GetUnits().GetFormatOptions(UnitType.UT_Volume).
								                                          DisplayUnits);
							break;
					}
					break;
			}

			// Every result is rounded to four decimals, even when the setting matched no case and
			// the value stayed in internal units; a converted area of 1.00003 m² becomes 1.
			// Math.Round rounds exact midpoints to the even digit by default.
			return Math.Round(rVal, 4);
		}

		/// <summary>
		/// Chooses the naming configuration by element kind: rooms and MEP spaces, types, systems,
		/// or everything else as components. It then builds the name from that configuration's
		/// fields through ConstructName.
		/// </summary>
		public static string GetExportName(Element e, COBieXS docXS, ParameterMap docParameterMap)
		{
			SettingsGeneral gs = docXS.GetSettingVM(docParameterMap).SettingMgr.General;
			
			switch(e)
			{
				case Room _:
				case Space _:
					return ConstructName(e, gs.NamingSpaces, docXS, docParameterMap);
				case FamilySymbol _:
				case ElementType _:
					return ConstructName(e, gs.NamingType, docXS, docParameterMap);
				case MEPSystem _:
					return ConstructName(e, gs.NamingSystem, docXS, docParameterMap);
			}

			return ConstructName(e, gs.NamingComponent, docXS, docParameterMap);
		}

		/// <summary>
		/// Returns "number : description" from classification parameters, or an empty string when
		/// they are missing, blank or unreadable. Options whose enum names start with "CM" read
		/// from the type, so instances are first switched to their type, and an instance with no
		/// type gives an empty string.
		/// </summary>
		public static string GetExportSystemCategory(Element e, COBieXS docXS, ParameterMap docParameterMap)
		{
			Parameter codeParam = null;
			Parameter descParam = null;

			SystemCategoryOptions opt = docXS.GetSettingVM(docParameterMap).SettingMgr.General.SystemCategoryOption;

			if(opt.ToString().StartsWith("CM")) {
				if(!(e is ElementType)) {
					var typeEl = e.Document.GetElement(e.GetTypeId());
					if(typeEl == null) {
						return string.Empty;
					}
					e = typeEl;
				}
			}
			opt = docXS.GetSettingVM(docParameterMap).SettingMgr.General.SystemCategoryOption;
			switch(opt)
			{
				case SystemCategoryOptions.LeaveBlank:
					return string.Empty;
				case SystemCategoryOptions.CMUniFormat:
					codeParam = e.LookupParameter("Classification.UniFormat.II.Number");
					descParam = e.LookupParameter("Classification.UniFormat.II.Description");
					break;
				case SystemCategoryOptions.CMUniclassSs:
					codeParam = e.LookupParameter("Classification.Uniclass.Ss.Number");
					descParam = e.LookupParameter("Classification.Uniclass.Ss.Description");
					break;
				case SystemCategoryOptions.CMOmniClass21:
					codeParam = e.LookupParameter("Classification.OmniClass.21.Number");
					descParam = e.LookupParameter("Classification.OmniClass.21.Description");
					break;
			}

			// Both parameters must exist. A blank number with the description "Walls" gives ":
			// Walls" after the trim, and two blanks give an empty string.
			if(codeParam != null && descParam != null) {
				try {
					var code = codeParam.AsString();
					var desc = descParam.AsString();
					return string.IsNullOrEmpty(code) && string.IsNullOrEmpty(desc)
						       ? string.Empty
						       : (code + " : " + desc).Trim();
				}
				catch { }
			}

			return string.Empty;
		}

		/// <summary>
		/// Tries the four category priority settings in order and keeps the first non-empty result.
		/// A priority set to NA gives "n/a", which is non-empty and ends the chain, and an unknown
		/// option throws from GetSettingValue.
		/// </summary>
		public static string GetExportCategory(Element e, COBieXS docXS, ParameterMap docParameterMap)
		{
			var result = GetSettingValue(e, docXS.GetSettingVM(docParameterMap).SettingMgr.General.FirstPriority);
			if(string.IsNullOrEmpty(result)) {
				result = GetSettingValue(e, docXS.GetSettingVM(docParameterMap).SettingMgr.General.SecondPriority);
			}
			if(string.IsNullOrEmpty(result)) {
				result = GetSettingValue(e, docXS.GetSettingVM(docParameterMap).SettingMgr.General.ThirdPriority);
			}
			if(string.IsNullOrEmpty(result)) {
				result = GetSettingValue(e, docXS.GetSettingVM(docParameterMap).SettingMgr.General.FourthPriority);
			}
			return result;
		}

		/// <summary>
		/// Returns the element's identifier in the configured style: the unique id text, the
		/// integer element id, or the mapped external identifier parameter. Any other style gives
		/// an empty string.
		/// </summary>
		public static string GetExportID(Element e, ref List<string> errorParams, ParameterMap docParameterMap,
		                                 COBieXS docXS)
		{
			switch(docXS.GetSettingVM(docParameterMap).SettingMgr.General.IDType) {
				case IDStyle.GlobalId:
					return e.UniqueId;
				case IDStyle.RevitId:
					return e.Id.IntegerValue.ToString();
				case IDStyle.Mapped:
					// Types use the type identifier mapping and everything else the instance
					// mapping. The empty default with overrideZero set turns a zero value into an
					// empty string, and missing parameters are added to errorParams.
					return GetExportParameterValue(e, e is ElementType ? "COBie.Type.ExternalIdentifier" : "COBie.ExternalIdentifier",
					                               docParameterMap, docXS, ref errorParams, "", true, false);
			}

			return string.Empty;
		}

		/// <summary>
		/// Uses the named parameter only when it exists, stores a string and is not empty. A null
		/// or empty paramName skips the lookup, and any other case falls back to
		/// GetExportDescription.
		/// </summary>
		public static string GetExportDescriptionWithOverride(Element e, string paramName, COBieXS docXS,
		                                                      ParameterMap docParameterMap)
		{
			Parameter pOver = null;

			if(!string.IsNullOrEmpty(paramName)) {
				pOver = e.LookupParameter(paramName);
			}

			if(pOver == null || pOver.StorageType != StorageType.String || string.IsNullOrEmpty(pOver.AsString())) {
				return GetExportDescription(e, docXS, docParameterMap);
			}
			else {
				return pOver.AsString();
			}
		}

		/// <summary>
		/// With UseDescFromTypeProps set, the description is the type's Type Description; otherwise
		/// it is built from names joined by "_". Family instances and symbols use "Family_Type" (a
		/// symbol "600x900" of family "Window" gives "Window_600x900"). Other types and non-family
		/// elements use "Category_Name", and non-family elements return an empty string when the
		/// setting is on.
		/// </summary>
		public static string GetExportDescription(Element e, COBieXS docXS, ParameterMap docParameterMap)
		{
			FamilySymbol tpe;
			if(e is FamilyInstance) {
				var fi = (FamilyInstance)e;
				// Casts the instance's type straight to FamilySymbol, since a family instance's
				// type element is expected to be one.
				tpe = (FamilySymbol)e.Document.GetElement(fi.GetTypeId());
			}
			else if(e is FamilySymbol) {
				tpe = (FamilySymbol)e;
			}
			else if(e is ElementType) {
				if(docXS.GetSettingVM(docParameterMap).SettingMgr.General.UseDescFromTypeProps) {
					return e.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_DESCRIPTION).AsString();
				}
				else {
					return e.Category.Name + "_" + e.Name;
				}
			}
			else {
				if(docXS.GetSettingVM(docParameterMap).SettingMgr.General.UseDescFromTypeProps) {
					return string.Empty;
				}
				else {
					return e.Category.Name + "_" + e.Name;
				}
			}

			if(docXS.GetSettingVM(docParameterMap).SettingMgr.General.UseDescFromTypeProps) {
				return tpe.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_DESCRIPTION).AsString();
			}
			else {
				return tpe.Family.Name + "_" + tpe.Name;
			}
		}

		/// <summary>
		/// Returns the export name of the room or MEP space that holds the element, or an empty
		/// string. The element's category must appear in the category settings, matched by
		/// comparing the built-in category number with the category id; its asRoom flag picks rooms
		/// or spaces. Only family instances can produce a name.
		/// </summary>
		public static string GetSpaceName(Element el, COBieXS docXS, ParameterMap docParameterMap)
		{
			if(el == null) {
				return string.Empty;
			}

			CategoryData catChoice = docXS.GetSettingVM(docParameterMap).SettingMgr.General.CategorySettings.FirstOrDefault(
					x => (int)x.BICValue == el.Category.Id.IntegerValue);

			if(catChoice == null) {
				return string.Empty;
			}

			if(catChoice.asRoom) {
				// The phase the element was created in. When it resolves, the to/from room lookups
				// below use that phase; otherwise they use the properties without a phase
				// argument.
				Element ph = el.Document.GetElement(el.CreatedPhaseId);
				if(el is FamilyInstance) {
					var fi = (FamilyInstance)el;

					// Doors and windows report both sides as "to,from", with "n/a" for a side that
					// has no room. A door whose only room is exported as "A" gives "A,n/a".
					if(fi.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors ||
					   fi.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows) {
						Room toRoom = null;
						try {
							if(ph == null)
								toRoom = fi.ToRoom;
							else
								toRoom = fi.get_ToRoom((Phase)ph);
						}
						catch { }

						Room fromRoom = null;
						try {
							if(ph == null)
								fromRoom = fi.FromRoom;
							else
								fromRoom = fi.get_FromRoom((Phase)ph);
						}
						catch { }

						string roomName = "n/a";
						string fromroomName = "n/a";

						if(toRoom != null) {
							roomName = GetExportName(toRoom, docXS, docParameterMap);
						}

						if(fromRoom != null) {
							fromroomName = GetExportName(fromRoom, docXS, docParameterMap);
						}
						return roomName + "," + fromroomName;
					}

					Room rm;
					try {
						rm = fi.Room;
					}
					catch {
						rm = null;
					}
					// When the instance reports no room, its insertion point is tested against
					// every room in the document, without any phase filter. Elements placed by a
					// curve have no point and return an empty string.
					if(rm == null && el.Location is LocationPoint) {
						Element rFromPnt = GetRoomFromPoint(((LocationPoint)el.Location).Point, el.Document, true);
						if(rFromPnt == null) {
							return string.Empty;
						}
						return GetExportName(rFromPnt, docXS, docParameterMap);
					}
					if(rm != null) {
						return GetExportName(rm, docXS, docParameterMap);
					}
					return string.Empty;
				}
				else {
					return string.Empty;
				}
			}
			else {
				// The space branch has no door or window case, so doors get the single space that
				// holds them, found the same way as any other instance.
				if(el is FamilyInstance) {
					var fi = (FamilyInstance)el;
					Space sp;
					try {
						sp = fi.Space;
					}
					catch {
						sp = null;
					}
					if(sp == null && el.Location is LocationPoint) {
						Element sFromPnt = GetRoomFromPoint(((LocationPoint)el.Location).Point, el.Document, false);
						if(sFromPnt == null) {
							return string.Empty;
						}
						return GetExportName(sFromPnt, docXS, docParameterMap);
					}
					else if(sp != null) {
						return GetExportName(sp, docXS, docParameterMap);
					}
					else {
						return string.Empty;
					}
				}
				else {
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// Returns the stored value as text without unit conversion, which FindBestParameter uses
		/// to test whether a parameter is empty. Doubles stay in internal units, an unset element
		/// id gives null, string parameters may give null, and any storage type not listed gives an
		/// empty string.
		/// </summary>
		public static string GetParameterRawValue(Parameter p)
		{
			switch(p.StorageType) {
				case StorageType.Double:
					return p.AsDouble().ToString();

				case StorageType.ElementId:
					ElementId eid = p.AsElementId();
					if(eid != ElementId.InvalidElementId) {
						return eid.IntegerValue.ToString();
					}
					return null;

				case StorageType.Integer:
					return p.AsInteger().ToString();

				case StorageType.String:
					return p.AsString();
			}

			return string.Empty;
		}

		/// <summary>
		/// Formats one parameter for export. Strings are returned as stored. Doubles with area,
		/// volume, length or currency units go through GetConvertedUnit, so they follow the unit
		/// settings and are rounded to four decimals. Element ids give the referenced element's
		/// name, or empty when it is not found. Doubles and integers both accept zero and negative
		/// overrides.
		/// </summary>
		public static string GetParamValue(COBieXS docXS, ParameterMap docParameterMap, Parameter p, bool overrideZero, bool overrideNegative,
		                                   string overrideValue,
		                                   ref List<string> errorParams)
		{
			Element el;
			int iVal;
			string rVal;
			double dVal;
			switch(p.StorageType) {
				case StorageType.String:
					return p.AsString();

				case StorageType.Double:
					double dbl;
					switch(p.Definition.UnitType) {
						case UnitType.UT_Area:
							dbl = GetConvertedUnit(UnitTypes.Area, p.AsDouble(), p.Element.Document, docXS, docParameterMap);
							// Compared after rounding, so with overrideZero set a length that
							// converts to 0.00004 rounds to 0 and returns overrideValue. Numbers
							// are turned into text with double.ToString, which uses the current
							// culture's decimal separator.
							if((overrideNegative && dbl < 0) || (overrideZero && dbl == 0))
								return overrideValue;
							return dbl.ToString();
						case UnitType.UT_Volume:
							dbl = GetConvertedUnit(UnitTypes.Volume, p.AsDouble(), p.Element.Document, docXS, docParameterMap);
							if((overrideNegative && dbl < 0) || (overrideZero && dbl == 0))
								return overrideValue;
							return dbl.ToString();
						case UnitType.UT_Length:
							dbl = GetConvertedUnit(UnitTypes.Linear, p.AsDouble(), p.Element.Document, docXS, docParameterMap);
							if((overrideNegative && dbl < 0) || (overrideZero && dbl == 0))
								return overrideValue;
							return dbl.ToString();
						case UnitType.UT_Currency:
							dbl = GetConvertedUnit(UnitTypes.Currency, p.AsDouble(), p.Element.Document, docXS, docParameterMap);
							if((overrideNegative && dbl < 0) || (overrideZero && dbl == 0))
								return overrideValue;
							return dbl.ToString();
						// Other unit types use the document's display units with no rounding. If
						// that conversion throws, the raw internal value is written instead, and
						// no override applies in that case.
						default:
							try {
								dVal = p.AsDouble();
								dVal = UnitUtils.ConvertFromInternalUnits(dVal,
								                                          p.Element.Document.GetUnits().GetFormatOptions(
									                                          p.Definition.UnitType).DisplayUnits);
								if((overrideNegative && dVal < 0) || (overrideZero && dVal == 0)) {
									rVal = overrideValue;
								}
								else {
									rVal = dVal.ToString();
								}
							}
							catch {
								rVal = p.AsDouble().ToString();
							}
							break;
					}
					return rVal;

				case StorageType.ElementId:
					el = p.Element.Document.GetElement(p.AsElementId());
					if(el == null) {
						return string.Empty;
					}
					return el.Name;

				case StorageType.Integer:
					iVal = p.AsInteger();
					if((overrideNegative && iVal < 0) || (overrideZero && iVal == 0)) {
						return overrideValue;
					}
					else {
						return iVal.ToString();
					}
			}
			// Reached only for a storage type not handled above, such as None. Its name is
			// recorded once in errorParams and an empty string is returned.
			if(!errorParams.Contains(p.Definition.Name)) {
				errorParams.Add(p.Definition.Name);
			}
			return string.Empty;
		}

		/// <summary>
		/// A parameter that the element lacks returns overrideValue straight away and, unlike a
		/// missing mapped parameter, is not added to errorParams.
		/// </summary>
		public static string GetParamValue(COBieXS docXS, ParameterMap docParameterMap, Element e, string paramName, bool overrideZero, bool overrideNegative,
		                                   string overrideValue,
		                                   ref List<string> errorParams)
		{
			Parameter p = e.LookupParameter(paramName);
			if(p == null) {
				return overrideValue;
			}
			else {
				return GetParamValue(docXS, docParameterMap, p, overrideZero, overrideNegative, overrideValue, ref errorParams);
			}
		}

		/// <summary>
		/// Builds a tab-aligned, CRLF-separated diagnostic block for one assembly: identity, code
		/// base, trust and cache flags, then one line per referenced assembly.
		/// </summary>
		public static string GetAssemblyData(Assembly a)
		{
			string rString = "Name:\t\t" + a.FullName + "\r\n";
			rString += "Path:\t\t" + a.GetName().CodeBase + "\r\n";
			rString += "Refl Only:\t" + a.ReflectionOnly.ToString() + "\r\n";
			rString += "Full Trust:\t" + a.IsFullyTrusted.ToString() + "\r\n";
			rString += "Context:\t" + a.HostContext + "\r\n";
			rString += "GAC:\t\t" + a.GlobalAssemblyCache.ToString() + "\r\n";
			rString += "\r\nReferenced Assemblies:\r\n";
			foreach(AssemblyName an in a.GetReferencedAssemblies()) {
				rString += "\t" + an.FullName + "\r\n";
			}
			return rString;
		}

		/// <summary>
		/// Lists every assembly loaded in the domain, each block headed by a line of plus signs,
		/// with one more such line closing the list.
		/// </summary>
		public static string GetDomainLoadedData(AppDomain d)
		{
			string rString = "\r\n" + d.FriendlyName + "\r\n";
			rString += "\r\nLoaded Assemblies:\r\n";
			foreach(Assembly a in d.GetAssemblies()) {
				rString += "+++++++++++++++++++++++++++++++++++++++++\r\n";
				rString += GetAssemblyData(a);
			}
			rString += "+++++++++++++++++++++++++++++++++++++++++\r\n";
			return rString;
		}

		/// <summary>
		/// Builds an export value by joining the fields of the mapping whose root name matches.
		/// Plain-text fields are added as written; parameter fields are resolved on the element or
		/// its type and formatted by GetParamValue. For example, fields Width, " x ", Height, with
		/// Width 2.5 and Height missing, give "2.5 x " and add "Height" to errorParams. A null
		/// element returns defaultOverride, and a missing mapping throws.
		/// </summary>
		public static string GetExportParameterValue(Element e, string rootParameterName, ParameterMap docParameterMap, COBieXS docXS,
		                                             ref List<string> errorParams,
		                                             string defaultOverride = "", 
													 bool overrideZero = true,
		                                             bool overrideNegative = false)
		{
			if(e == null) {
				return defaultOverride;
			}

			ParameterMapping pMapping =
					docParameterMap.Mappings.FirstOrDefault(x => x.RootParameterName == rootParameterName);
			if(pMapping == null) {
				throw new Exception(@"No parameter mapping was found with the root parameter '" + rootParameterName +
				                    @"'; could not get value to export");
			}
			string result = string.Empty;
			foreach(ParameterMappingField f in pMapping.Fields) {
				if(f.IsPlainText) {
					result += f.Text;
				}
				else {
					Parameter p = FindBestParameter(e, f.Text);
					if(p == null) {
						if(!errorParams.Contains(f.Text)) {
							errorParams.Add(f.Text);
						}
					}
					else {
						string toAdd = GetParamValue(docXS, docParameterMap, p, overrideZero, overrideNegative, defaultOverride, ref errorParams);

						// With a non-empty default, an empty or exactly "0" value becomes the
						// default, even when overrideZero is false. Zero doubles also print as
						// "0", so they are caught here too.
						if((!string.IsNullOrEmpty(defaultOverride))) {
							if((string.IsNullOrEmpty(toAdd) || toAdd == "0")) {
								toAdd = defaultOverride;
							}
						}

						result += toAdd;

					}
				}
			}
			return result;
		}

		/// <summary>
		/// Walks from the element to its type, and on to that type's type, returning the first
		/// parameter with a non-empty raw value. If none has a value, it returns the last parameter
		/// found along the chain, so a blank type parameter wins over a blank instance one. It
		/// returns null when no element in the chain has the parameter.
		/// </summary>
		private static Parameter FindBestParameter(Element e, string parameterName)
		{
			Element tempEl = e;
			Parameter lastParam = null;
			Parameter param;
			while(true) {
				param = tempEl.LookupParameter(parameterName);
				if(param != null) {
					lastParam = param;
				}
				if(param != null && !string.IsNullOrEmpty(GetParameterRawValue(param))) {
					break;
				}
				// The walk ends when the current element's type id resolves to no element in the
				// document.
				Element typeEl = e.Document.GetElement(tempEl.GetTypeId());
				if(typeEl == null) {
					return lastParam;
				}
				tempEl = typeEl;
			}
			return param;
		}

		/// <summary>
		/// Rebuilds the connector, then asks for registration when the product is not registered;
		/// closing that dialog without registering returns false so the caller stops. The update
		/// notice appears only on the first call that finds a newer version.
		/// </summary>
		public static bool RunStartupChecks(string revitVersion, string revitBuild, string revitLanguage)
		{
			Initialize(revitVersion, revitBuild, revitLanguage);

			if(!_startupConnector.HasRegistered) {
				if(!_startupConnector.ShowRegistrationDialog()) {
					return false;
				}
			}
			if(!_updatesDialogGiven && _startupConnector.UpdatedVersionAvailable) {
				_updatesDialogGiven = true;
				_startupConnector.ShowUpdateDialog();
			}

			return true;
		}

		/// <summary>
		/// Creates the connector only if neither this nor RunStartupChecks has already done so,
		/// then shows the About dialog.
		/// </summary>
		public static void ShowAbout(string revitVersion, string revitBuild, string revitLanguage)
		{
			if(_startupConnector == null) {
				Initialize(revitVersion, revitBuild, revitLanguage);
			}
			if(_startupConnector != null) _startupConnector.ShowAboutDialog();
		}

		/// <summary>
		/// A project without ProjectInformation cannot be exported. The user gets a warning with
		/// repair steps, and false tells the caller to stop; otherwise it returns true with no
		/// dialog.
		/// </summary>
		public static bool ValidateDocument(Document doc)
		{
			if(doc.ProjectInformation == null) {
				var td = new TaskDialog("COBie Extension | Project Issue")
				{
					MainInstruction = "COBie Requirements were not Found",
					MainContent = "Project Information is required for COBie function and is not present in this project (possibly due to previous corruption)",
					ExpandedContent = "In order to fix this issue:" +
					                  "\n" +
					                  "\n" +
					                  @"    1. Start a new blank project" +
					                  "\n" +
					                  @"    2. Switch to this project without closing the new" +
					                  "\n" +
					                  @"    3. Transfer project standards, transferring only Project Info" +
					                  "\n" +
					                  @"    4. Re-run the COBie Extension",

					MainIcon = TaskDialogIcon.TaskDialogIconWarning,
					TitleAutoPrefix = false,
					AllowCancellation = false,
					CommonButtons = TaskDialogCommonButtons.Ok
				};
				td.Show();
				return false;
			}

			return true;
		}

		/// <summary>
		/// Appends a child element holding text. parent must be a node inside a document, because
		/// an XmlDocument's own OwnerDocument is null.
		/// </summary>
		public static void AddXmlChild(XmlNode parent, string name, string value)
		{
			XmlElement childEl = parent.OwnerDocument.CreateElement(name);
			childEl.InnerText = value;
			parent.AppendChild(childEl);
		}

		/// <summary>
		/// Appends an empty child element carrying one attribute.
		/// </summary>
		public static void AddXmlChild(XmlNode parent, string name, string attributeTitle, string attributeValue)
		{
			XmlElement childEl = parent.OwnerDocument.CreateElement(name);
			XmlAttribute childAtt = parent.OwnerDocument.CreateAttribute(attributeTitle);
			childAtt.Value = attributeValue;
			childEl.Attributes.Append(childAtt);
			parent.AppendChild(childEl);
		}

		/// <summary>
		/// Appends an empty child element with one attribute per dictionary entry, added in the
		/// dictionary's enumeration order.
		/// </summary>
		public static void AddXmlChild(XmlNode parent, string name, Dictionary<string, string> attributes)
		{
			XmlElement childEl = parent.OwnerDocument.CreateElement(name);
			foreach(var kvp in attributes) {
				XmlAttribute childAtt = parent.OwnerDocument.CreateAttribute(kvp.Key);
				childAtt.Value = kvp.Value;
				childEl.Attributes.Append(childAtt);
			}
			parent.AppendChild(childEl);
		}

		/// <summary>
		/// XmlAttributeCollection.Append replaces an attribute of the same name, so calling this
		/// twice keeps only the last value.
		/// </summary>
		public static void AddXmlAttribute(XmlNode node, string name, string value)
		{
			XmlAttribute att = node.OwnerDocument.CreateAttribute(name);
			att.Value = value;
			node.Attributes.Append(att);
		}

		/// <summary>
		/// resourceFile must be the full manifest resource name. An unknown name makes
		/// GetManifestResourceStream return null, and the StreamReader constructor then throws.
		/// </summary>
		public static string GetXmlFromEmbeddedFile(string resourceFile)
		{
			string xmlData;
			using(var streamReader = new StreamReader(typeof(SharedData).Assembly.GetManifestResourceStream(resourceFile))) {
				xmlData = streamReader.ReadToEnd();
			}
			return xmlData;
		}

		/// <summary>
		/// Reads the embedded text line by line and keeps every non-empty line. Blank lines are
		/// dropped, but lines holding only spaces are kept. The loop ends when ReadLine returns
		/// null at the end of the stream.
		/// </summary>
		public static List<string> GetValuesFromEmbeddedText(string resourceFile)
		{
			var retList = new List<string>();
			var dataString = string.Empty;
			using(var streamReader = new StreamReader(typeof(SharedData).Assembly.GetManifestResourceStream(resourceFile))) {
				do {
					dataString = streamReader.ReadLine();
					if(!string.IsNullOrEmpty(dataString)) {
						retList.Add(dataString);
					}
				}
				while(dataString != null);
			}
			return retList;
		}

		/// <summary>
		/// Serializes the shared contacts, settings and parameter map of the current document held
		/// in myXS and ParamMap.
		/// </summary>
		public static XmlDocument GetSaveData()
		{
			return GetSaveData(myXS.GetContactVM(ParamMap), myXS.GetSettingVM(ParamMap).SettingMgr, ParamMap);
		}

		/// <summary>
		/// Builds a UTF-8 standalone document with a COBieData root marked Version 2.0. It then
		/// appends contacts, settings and parameter map nodes in that order, skipping each one that
		/// is null, and attaches the root only after its children are in place.
		/// </summary>
		public static XmlDocument GetSaveData(ContactDialogVM contacts, SettingManager settings, ParameterMap paramMap)
		{
			var saveDoc = new XmlDocument();
			XmlDeclaration xmlDeclaration = saveDoc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
			saveDoc.AppendChild(xmlDeclaration);
			XmlNode rootNode = saveDoc.CreateElement("COBieData");
			XmlAttribute vernum = saveDoc.CreateAttribute("Version");
			vernum.Value = "2.0";
			rootNode.Attributes.Append(vernum);
			if(contacts != null) {
				rootNode.AppendChild(contacts.GetXmlNode(saveDoc));
			}
			if(settings != null) {
				rootNode.AppendChild(settings.GetXmlNode(saveDoc));
			}
			if(paramMap != null) {
				rootNode.AppendChild(paramMap.GetSaveNode(saveDoc));
			}
			saveDoc.AppendChild(rootNode);
			return saveDoc;
		}

		/// <summary>
		/// Stores the full settings XML as a string in the XSDataName field. Failures are logged
		/// and shown to the user but not rethrown, so callers cannot tell that saving failed.
		/// </summary>
		public static void SaveData()
		{
			try {
				XmlDocument xmlData = GetSaveData();
				myXS.XSMgr.setFieldData(XSDataName, xmlData.OuterXml, "Store COBie Settings in Extensible Storage");
			}
			catch(Exception e) {
				Log.AddLine("Exception in save data:\r\n" + e, "SD", true);
				MessageBox.Show(string.Format("Failed to save settings:\n\n{0}\n\n{1}", e.Message, e.StackTrace),
				                "Save Failed", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Lets the user pick a settings XML file and choose which of its sections to import. Each
		/// out value stays null unless that section was chosen, and contactImportMode stays
		/// AddIgnore unless contacts are imported. Returns false on cancel or a read error, and
		/// true only after the options dialog is confirmed.
		/// </summary>
		public static bool ImportData(bool defaultContactsSelected, bool defaultSettingsSelected,
		                              bool defaultMappingSelected,
		                              out ContactDialogVM contacts, out SettingManager settings,
		                              out ParameterMap paramMap,
		                              out ContactDialogVM.ImportMode contactImportMode)
		{
			contacts = null;
			contactImportMode = ContactDialogVM.ImportMode.AddIgnore;
			settings = null;
			paramMap = null;
			var openFileDialog = new OpenFileDialog
			{
				DefaultExt = ".xml",
				Filter = "Xml Documents (*.xml)|*.xml",
				AddExtension = true,
				CheckPathExists = true,
				CheckFileExists = true,
				Multiselect = false,
				Title = "Locate Settings File to Load"
			};
			if(Directory.Exists(ProjectPath)) {
				openFileDialog.InitialDirectory = ProjectPath;
			}
			bool? result = openFileDialog.ShowDialog();
			if(result != true) {
				return false;
			}
			try {
				string contents = File.ReadAllText(openFileDialog.FileName);
				var xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(contents);
				var iVm = new ImportVM();
				// A section counts as present when any element with its tag appears anywhere in
				// the file. Absent sections are disabled in the dialog, and present ones are
				// preselected according to the caller's defaults.
				if(xmlDoc.GetElementsByTagName("Contact").Count == 0) {
					iVm.HasContacts = false;
					iVm.ImportContacts = false;
				}
				else {
					iVm.HasContacts = true;
					iVm.ImportContacts = defaultContactsSelected;
				}
				if(xmlDoc.GetElementsByTagName("COBieSettings").Count == 0) {
					iVm.HasSettings = false;
					iVm.ImportSettings = false;
				}
				else {
					iVm.HasSettings = true;
					iVm.ImportSettings = defaultSettingsSelected;
				}
				if(xmlDoc.GetElementsByTagName("ParameterMap").Count == 0) {
					iVm.HasParameterMap = false;
					iVm.ImportMapping = false;
				}
				else {
					iVm.HasParameterMap = true;
					iVm.ImportMapping = defaultMappingSelected;
				}

				var dlgImportSelection = new Dlg_ImportOptions(iVm);
				result = dlgImportSelection.ShowDialog();
				if(result != true) {
					return false;
				}
				if(dlgImportSelection.myVM.ImportContacts) {
					contacts = new ContactDialogVM(contents, myXS.GetRefMgr(paramMap));
					contactImportMode = dlgImportSelection.myVM.ContactImportMode;
				}
				if(dlgImportSelection.myVM.ImportSettings) {
					settings = new SettingManager();
					// The new settings are seeded with the current document's category data before
					// SetFromXml applies the file.
					settings.General.catData.AddRange(myXS.GetSettingVM(paramMap).SettingMgr.General.catData);
					settings.SetFromXml(contents);
				}
				if(dlgImportSelection.myVM.ImportMapping) {
					paramMap = new ParameterMap(contents, myXS);
				}
				return true;
			}
			catch(Exception e) {
				MessageBox.Show(string.Format("Error, failed to read file:\n\n{0}\n\n{1}", e.Message, e.StackTrace),
				                "Import Failed", MessageBoxButton.OK, MessageBoxImage.Error);
			}
			return false;
		}

		/// <summary>
		/// Writes the given sections to a user-chosen XML file, deleting an existing file first,
		/// and reports which sections were written. GetSaveData runs outside the try block, so its
		/// exceptions reach the caller. Returns false on cancel or a save error.
		/// </summary>
		public static bool ExportData(ContactDialogVM contacts, SettingManager settings, ParameterMap paramMap)
		{
			var saveFileDialog = new SaveFileDialog
			{
				DefaultExt = ".xml",
				Filter = "Xml Documents (*.xml)|*.xml",
				AddExtension = true,
				CheckPathExists = true,
				OverwritePrompt = true,
				Title = "Select Location of Settings File"
			};
			if(Directory.Exists(ProjectPath)) {
				saveFileDialog.InitialDirectory = ProjectPath;
			}
			bool? result = saveFileDialog.ShowDialog();
			if(result != true) {
				return false;
			}
			XmlDocument saveDoc = GetSaveData(contacts, settings, paramMap);
			try {
				if(File.Exists(saveFileDialog.FileName)) {
					File.Delete(saveFileDialog.FileName);
				}
				saveDoc.Save(saveFileDialog.FileName);
				var typesDone = new List<string>();
				if(contacts != null) {
					typesDone.Add("Contacts");
				}
				if(settings != null) {
					typesDone.Add("Settings");
				}
				if(paramMap != null) {
					typesDone.Add("Parameter Map");
				}
				// "&" is inserted two characters after the last comma: three sections give
				// "Contacts, Settings, & Parameter Map", two give "Contacts, & Settings". With no
				// sections the message is just " Exported Successfully".
				string onliner = string.Join(", ", typesDone);
				if(onliner.Contains(",")) {
					onliner = onliner.Insert(onliner.LastIndexOf(",") + 2, "& ");
				}
				MessageBox.Show(onliner + " Exported Successfully", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
				return true;
			}
			catch(Exception e) {
				MessageBox.Show(string.Format("Error, failed to save file:\n\n{0}\n\n{1}", e.Message, e.StackTrace),
				                "Save Failed", MessageBoxButton.OK, MessageBoxImage.Error);
			}
			return false;
		}

		/// <summary>
		/// Joins the non-empty field values, adding the separator after each, then removes one
		/// trailing separator. Fields Number "101" and Name "Office" with "-" give "101-Office-",
		/// then "101-Office". Empty fields are skipped, so no separators are doubled.
		/// </summary>
		private static string ConstructName(Element e, NamingConfiguration cfg, COBieXS docXs, ParameterMap docParameterMap)
		{
			string result = string.Empty;
			foreach(NamingFieldData fData in cfg.Fields) {
				string fieldVal = GetFieldValue(fData, e, docXs, docParameterMap);
				if(!string.IsNullOrEmpty(fieldVal)) {
					result += cfg.UseSeparator ? fieldVal + cfg.Separator : fieldVal;
				}
			}
			if(cfg.UseSeparator && !string.IsNullOrEmpty(cfg.Separator) && result.EndsWith(cfg.Separator)) {
				result = result.Substring(0, result.Length - cfg.Separator.Length);
			}

			return result;
		}

		/// <summary>
		/// Returns the text of one naming field for the element, and an empty string when the field
		/// does not apply to that kind of element. Manual returns the configured text, and Custom
		/// reads the named parameter from the instance and then its type.
		/// </summary>
		private static string GetFieldValue(NamingFieldData field, Element e, COBieXS docXs, ParameterMap docParameterMap)
		{
			switch(field.FieldValue) {
				case NameFields.ElementId:
					return e.Id.IntegerValue.ToString();
				// Symbols, instances and Family elements give the family name. Other types give
				// FamilyName, or their category name when FamilyName is empty. Any other element
				// is resolved through its type element in the same way.
				case NameFields.Family:
					if(e != null) {
						var famSym = e as FamilySymbol;
						if(famSym != null) {
							return famSym.Family.Name;
						}
						var fInst = e as FamilyInstance;
						if(fInst != null) {
							return fInst.Symbol.Family.Name;
						}
						if(e is Family) {
							return e.Name;
						}
						var famType = e as ElementType;
						if(famType != null) {
							if(!string.IsNullOrEmpty(famType.FamilyName)) {
								return famType.FamilyName;
							}
							else {
								return famType.Category?.Name;
							}
						}
					}
					var elType = e.Document.GetElement(e.GetTypeId()) as ElementType;
					if(elType == null) {
						return string.Empty;
					}
					if(!string.IsNullOrEmpty(elType.FamilyName)) {
						return elType.FamilyName;
					}
					else {
						return elType.Category?.Name;
					}
				case NameFields.GUID:
					return e.UniqueId;

				case NameFields.Level:
					Level l = GetLevel(e);
					if(l == null) {
						return string.Empty;
					}
					else {
						return l.Name;
					}
				case NameFields.Manual:
					return field.FieldText;
				case NameFields.Mark:
					Parameter mark = e.get_Parameter(BuiltInParameter.ALL_MODEL_MARK);
					if(mark == null) {
						return string.Empty;
					}
					else {
						return mark.AsString();
					}
				// Only rooms and spaces have a name here. Every occurrence of the number text is
				// removed, so "Office 101" with number "101" gives "Office", and "Store 12 2" with
				// number "2" gives "Store 1".
				case NameFields.Name:
					if(!(e is Room) && !(e is Space)) {
						return string.Empty;
					}
					var spatialEl = (SpatialElement)e;
					if(string.IsNullOrEmpty(spatialEl.Name)) {
						return string.Empty;
					}
					if(!string.IsNullOrEmpty(spatialEl.Number)) {
						return spatialEl.Name.Replace(spatialEl.Number, string.Empty).Trim();
					}
					return spatialEl.Name;
				case NameFields.Number:
					if(!(e is Room) && !(e is Space)) {
						return string.Empty;
					}
					return ((SpatialElement)e).Number;
				case NameFields.RevitCategory:
					if(e.Category != null) {
						return e.Category.Name;
					}
					return string.Empty;
				case NameFields.SystemClassification:
					var sys = e as MEPSystem;
					if(sys == null) {
						return string.Empty;
					}
					// Reads the built-in system classification parameter, which is only reached
					// for MEP systems.
					return e.get_Parameter(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM).AsString();
				case NameFields.SystemName:
					if(!(e is MEPSystem)) {
						return string.Empty;
					}
					return e.Name;
				// Types give their own name, instances their symbol's name, and any other element
				// the name of its type element, or empty when it has none.
				case NameFields.Type:
					if(e != null) {
						if(e is FamilySymbol || e is ElementType) {
							return e.Name;
						}
						if(e is FamilyInstance) {
							return ((FamilyInstance)e).Symbol.Name;
						}
					}
					var tp = e.Document.GetElement(e.GetTypeId());
					if(tp == null) {
						return string.Empty;
					}
					return tp.Name;
				case NameFields.TypeDescription:
					var prm = e.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_DESCRIPTION);
					if(prm == null) {
						return string.Empty;
					}
					return prm.AsString();
				// The type mark is read from the type itself, from an instance's symbol, or from
				// any other element's type element. A missing parameter gives an empty string.
				case NameFields.TypeMark:
					if(e != null) {
						if(e is FamilySymbol || e is ElementType) {
							Parameter tm = e.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_MARK);
							if(tm == null) {
								return string.Empty;
							}
							return tm.AsString();
						}
						if(e is FamilyInstance) {
							return ((FamilyInstance)e).Symbol.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_MARK).AsString();
						}
					}
					Parameter typeMarkParam = e.Document.GetElement(e.GetTypeId())
					                        ?.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_MARK);
					if(typeMarkParam != null) {
						return typeMarkParam.AsString();
					}
					return string.Empty;
				case NameFields.Custom:
					// The instance parameter takes precedence, and the type is checked only when
					// the instance lacks it. Values are formatted with no overrides, and any
					// parameters recorded as errors are discarded.
					Parameter p = e.LookupParameter(field.FieldText);
					if(p == null) {
						p = e.Document.GetElement(e.GetTypeId())?.LookupParameter(field.FieldText);
					}
					if(p == null) {
						return string.Empty;
					}
					var errP = new List<string>();
					return GetParamValue(docXs, docParameterMap, p, false, false, string.Empty, ref errP);
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Finds the element's level by trying several sources in turn and stopping at the first
		/// that is set: LevelId, the level name in the family level parameter, then base level,
		/// schedule-only level, start level, roof base level and schedule level ids. Returns null
		/// when none applies.
		/// </summary>
		private static Level GetLevel(Element e)
		{
			if(e.LevelId != ElementId.InvalidElementId) {
				return e.Document.GetElement(e.LevelId) as Level;
			}
			Parameter param = e.get_Parameter(BuiltInParameter.FAMILY_LEVEL_PARAM);
			if(!string.IsNullOrEmpty(param?.AsString())) {
				// The text is matched to a level by name after removing the "Level : " prefix, so
				// "Level : Level 1" looks up "Level 1". If no level matches, the search goes on to
				// the id parameters.
				string lvlName = param.AsString().Replace("Level : ", string.Empty).Trim();
				Level lvl = new FilteredElementCollector(e.Document).OfClass(typeof(Level)).Cast<Level>()
				                                                    .FirstOrDefault(x => x != null && x.Name == lvlName);
				if(lvl != null) {
					return lvl;
				}
			}
			param = e.get_Parameter(BuiltInParameter.FAMILY_BASE_LEVEL_PARAM);
			if(param != null && param.AsElementId() != ElementId.InvalidElementId) {
				return e.Document.GetElement(param.AsElementId()) as Level;
			}
			param = e.get_Parameter(BuiltInParameter.INSTANCE_SCHEDULE_ONLY_LEVEL_PARAM);
			if(param != null && param.AsElementId() != ElementId.InvalidElementId) {
				return e.Document.GetElement(param.AsElementId()) as Level;
			}
			param = e.get_Parameter(BuiltInParameter.RBS_START_LEVEL_PARAM);
			if(param != null && param.AsElementId() != ElementId.InvalidElementId) {
				return e.Document.GetElement(param.AsElementId()) as Level;
			}
			param = e.get_Parameter(BuiltInParameter.ROOF_BASE_LEVEL_PARAM);
			if(param != null && param.AsElementId() != ElementId.InvalidElementId) {
				return e.Document.GetElement(param.AsElementId()) as Level;
			}
			param = e.get_Parameter(BuiltInParameter.SCHEDULE_LEVEL_PARAM);
			if(param != null && param.AsElementId() != ElementId.InvalidElementId) {
				return e.Document.GetElement(param.AsElementId()) as Level;
			}
			return null;
		}

		/// <summary>
		/// Returns the rooms or spaces, placed in the element's creation phase, whose geometry
		/// intersects the element. Intersection is tested by collecting every non-type element of
		/// the element's category that passes a solid filter and looking for its id in that list.
		/// </summary>
		private static List<Element> GetIntersectingSpatialElements(Element el, bool lookInRooms)
		{
			List<Element> rooms;
			if(lookInRooms) {
				rooms = new FilteredElementCollector(el.Document).OfClass(typeof(SpatialElement)).Where(
						x => x is Room && x.get_Parameter(BuiltInParameter.ROOM_PHASE).AsElementId().IntegerValue ==
						     el.CreatedPhaseId.IntegerValue).ToList();
			}
			else {
				rooms = new FilteredElementCollector(el.Document).OfClass(typeof(SpatialElement)).Where(
						x => x is Space && x.get_Parameter(BuiltInParameter.ROOM_PHASE).AsElementId().IntegerValue ==
						     el.CreatedPhaseId.IntegerValue).ToList();
			}
			var retVal = new List<Element>();
			foreach(Element r in rooms) {
				var op = new Options
				{
					IncludeNonVisibleObjects = true
				};
				// Only the first geometry object is used. If that object is not a solid, the
				// result is null and the room is skipped, even when later objects are solids.
				Solid rSol = r.get_Geometry(op).Select(go => go as Solid).FirstOrDefault();
				if(rSol != default(Solid)) {
					var sf = new ElementIntersectsSolidFilter(rSol);

					if(new FilteredElementCollector(el.Document).OfCategoryId(el.Category.Id).WhereElementIsNotElementType()
					                                           .WherePasses(sf).ToList().FirstOrDefault(
							                                           x => x.Id.IntegerValue == el.Id.IntegerValue) != null) {
						retVal.Add(r);
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// Returns the first room or space that contains the point, checking every one in the
		/// document regardless of phase. Returns null when the point lies in none.
		/// </summary>
		private static Element GetRoomFromPoint(XYZ pnt, Document doc, bool lookInRooms)
		{
			if(lookInRooms) {
				return
						new FilteredElementCollector(doc).OfClass(typeof(SpatialElement)).Where(x => x is Room).ToList().Cast
								<Room>().FirstOrDefault(x => x.IsPointInRoom(pnt));
			}
			return
					new FilteredElementCollector(doc).OfClass(typeof(SpatialElement)).Where(x => x is Space).ToList().Cast
							<Space>().FirstOrDefault(x => x.IsPointInSpace(pnt));
		}

		/// <summary>
		/// Returns the category text for one priority option. Built-in Uniformat and Keynote
		/// parameters are returned as stored, classification options go through GetCmValue, NA
		/// gives "n/a", and unknown options throw ArgumentOutOfRangeException.
		/// </summary>
		private static string GetSettingValue(Element e, PriorityOptions opt)
		{
			Parameter param = null;
			switch(opt) {
				case PriorityOptions.AssemblyCode_Uniformat:
					param = e.get_Parameter(BuiltInParameter.UNIFORMAT_CODE);
					break;
				case PriorityOptions.ClassificationManagerMasterformat:
					return GetCmValue(e, "Classification.MasterFormat.Number",
					                  "Classification.MasterFormat.Description");
				case PriorityOptions.ClassificationManagerOC21:
					return GetCmValue(e, "Classification.OmniClass.21.Number", "Classification.OmniClass.21.Description");
				case PriorityOptions.ClassificationManagerOC22:
					return GetCmValue(e, "Classification.OmniClass.22.Number", "Classification.OmniClass.22.Description");
				case PriorityOptions.ClassificationManagerOC23:
					return GetCmValue(e, "Classification.OmniClass.23.Number", "Classification.OmniClass.23.Description");
				case PriorityOptions.ClassificationManagerUniformat:
					return GetCmValue(e, "Classification.UniFormat.II.Number", "Classification.UniFormat.II.Description");
				case PriorityOptions.Keynote:
					param = e.get_Parameter(BuiltInParameter.KEYNOTE_PARAM);
					break;
				case PriorityOptions.NA:
					return "n/a";
				case PriorityOptions.OmniClass:
					Parameter omniCode = e.get_Parameter(BuiltInParameter.OMNICLASS_CODE);
					Parameter omniCaption = e.get_Parameter(BuiltInParameter.OMNICLASS_DESCRIPTION);
					if(omniCode != null && omniCaption != null) {
						try {
							string code = omniCode.AsString();
							string desc = omniCaption.AsString();
							if(string.IsNullOrEmpty(code)) {
								return string.Empty;
							}
							var seg = code.Split('.');
							string codeString = string.Empty;
							for(int i = 0; i < seg.Length; i++) {
								codeString += seg[i] + (i == 0 ? @"-" : @" ");
							}
							codeString = codeString.Trim();
							return codeString + @" : " + desc;
						}
						catch { }
					}
					break;
				case PriorityOptions.UniclassPr:
					return GetCmValue(e, "Classification.Uniclass.Pr.Number", "Classification.Uniclass.Pr.Description");
				case PriorityOptions.UniclassEf:
					return GetCmValue(e, "Classification.Uniclass.EF.Number", "Classification.Uniclass.EF.Description");
				default:
					throw new ArgumentOutOfRangeException("opt", opt, null);
			}
			if(param != null) {
				return param.AsString();
			}
			return string.Empty;
		}

		/// <summary>
		/// Joins the two named parameters as "number : description", trimmed. Both must exist; both
		/// blank, or an exception while reading them, gives an empty string.
		/// </summary>
		private static string GetCmValue(Element e, string numberParam, string descriptionParam)
		{
			var p1 = e.LookupParameter(numberParam);
			var p2 = e.LookupParameter(descriptionParam);
			if(p1 != null && p2 != null) {
				try {
					var p1String = p1.AsString();
					var p2String = p2.AsString();
					return string.IsNullOrEmpty(p1String) && string.IsNullOrEmpty(p2String)
						       ? string.Empty
						       : (p1String + " : " + p2String).Trim();
				}
				catch { }
			}
			return string.Empty;
		}

		/// <summary>
		/// Builds the startup connector from this assembly's version and embedded images, addressed
		/// by pack URIs within the assembly. The Revit release is the first run of four digits in
		/// the version string, or empty when there is none.
		/// </summary>
		private static void Initialize(string revitVersion, string revitBuild, string revitLanguage)
		{
			string assyName = typeof(SharedData).Assembly.GetName().Name;
			ImageSource headerImage = new BitmapImage(new Uri(string.Format("pack://application:,,,/{0};component/Images/HeaderImage_COBie.png", assyName),
			                                                  UriKind.RelativeOrAbsolute));
			ImageSource aboutIcon = new BitmapImage(new Uri(string.Format("pack://application:,,,/{0};component/Images/COBieExtension.ico", assyName),
			                                                UriKind.RelativeOrAbsolute));
			string revitYear = new Regex("[0-9]{4}").Match(revitVersion).Value;
			_startupConnector = new StartupToolsConnector(new SoftwareDefinition
			{
				CurrentVersion = typeof(SharedData).Assembly.GetName().Version,
				DialogIcon = aboutIcon,
				DialogImage = headerImage,
				Title = "COBie Extension",
				WebsiteLink = "http://www.vendor.example/cobieextension",
				Host = new HostSoftware
				{
					Build = revitBuild,
					Title = "Revit",
					Language = revitLanguage,
					ReleaseVersion = revitYear
				}
			});
		}
	}
}
