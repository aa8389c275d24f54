// Export job (DomainExporter): the sheet methods Execute runs, in its order and with its arguments,
// on a copy of the USA template opened as GetFileWrapper does, over a stand-in document whose
// contacts, references, settings and parameter map are stored as the add-in stores them.
// Not tested here: Execute itself (it shows Wnd_Export / Dlg_Progress / Dlg_Validation, reads
// SharedData.Log and SharedData.myXS, which need WPF), ExportZone (its zone manager reads the zones
// through SharedData.myXS; StorageTests covers the zones themselves) and the DomainIsolator (not
// needed).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.IFC;
using Autodesk.Revit.DB.Mechanical;
using DORRENO.Revit.COBie.COBieExtension;
using DORRENO.Revit.COBie.COBieExtension.Export;
using DORRENO.Revit.COBie.COBieExtension.Settings;
using xlConnector;
using Xunit;

namespace COBieExtension.Tests
{
	[Collection("Revit")]
	public class ExportTests
	{
		/// <summary>
		/// One built document and what the tests check against it: XS and Map are the storage and
		/// map made after the settings were stored, Rooms holds the two rooms and two spaces in
		/// creation order, and Comps holds the two mechanical components.
		/// </summary>
		private sealed class Model
		{
			public Document Doc; public COBieXS XS; public ParameterMap Map;
			public List<Element> Rooms = new List<Element>();
			public FamilySymbol Type; public List<FamilyInstance> Comps = new List<FamilyInstance>();
			public MEPSystem Sys;
		}

		/// <summary>
		/// Shared by every built document; Export also reads its VersionName and VersionBuild. Its
		/// user name is the RevitID used in the stored contact reference.
		/// </summary>
		private static readonly Application App = new Application { Username = "bob" };

		/// <summary>
		/// Adds a parameter only when the element has none of that name, so the first value given
		/// wins and Fill's empty values never replace one set earlier. The storage type follows the
		/// value: an int gives Integer, a double gives Double, and anything else gives String.
		/// </summary>
		private static void P(Element e, string name, object v, UnitType ut = UnitType.UT_Undefined)
		{
			if (e.LookupParameter(name) != null) return;
			StorageType st = v is int ? StorageType.Integer : v is double ? StorageType.Double : StorageType.String;
			e.AddParameter(name, st, v, ut);
		}

		// Every mapped parameter of the given sheets exists (empty unless set before).
		private static void Fill(Element e, ParameterMap map, bool isType, params string[] sheets)
		{
			// Types take the COBie.Type.* names and other elements the plain COBie.* ones; all of
			// them share the same creator and creation time.
			P(e, isType ? "COBie.Type.CreatedBy" : "COBie.CreatedBy", "ann@x.com");
			P(e, isType ? "COBie.Type.CreatedOn" : "COBie.CreatedOn", "2020-05-04T13:07:00");
			P(e, isType ? "COBie.Type.ExternalIdentifier" : "COBie.ExternalIdentifier", "");
			// Each mapping whose sheet is listed gets its single parameter, for example every
			// Space mapping on each room and space.
			foreach (ParameterMapping m in map.Mappings.Where(x => sheets.Contains(x.COBieSheet)))
				P(e, map.GetSingleParamName(m.RootParameterName), "");
		}

		/// <summary>
		/// Builds two levels, two rooms, two spaces, one mechanical type with two instances in one
		/// system, and stores the settings and contacts. It then writes the export names in a
		/// transaction. set lets a test change the general settings before they are stored.
		/// </summary>
		private static Model Build(string tag, Action<SettingsGeneral> set = null)
		{
			var doc = new Document(App, tag, "C:\\p\\" + tag + ".rvt");
			var pi = new ProjectInfo { Name = tag };
			doc.AddElement(pi);
			var levels = new List<Level>();
			// Elevations are in feet, the internal unit, so 10 ft exports as 3048 under the
			// millimetre setting below.
			foreach (double elev in new[] { 0d, 10d })
			{
				var l = new Level { Name = tag + "-L" + elev, Elevation = elev };
				doc.AddElement(l);
				P(l, "COBie", 1); P(l, "COBie.Floor.Name", l.Name); P(l, "COBie.Floor.Elevation", elev, UnitType.UT_Length);
				levels.Add(l);
			}
			var md = new Model { Doc = doc };
			// The two rooms share number 101 and both export as 101-Office, which the first test
			// expects to see reported as a duplicate name. Void is never given an export name.
			var rooms = new SpatialElement[] {
				new Room { Name = "Office 101", Number = "101", LevelId = levels[0].Id, Area = 100 },
				new Room { Name = "Office", Number = "101", LevelId = levels[0].Id, Area = 100 },
				new Space { Name = "Plant", Number = "201", LevelId = levels[1].Id, Area = 50 },
				new Space { Name = "Void", Number = "202", LevelId = levels[1].Id, Area = 50 } };
			foreach (var r in rooms) { r.Location = new LocationPoint(new XYZ(1, 2, 0)); doc.AddElement(r); P(r, "COBie", 1); md.Rooms.Add(r); }
			md.Type = new FamilySymbol { Name = "AHU 500", FamilyName = "AHU" };
			doc.AddElement(md.Type, BuiltInCategory.OST_MechanicalEquipment);
			P(md.Type, "COBie.Type", 1);
			md.Sys = new MEPSystem { Name = "SA-1" };
			doc.AddElement(md.Sys, BuiltInCategory.OST_ElectricalCircuit);
			// COBie.ExternalIdentifier is set to SYS-EXT, yet the first test expects the System
			// sheet's identifier to be the element's UniqueId.
			P(md.Sys, "COBie", 1); P(md.Sys, "COBie.ExternalIdentifier", "SYS-EXT");
			for (int i = 0; i < 2; i++)
			{
				Location loc = i == 0 ? new LocationPoint(new XYZ(10, 20, 0), 0.5) : (Location)new LocationCurve(Line.CreateBound(new XYZ(0, 1, 0), new XYZ(10, 1, 0)));
				var fi = new FamilyInstance { TypeId = md.Type.Id, LevelId = levels[1].Id, Location = loc, Space = (Space)rooms[2] };
				doc.AddElement(fi, BuiltInCategory.OST_MechanicalEquipment);
				// Finish is the instance parameter checked in the settings below, the one the
				// Attribute rows are expected to carry.
				P(fi, "COBie", 1); P(fi, "Finish", "Oak");
				md.Sys.Elements.Insert(fi);
				md.Comps.Add(fi);
			}

			// A first storage and map, used only to create the mapped parameters and the settings.
			var xs = new COBieXS(doc);
			var map = new ParameterMap(doc, xs);
			// Set before Fill so that the facility name survives it.
			P(pi, "COBie.Facility.Name", "Campus " + tag);
			Fill(pi, map, false, "Facility");
			foreach (var l in levels) Fill(l, map, false, "Floor");
			foreach (var r in rooms) Fill(r, map, false, "Space");
			Fill(md.Type, map, true, "Type");
			foreach (var fi in md.Comps) Fill(fi, map, false, "Component");
			Fill(md.Sys, map, false, "System");

			// Settings as the settings window leaves them, stored as SharedData.SaveData stores them.
			var mgr = new SettingManager();
			// Names are built from the settings in this format: spaces as Number, then Name,
			// joined by "-" (101 and Office give 101-Office), and types as family and type name
			// joined by " : " (AHU : AHU 500).
			mgr.InitializeAttributes(doc, xs, map);
			SettingsGeneral g = mgr.General;
			// Lengths are in millimetres, and bounding-box detection is off for families, floors,
			// rooms and spaces.
			g.Linear = Enums.LinearUnit.mm;
			g.FamilyByBoundingBox = false; g.FloorsByBoundingBox = false; g.RoomsByBoundingBox = false; g.SpacesByBoundingBox = false;
			g.NamingSpaces.Fields.Clear();
			g.NamingSpaces.Fields.Add(new NamingFieldData { FieldValue = Enums.NameFields.Number });
			g.NamingSpaces.Fields.Add(new NamingFieldData { FieldValue = Enums.NameFields.Name });
			g.NamingSpaces.Separator = "-";
			g.NamingType.Separator = " : ";
			// Runs after the defaults above, so a test's changes win, and before the settings are
			// saved.
			set?.Invoke(g);
			g.catData.First(x => x.Cat == BuiltInCategory.OST_MechanicalEquipment).ParamLists
				.First(x => x.ParamType == ParamList.ParameterTypes.Instance).Params.First(x => x.ParamName == "Finish").IsChecked = true;
			XmlDocument save = SharedData.GetSaveData(null, mgr, map);
			var contacts = new XmlDocument();
			contacts.LoadXml("<ContactList>" + string.Concat(new[] { "ann@x.com", "bob@x.com", "ann@x.com" }.Select(m =>
				"<Contact ID=\"" + Guid.NewGuid() + "\"><CreatedBy>ann@x.com</CreatedBy><CreatedOn>2020-05-04T13:07:00</CreatedOn><Email>" + m +
				"</Email><Company>Acme</Company><Phone>1</Phone>" + (m == "bob@x.com" ? "<Reference>bob</Reference>" : "") + "</Contact>")) + "</ContactList>");
			save.DocumentElement.AppendChild(save.ImportNode(contacts.DocumentElement, true));
			// Both writes are asserted to succeed, so a failed store stops the test here rather
			// than showing up later as wrong sheet contents.
			Assert.True(xs.XSMgr.setFieldData(SharedData.XSDataName, save.OuterXml, "Store COBie Settings in Extensible Storage"));
			Assert.True(xs.XSMgr.setFieldData(SharedData.XSContactIDsName, "<ContactReferences><ContactReference RevitID=\"bob\" Email=\"bob@x.com\" /></ContactReferences>", "Store Contact References"));

			// A fresh storage and map, as Execute builds them; names written as the Modify job writes them.
			md.XS = new COBieXS(doc);
			md.Map = new ParameterMap(doc, md.XS);
			using (var t = new Transaction(doc, "Modify"))
			{
				t.Start();
				foreach (var r in rooms.Take(3)) r.LookupParameter("COBie.Space.Name").Set(SharedData.GetExportName(r, md.XS, md.Map));
				md.Type.LookupParameter("COBie.Type.Name").Set(SharedData.GetExportName(md.Type, md.XS, md.Map));
				foreach (var fi in md.Comps)
				{
					fi.LookupParameter("COBie.Component.Name").Set(SharedData.GetExportName(fi, md.XS, md.Map));
					// Both components lie in Plant, so each component's space name is 201-Plant.
					fi.LookupParameter("COBie.Component.Space").Set(SharedData.GetSpaceName(fi, md.XS, md.Map));
				}
				md.Sys.LookupParameter("COBie.System.Name").Set(SharedData.GetExportName(md.Sys, md.XS, md.Map));
				t.Commit();
			}
			return md;
		}

		/// <summary>
		/// WriteModes is a private nested enum of DomainExporter, so a mode is parsed from its
		/// name, such as Overwrite or Append.
		/// </summary>
		private static object Mode(string name) => Enum.Parse(typeof(DomainExporter).GetNestedType("WriteModes", BindingFlags.NonPublic), name);

		/// <summary>
		/// Calls a private instance method by name and casts what it returns to Exception, so a
		/// sheet method that succeeds must return null. An exception thrown inside the method
		/// arrives wrapped in TargetInvocationException.
		/// </summary>
		private static Exception Run(DomainExporter ex, string method, params object[] args) =>
			(Exception)typeof(DomainExporter).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ex, args);

		/// <summary>
		/// Each test works on its own copy of the USA template found beside the exporter's
		/// assembly, saved under a GUID name in the temp folder, so runs never share a file.
		/// </summary>
		private static string NewWorkbook()
		{
			string path = Path.Combine(Path.GetTempPath(), "cobie_" + Guid.NewGuid() + ".xlsx");
			File.Copy(Path.Combine(Path.GetDirectoryName(typeof(DomainExporter).Assembly.Location), "COBie.Extension.Template.USA.xlsx"), path);
			return path;
		}

		// Execute's loop over documents: each document's sheets in Execute's order and arguments.
		private static List<ValidationResult> Export(string path, params (Model md, string mode)[] docs)
		{
			// All the documents share one exporter, one open workbook and one validation list, so
			// later documents see the rows and results of earlier ones.
			var ex = new DomainExporter();
			// Execute is not run, so the private _revitInfo is set by reflection in the form
			// "<VersionName>, Build: <VersionBuild>". sheetsWithExportedData is static and
			// outlives each exporter, and clearing it keeps one test's sheets from carrying into
			// the next.
			typeof(DomainExporter).GetField("_revitInfo", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ex, App.VersionName + ", Build: " + App.VersionBuild);
			((System.Collections.IList)typeof(DomainExporter).GetField("sheetsWithExportedData", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
			var fw = new FileWrapper();
			fw.Initialize(path, true);
			Assert.Null(fw.LoadError);
			// Headers are cached from row 1, the row in which Book also looks up header names.
			Assert.Null(fw.CacheAllHeaders(1));
			var v = new List<ValidationResult>();
			foreach (var (md, mode) in docs)
			{
				object m = Mode(mode);
				Document d = md.Doc;
				var errors = new[] {
					Run(ex, "ExportContacts", fw, "Contact", m, md.XS, md.Map, v),
					Run(ex, "ExportFacility", fw, d, "Facility", md.XS, true, md.Map, m, v),
					Run(ex, "ExportFloor", fw, d, "Floor", md.Map, md.XS, true, true, m, v),
					Run(ex, "ExportSpace", fw, d, "Space", md.Map, md.XS, true, true, m, v),
					Run(ex, "ExportSystem", fw, d, "System", md.Map, md.XS, true, m, v),
					Run(ex, "ExportType", fw, d, "Type", md.XS, md.Map, true, m, v),
					Run(ex, "ExportComponent", fw, d, "Component", md.Map, md.XS, true, true, m, v) };
				// Joining every message into one string reports all failing sheets in a single
				// assertion rather than stopping at the first.
				Assert.Equal("", string.Join("\n", errors.Where(x => x != null).Select(x => x.Message)));
			}
			fw.Close();
			return v;
		}

		/// <summary>
		/// Reads the saved workbook by sheet name, header text in row 1 and row number; Last gives
		/// the last used row of column A.
		/// </summary>
		private sealed class Book : IDisposable
		{
			private readonly xlFile _f;
			public Book(string path) { _f = new xlFile(path, false); }
			public string this[string sheet, string header, int row]
			{
				get { xlSheet s = _f.GetSheet(sheet); return s.GetCellValue(s.GetCellReferenceFromValue(1, header), row); }
			}
			public uint Last(string sheet) => _f.GetSheet(sheet).GetLastUsedCell("A");
			public void Dispose() => _f.Close();
		}

		// The exporter drops one leading and one trailing underscore from every value it writes.
		private static string Written(string value) => value.EndsWith("_") ? value.Substring(0, value.Length - 1) : value;

		[Fact]
		public void Export_WritesEverySheetFromTheDocumentAndItsStoredData()
		{
			Model md = Build("A");
			string path = NewWorkbook();
			List<ValidationResult> v = Export(path, (md, "Overwrite"));
			// The expected component names are the category name and the element id joined by an
			// underscore.
			string c1 = md.Comps[0].Category.Name + "_" + md.Comps[0].Id.IntegerValue, c2 = md.Comps[1].Category.Name + "_" + md.Comps[1].Id.IntegerValue;
			using (var b = new Book(path))
			{
				// Contacts come out in stored order on rows 2 to 4, with the duplicate email kept.
				Assert.Equal(new[] { "ann@x.com", "bob@x.com", "ann@x.com" }, Enumerable.Range(2, 3).Select(r => b["Contact", "Email", r]));
				Assert.Equal("2020-05-04T13:07:00", b["Contact", "CreatedOn", 2]);
				Assert.Equal("Campus A", b["Facility", "Name", 2]);
				Assert.Equal("n/a", b["Facility", "Category", 2]);
				Assert.Equal(Written(ExporterIFCUtils.CreateProjectLevelGUID(md.Doc, IFCProjectLevelGUIDType.Project)), b["Facility", "ExternalProjectIdentifier", 2]);
				Assert.Equal(Written(ExporterIFCUtils.CreateProjectLevelGUID(md.Doc, IFCProjectLevelGUIDType.Site)), b["Facility", "ExternalSiteIdentifier", 2]);
				Assert.Equal(Written(ExporterIFCUtils.CreateProjectLevelGUID(md.Doc, IFCProjectLevelGUIDType.Building)), b["Facility", "ExternalFacilityIdentifier", 2]);
				Assert.Equal(new[] { "A-L0", "A-L10" }, new[] { b["Floor", "Name", 2], b["Floor", "Name", 3] });
				Assert.Equal("3048", b["Floor", "Elevation", 3]); // 10 ft in millimetres, as the Linear setting asks
				Assert.Equal("Floor", b["Floor", "Category", 2]);
				// Rows 2 to 5 hold the four spaces in creation order, and Void's unset name
				// exports as n/a.
				Assert.Equal(new[] { "101-Office", "101-Office", "201-Plant", "n/a" }, Enumerable.Range(2, 4).Select(r => b["Space", "Name", r]));
				// Row 4 is Plant, which lies on the 10 ft level.
				Assert.Equal("A-L10", b["Space", "FloorName", 4]);
				Assert.Equal("SA-1", b["System", "Name", 2]);
				// By default a single System row lists all member components, separated by commas;
				// compare the AsUniqueLines test.
				Assert.Equal(c1 + "," + c2, b["System", "ComponentNames", 2]);
				// The identifier is the element's UniqueId, not the SYS-EXT value of its
				// COBie.ExternalIdentifier parameter.
				Assert.Equal(new[] { "IfcSystem", md.Sys.UniqueId }, new[] { b["System", "ExtObject", 2], b["System", "ExtIdentifier", 2] });
				Assert.Equal("IfcEnergyConversionDevice", b["Component", "ExtObject", 2]); // from IfcClassMap.csv
				Assert.Equal("AHU : AHU 500", b["Type", "Name", 2]);
				Assert.Equal(md.Type.UniqueId, b["Type", "ExtIdentifier", 2]);
				Assert.Equal(new[] { c1, c2 }, new[] { b["Component", "Name", 2], b["Component", "Name", 3] });
				Assert.Equal("AHU : AHU 500", b["Component", "TypeName", 2]);
				Assert.Equal("201-Plant", b["Component", "Space", 2]);
				Assert.Equal("n/a", b["Component", "Length", 2]);
				// One attribute row per component carrying the checked parameter.
				Assert.Equal(3u, b.Last("Attribute"));
				// A last row of 3 means the header plus one row per component; row 3 carries the
				// second component's Finish.
				Assert.Equal(new[] { "Finish", "Component", c2, "Oak" }, new[] { b["Attribute", "Name", 3], b["Attribute", "SheetName", 3], b["Attribute", "RowName", 3], b["Attribute", "Value", 3] });
				// A point-located component gives one point row, a curve-located one a row per end.
				string[] Coord(int r) => new[] { b["Coordinate", "Name", r], b["Coordinate", "Category", r], b["Coordinate", "CoordinateXAxis", r], b["Coordinate", "CoordinateYAxis", r], b["Coordinate", "ClockwiseRotation", r] };
				// The row of c1 is searched for rather than fixed, since other coordinate rows may
				// come before it.
				int row = Enumerable.Range(2, (int)b.Last("Coordinate")).First(r => b["Coordinate", "RowName", r] == c1);
				// The point (10, 20) ft becomes 3048 and 6096 mm, and the rotation 0.5 is written
				// unchanged.
				Assert.Equal(new[] { c1 + "_Location", "Point", "3048", "6096", "0.5" }, Coord(row));
				// The line's ends, (0, 1) and (10, 1) ft, become (0, 304.8) and (3048, 304.8) mm
				// on the two rows after the point.
				Assert.Equal(new[] { c2 + "_EndOne", "Line-end-one", "0", "304.8", "0" }, Coord(row + 1));
				Assert.Equal(new[] { c2 + "_EndTwo", "Line-end-two", "3048", "304.8", "0" }, Coord(row + 2));
				// The second component's end rows are the last rows of the sheet.
				Assert.Equal((uint)row + 2, b.Last("Coordinate"));
			}
			Assert.Contains(v, x => x.COBieSheet == "Contact" && x.Message == "The email 'ann@x.com' is used more than once in the project.");
			// The duplicate name is reported once for the pair, listing both rooms in creation
			// order.
			ValidationResult dup = Assert.Single(v, x => x.COBieSheet == "Space" && x.Message == "The name '101-Office' is used by multiple elements.");
			Assert.Equal(new[] { md.Rooms[0].Id, md.Rooms[1].Id }, dup.RelatedElements);
			// Only Void lacks a space name.
			ValidationResult unset = Assert.Single(v, x => x.COBieSheet == "Space" && x.Message == "The required parameter 'COBie.Space.Name' is not set.");
			Assert.Equal(new[] { md.Rooms[3].Id }, unset.RelatedElements);
			File.Delete(path);
		}

		[Fact]
		public void ExportSystem_AsUniqueLines_WritesOneRowPerComponent()
		{
			// With AsUniqueLines the system gets one row per member component: rows 2 and 3, each
			// with SA-1 and one component name.
			Model md = Build("U", g => g.ListOptionComponents = Enums.ListOptions.AsUniqueLines);
			string path = NewWorkbook();
			Export(path, (md, "Overwrite"));
			using (var b = new Book(path))
			{
				Assert.Equal(3u, b.Last("System"));
				for (int i = 0; i < 2; i++)
				{
					Assert.Equal("SA-1", b["System", "Name", i + 2]);
					Assert.Equal(md.Comps[i].LookupParameter("COBie.Component.Name").AsString(), b["System", "ComponentNames", i + 2]);
				}
			}
			File.Delete(path);
		}

		[Fact]
		public void ExportSystem_WithComponentsInSystems_QueuesMembersThatOtherwiseStayOut()
		{
			Model md = Build("C", g => g.ComponentsInSystems = true);
			// Turns the COBie flag off on the second component and on the type, so only system
			// membership can bring them into the export.
			using (var t = new Transaction(md.Doc, "off")) { t.Start(); md.Comps[1].LookupParameter("COBie").Set(0); md.Type.LookupParameter("COBie.Type").Set(0); t.Commit(); }
			string path = NewWorkbook();
			Export(path, (md, "Overwrite"));
			using (var b = new Book(path))
			{
				// The type is still written, on exactly one row.
				Assert.Equal(new[] { "AHU : AHU 500" }, new[] { b["Type", "Name", 2] });
				Assert.Equal(2u, b.Last("Type"));
				// The queued member joins the first category pass, so only the set is fixed.
				Assert.Equal(md.Comps.Select(x => x.LookupParameter("COBie.Component.Name").AsString()).OrderBy(x => x), new[] { b["Component", "Name", 2], b["Component", "Name", 3] }.OrderBy(x => x));
				// A last row of 3 means both components were written, the flagged-off one
				// included.
				Assert.Equal(3u, b.Last("Component"));
			}
			File.Delete(path);
		}

		[Fact]
		public void Export_AppendedDocument_FollowsTheLastUsedRows()
		{
			Model a = Build("A"), b2 = Build("B");
			string path = NewWorkbook();
			// A is written first with Overwrite, then B with Append, into the same workbook.
			Export(path, (a, "Overwrite"), (b2, "Append"));
			using (var b = new Book(path))
			{
				Assert.Equal(new[] { "Campus A", "Campus B" }, new[] { b["Facility", "Name", 2], b["Facility", "Name", 3] });
				// B's floors follow A's, on rows 4 and 5.
				Assert.Equal(new[] { "A-L0", "A-L10", "B-L0", "B-L10" }, Enumerable.Range(2, 4).Select(r => b["Floor", "Name", r]));
				// The header plus four spaces from each document gives a last row of 1 + 4 + 4 =
				// 9.
				Assert.Equal(9u, b.Last("Space"));
				// A's components fill rows 2 and 3 and B's rows 4 and 5, so B's second component
				// is on row 5.
				Assert.Equal(b2.Comps[1].LookupParameter("COBie.Component.Name").AsString(), b["Component", "Name", 5]);
				// Each component gives one attribute row: A's on rows 2 and 3, B's on rows 4 and
				// 5, with B's first component on row 4.
				Assert.Equal(5u, b.Last("Attribute"));
				Assert.Equal(b2.Comps[0].LookupParameter("COBie.Component.Name").AsString(), b["Attribute", "RowName", 4]);
				// Three contacts per document fill rows 2 to 7.
				Assert.Equal(7u, b.Last("Contact"));
			}
			File.Delete(path);
		}
	}
}
