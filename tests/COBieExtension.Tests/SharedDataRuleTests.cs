// The export rules in SharedData that the export and modify jobs rest on: names built from the
// naming settings, unit conversion per setting, category priorities, the space names of doors and
// other components, and which systems export. Settings are handed to the storage object as the
// settings window does (reading them back from storage needs WPF, see ExportTests).
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using DORRENO.Revit.COBie.COBieExtension;
using DORRENO.Revit.COBie.COBieExtension.Settings;
using Xunit;
using N = DORRENO.Revit.COBie.COBieExtension.Settings.Enums.NameFields;

namespace COBieExtension.Tests
{
	/// <summary>
	/// xUnit makes a new instance for each test, so every test gets its own document, storage, map
	/// and settings.
	/// </summary>
	[Collection("Revit")]
	public class SharedDataRuleTests
	{
		private readonly Document _doc = new Document(new Application { Username = "bob" }, "R", "C:\\p\\r.rvt");
		private readonly COBieXS _xs;
		private readonly ParameterMap _map;
		/// <summary>
		/// Tests change _g after the constructor has run and expect SharedData to see those changes
		/// through _xs.
		/// </summary>
		private readonly SettingsGeneral _g = new SettingsGeneral();

		public SharedDataRuleTests()
		{
			_doc.AddElement(new ProjectInfo { Name = "P" });
			_xs = new COBieXS(_doc);
			_map = new ParameterMap(_doc, _xs);
			// Settings are handed in here directly rather than read from storage.
			_xs.SetSettingVM(new WizardVM(new SettingManager { General = _g }));
		}

		/// <summary>
		/// Replaces the whole field list, and a null text becomes an empty string.
		/// </summary>
		private static void Name(NamingConfiguration cfg, bool useSeparator, string separator, params (N f, string text)[] fields)
		{
			cfg.Fields.Clear();
			foreach (var (f, text) in fields) cfg.Fields.Add(new NamingFieldData { FieldValue = f, FieldText = text ?? string.Empty });
			cfg.UseSeparator = useSeparator;
			cfg.Separator = separator;
		}

		/// <summary>
		/// A negative cobie adds no parameter; 0 or 1 adds an Integer parameter named COBie, which
		/// ShouldElementExport reads.
		/// </summary>
		private T Add<T>(T e, BuiltInCategory bic = BuiltInCategory.INVALID, int cobie = -1) where T : Element
		{
			_doc.AddElement(e, bic);
			if (cobie >= 0) e.AddParameter("COBie", StorageType.Integer, cobie);
			return e;
		}

		/// <summary>
		/// Each room gets a new level named L1.
		/// </summary>
		private Room Room(string name, string number) => Add(new Room { Name = name, Number = number, LevelId = Add(new Level { Name = "L1" }).Id });

		[Fact]
		public void ExportName_JoinsTheConfiguredFields_WithOrWithoutSeparator()
		{
			Room room = Room("Office 101", "101");
			// The empty Mark adds neither text nor a second separator; the trailing one is cut.
			Name(_g.NamingSpaces, true, "-", (N.Level, null), (N.Number, null), (N.Mark, null), (N.Name, null), (N.NA, null));
			Assert.Equal("L1-101-Office", SharedData.GetExportName(room, _xs, _map));
			_g.NamingSpaces.UseSeparator = false;
			// Without the separator the same fields are simply joined together.
			Assert.Equal("L1101Office", SharedData.GetExportName(room, _xs, _map));

			var type = Add(new FamilySymbol { Name = "AHU 500", FamilyName = "AHU" }, BuiltInCategory.OST_MechanicalEquipment);
			type.AddParameter(BuiltInParameter.ALL_MODEL_TYPE_MARK, StorageType.String, "T1");
			type.AddParameter("Tag", StorageType.String, "X9");
			var fi = Add(new FamilyInstance { TypeId = type.Id }, BuiltInCategory.OST_MechanicalEquipment);
			Name(_g.NamingType, true, " : ", (N.Family, null), (N.Type, null), (N.TypeMark, null));
			// The type name joins family, type and type mark with " : ".
			Assert.Equal("AHU : AHU 500 : T1", SharedData.GetExportName(type, _xs, _map));
			// Components use their own configuration; a custom parameter is also read from the type.
			Name(_g.NamingComponent, false, "_", (N.Manual, "EQ-"), (N.TypeMark, null), (N.Custom, "Tag"), (N.Family, null));
			// "EQ-" is manual text, T1 is the type mark, X9 is the type's Tag (the instance has
			// none), and AHU is the family, all with no separator.
			Assert.Equal("EQ-T1X9AHU", SharedData.GetExportName(fi, _xs, _map));
			var sys = Add(new MEPSystem { Name = "SA-1" }, BuiltInCategory.OST_DuctSystem);
			Name(_g.NamingSystem, true, "/", (N.Manual, "SYS"), (N.SystemName, null));
			// The manual text comes before the system name, joined with "/".
			Assert.Equal("SYS/SA-1", SharedData.GetExportName(sys, _xs, _map));
		}

		[Fact]
		public void ConvertedUnit_FollowsTheUnitSettings()
		{
			double Conv(SharedData.UnitTypes t, double v) => SharedData.GetConvertedUnit(t, v, _doc, _xs, _map);
			// Input is in feet. The project starts with imperial units, so Default keeps 10, Inch
			// gives 120, meter 3.048 and mm 3048.
			var linear = new (Enums.LinearUnit u, double r)[] { (Enums.LinearUnit.Default, 10), (Enums.LinearUnit.Foot, 10), (Enums.LinearUnit.Inch, 120), (Enums.LinearUnit.meter, 3.048), (Enums.LinearUnit.mm, 3048) };
			foreach (var (u, r) in linear) { _g.Linear = u; Assert.Equal(r, Conv(SharedData.UnitTypes.Linear, 10)); }
			// 27,878,400 ft² is one square mile, 2.589988 km², 2,589,988.1 m².
			var area = new (Enums.AreaUnit u, double r)[] { (Enums.AreaUnit.Default, 2.78784E7), (Enums.AreaUnit.SqFt, 2.78784E7), (Enums.AreaUnit.SqMi, 1), (Enums.AreaUnit.SqKM, 2.59), (Enums.AreaUnit.SqMeter, 2589988.1103) };
			// Input is 27,878,400 ft², so each result is one square mile in the chosen unit.
			foreach (var (u, r) in area) { _g.Area = u; Assert.Equal(r, Conv(SharedData.UnitTypes.Area, 2.78784E7)); }
			_g.Volume = Enums.VolumeUnit.CubicMeter; // 100 ft³ = 2.8317 m³
			// 100 × 0.0283168 = 2.83168, expected as 2.8317.
			Assert.Equal(2.8317, Conv(SharedData.UnitTypes.Volume, 100));
			_g.Volume = Enums.VolumeUnit.CubicFeet;
			Assert.Equal(100, Conv(SharedData.UnitTypes.Volume, 100));
			// Currency is not converted; 1.23456 is expected as 1.2346.
			Assert.Equal(1.2346, Conv(SharedData.UnitTypes.Currency, 1.23456));
			// Default follows the project's display units.
			using (var t = new Transaction(_doc, "u")) { t.Start(); _doc.SetUnits(new Units(UnitSystem.Metric)); t.Commit(); }
			_g.Linear = Enums.LinearUnit.Default; _g.Volume = Enums.VolumeUnit.Default;
			Assert.Equal(3048, Conv(SharedData.UnitTypes.Linear, 10));
			Assert.Equal(2.8317, Conv(SharedData.UnitTypes.Volume, 100));
		}

		[Fact]
		public void ExportCategory_TakesTheFirstFilledPriority()
		{
			var type = Add(new FamilySymbol { Name = "T", FamilyName = "F" }, BuiltInCategory.OST_MechanicalEquipment);
			Parameter omni = type.AddParameter(BuiltInParameter.OMNICLASS_CODE, StorageType.String, "23.30.10");
			type.AddParameter(BuiltInParameter.OMNICLASS_DESCRIPTION, StorageType.String, "Fans");
			Parameter uni = type.AddParameter(BuiltInParameter.UNIFORMAT_CODE, StorageType.String, "D30");
			Parameter key = type.AddParameter(BuiltInParameter.KEYNOTE_PARAM, StorageType.String, "K1");
			_g.FirstPriority = Enums.PriorityOptions.OmniClass; _g.SecondPriority = Enums.PriorityOptions.AssemblyCode_Uniformat; _g.ThirdPriority = Enums.PriorityOptions.Keynote;
			// The OmniClass code 23.30.10 comes out as "23-30 10" with its description appended
			// after " : ".
			Assert.Equal("23-30 10 : Fans", SharedData.GetExportCategory(type, _xs, _map));
			using (var t = new Transaction(_doc, "c"))
			{
				t.Start();
				// Each emptied code passes the choice to the next priority, and once all three are
				// empty the result is "n/a".
				omni.Set("");
				Assert.Equal("D30", SharedData.GetExportCategory(type, _xs, _map));
				uni.Set("");
				Assert.Equal("K1", SharedData.GetExportCategory(type, _xs, _map));
				key.Set("");
				Assert.Equal("n/a", SharedData.GetExportCategory(type, _xs, _map));
				t.Commit();
			}
			// All three codes are still empty here.
			_g.FirstPriority = Enums.PriorityOptions.NA;
			Assert.Equal("n/a", SharedData.GetExportCategory(type, _xs, _map));
		}

		[Fact]
		public void SpaceName_OfDoorsIsToAndFrom_OtherComponentsFollowTheirCategorySetting()
		{
			Name(_g.NamingSpaces, true, "-", (N.Number, null), (N.Name, null));
			Room office = Room("Office", "101"), hall = Room("Hall", "100");
			var space = Add(new Space { Name = "Plant", Number = "201" });
			var type = Add(new FamilySymbol { Name = "D", FamilyName = "Door" }, BuiltInCategory.OST_Doors);
			var door = Add(new FamilyInstance { TypeId = type.Id, ToRoom = office, FromRoom = hall }, BuiltInCategory.OST_Doors);
			// The To room comes first and the From room second, joined by a comma; each is named
			// with NamingSpaces.
			Assert.Equal("101-Office,100-Hall", SharedData.GetSpaceName(door, _xs, _map));
			door.FromRoom = null;
			// A missing room leaves "n/a" in its place.
			Assert.Equal("101-Office,n/a", SharedData.GetSpaceName(door, _xs, _map));
			// Mechanical equipment is placed by space, furniture by room, a category with no entry nowhere.
			var ahu = Add(new FamilyInstance { Space = space, Room = office }, BuiltInCategory.OST_MechanicalEquipment);
			var desk = Add(new FamilyInstance { Space = space, Room = office }, BuiltInCategory.OST_Furniture);
			var wire = Add(new FamilyInstance { Space = space, Room = office }, BuiltInCategory.OST_Areas);
			// Mechanical equipment gives the space, furniture gives the room, and OST_Areas, which
			// has no category entry, gives an empty string.
			Assert.Equal(new[] { "201-Plant", "101-Office", "" }, new[] { ahu, desk, wire }.Select(x => SharedData.GetSpaceName(x, _xs, _map)));
			_g.CategorySettings.First(x => x.BICValue == BuiltInCategory.OST_MechanicalEquipment).asRoom = true;
			// Setting asRoom for mechanical equipment switches it to the room.
			Assert.Equal("101-Office", SharedData.GetSpaceName(ahu, _xs, _map));
		}

		[Fact]
		public void ShouldElementExport_System_NeedsAMemberThatExports()
		{
			// Adds a duct system with the given COBie flag and inserts the members.
			MEPSystem Sys(int cobie, params Element[] members)
			{
				var s = Add(new MEPSystem { Name = "S" }, BuiltInCategory.OST_DuctSystem, cobie);
				foreach (Element m in members) s.Elements.Insert(m);
				return s;
			}
			bool Exp(Element e, bool ignore = false) => SharedData.ShouldElementExport(e, _xs, _map, ignore);
			var yes = Add(new FamilyInstance(), BuiltInCategory.OST_DuctTerminal, 1);
			var no = Add(new FamilyInstance(), BuiltInCategory.OST_DuctTerminal, 0);
			var ph = Add(new FamilyInstance(), BuiltInCategory.OST_DuctCurves, 1);
			// A placeholder is told apart only by its category name.
			ph.Category.Name = "Duct Placeholders";
			// A system exports only if its own flag is 1 and at least one member has flag 1 and is
			// not a placeholder. An empty system exports only when ignore is true.
			Assert.True(Exp(Sys(1, no, yes)));
			Assert.False(Exp(Sys(0, yes)));
			Assert.False(Exp(Sys(1, no)));
			Assert.False(Exp(Sys(1, ph)));
			Assert.False(Exp(Sys(1)));
			Assert.True(Exp(Sys(1), ignore: true));
			_g.ComponentsInSystems = true;
			// With ComponentsInSystems set, a member without the flag counts, but a placeholder
			// still does not.
			Assert.True(Exp(Sys(1, no)));
			Assert.False(Exp(Sys(1, ph)));
			// Without the COBie flag the type flag decides; project information always exports.
			var type = Add(new FamilySymbol { Name = "T" }, BuiltInCategory.OST_DuctTerminal);
			type.AddParameter("COBie.Type", StorageType.Integer, 1);
			// The type has no COBie parameter, so its COBie.Type value of 1 decides; a type with
			// neither parameter does not export.
			Assert.True(Exp(type));
			Assert.False(Exp(Add(new FamilySymbol { Name = "U" }, BuiltInCategory.OST_DuctTerminal)));
			Assert.True(Exp(_doc.ProjectInformation));
		}
	}
}
