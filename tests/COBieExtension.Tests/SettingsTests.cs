/*
 * Tests build a document with one furniture type and one furniture instance, each carrying a
 * parameter, so that the attribute lists have something to show. SavedSettings first sets every
 * setting away from its default. It then writes the settings through SharedData.GetSaveData into
 * the COBieXS field and reads them back through a new COBieXS, comparing the XML, the naming,
 * category and attribute content, and each plain property in turn. Other tests relist attributes
 * on a live SettingManager, load a hand-written version 1 settings document through
 * WizardVM.Initialize, and check the swaps that keep the three priorities distinct.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using DORRENO.Revit.COBie.COBieExtension;
using DORRENO.Revit.COBie.COBieExtension.Settings;
using Xunit;
using static DORRENO.Revit.COBie.COBieExtension.Settings.Enums;
using PO = DORRENO.Revit.COBie.COBieExtension.Settings.Enums.PriorityOptions;
using RO = DORRENO.Revit.COBie.COBieExtension.Settings.CategoryData.RoomOptionTypes;

namespace COBieExtension.Tests
{
    /// <summary>
    /// Settings jobs: saving a document's settings and loading them back (WizardVM.Initialize, as
    /// COBieXS.GetSettingVM joins it), re-listing the attributes, loading a version 1 settings
    /// document, and the priority swap rules. Not tested here: the settings wizard pages and
    /// windows (WPF), and the error path of SetFromXml (it logs through SharedData.Log, whose
    /// static initialiser builds WPF).
    /// </summary>
    [Collection("Revit")]
    public class SettingsTests
    {

        // a document whose furniture type and instance each have a parameter to list
        private static (Document doc, COBieXS xs, ParameterMap map) NewDoc()
        {
            var doc = new Document(new Application { Username = "bob" }, "T", "C:\\p\\x.rvt");
            doc.AddElement(new ProjectInfo { Name = "P" });
            // The type gets a Double parameter Cost and the instance a String parameter Tag, both
            // in OST_Furniture. Cost therefore appears in the furniture Type list and Tag in the
            // Instance list.
            var sym = new FamilySymbol { Name = "T", FamilyName = "F" };
            doc.AddElement(sym, BuiltInCategory.OST_Furniture).AddParameter("Cost", StorageType.Double, 1.0);
            doc.AddElement(new FamilyInstance { TypeId = sym.Id }, BuiltInCategory.OST_Furniture).AddParameter("Tag", StorageType.String, "x");
            var xs = new COBieXS(doc);
            // Nothing is stored yet, so this ParameterMap is the document's default map.
            return (doc, xs, new ParameterMap(doc, xs));
        }

        /// <summary>The naming, category and attribute choices, read without GetXmlNode.</summary>
        private static string Content(SettingsGeneral g) => string.Join("|",
            new[] { g.NamingComponent, g.NamingSystem, g.NamingType, g.NamingSpaces }
                .Select(n => n.UseSeparator + n.Separator + string.Concat(n.Fields.Select(f => f.FieldValue + ":" + f.FieldText + ";")))
            .Concat(g.CategorySettings.Select(c => c.BICValue + c.Name + c.asRoom))
            .Concat(g.catData.SelectMany(c => c.ParamLists.SelectMany(l => l.Params.Where(p => p.IsChecked).Select(p => c.Cat + p.ParamName + p.IsInstance)))));

        /// <summary>
        /// Reflection picks every writable value-type or string property of SettingsGeneral, so a
        /// new plain setting is covered without changing the test. Reference-typed settings such as
        /// naming and categories are compared through Content instead.
        /// </summary>
        private static IEnumerable<PropertyInfo> PlainSettings() => typeof(SettingsGeneral).GetProperties()
            .Where(p => p.CanWrite && (p.PropertyType.IsValueType || p.PropertyType == typeof(string)));

        [Fact]
        public void SavedSettings_ReloadWithEverySettingKept()
        {
            var (doc, xs, map) = NewDoc();
            // Initializing with an empty settings string gives the document's defaults, which
            // serve as the baseline the edited settings must differ from.
            var defVm = new WizardVM();
            defVm.Initialize(doc, string.Empty, xs, map);
            // This manager, not defVm's, is the one edited and saved.
            SettingManager mgr = xs.GetSettingVM(map).SettingMgr;
            SettingsGeneral g = mgr.General;
            // Each value is picked to differ from its default; the loops that follow the edits
            // fail on any value left unchanged.
            g.USTemplate = false; g.IDType = IDStyle.Mapped; g.UseDescFromTypeProps = true;
            g.Linear = LinearUnit.mm; g.Area = AreaUnit.SqMi; g.Volume = VolumeUnit.CubicMeter;
            g.MeasurementStandard = MeasurementStandards.Other; g.MeasurementOverride = "Own";
            g.FirstPriority = PO.UniclassPr; g.SecondPriority = PO.UniclassEf;
            g.ThirdPriority = PO.ClassificationManagerOC22;
            g.SystemCategoryOption = SystemCategoryOptions.CMOmniClass21; g.ComponentsInSystems = true;
            g.ListOptionComponents = ListOptions.AsUniqueLines; g.ListOptionZones = ListOptions.AsUniqueLines;
            g.FamilyByBoundingBox = g.FloorsByBoundingBox = g.RoomsByBoundingBox = g.SpacesByBoundingBox = false;
            g.Families = g.Doors = g.Windows = g.Types = g.Spaces = g.Rooms = g.DuctSystems = g.PipeSystems
                = g.ElectricalCircuits = g.SwitchSystems = g.Levels = g.OmniClass = false;
            foreach (NamingConfiguration n in new[] { g.NamingComponent, g.NamingSystem, g.NamingType, g.NamingSpaces })
            {
                n.UseSeparator = false; n.Separator = "-";
                // The FieldText includes NamingType, so the four configurations also differ from
                // one another.
                n.Fields.Add(new NamingFieldData { FieldValue = NameFields.Custom, FieldText = "P" + n.NamingType });
            }
            // Flipping asRoom on every existing category makes the category section differ from
            // the default whatever the default values are.
            foreach (CategoryData c in g.CategorySettings) c.asRoom = !c.asRoom;
            // custom categories (a version 1 import makes them), told apart by name only
            g.CategorySettings.Add(new CategoryData("Own A", BuiltInCategory.INVALID, RO.Room, RO.Room, RO.Room));
            g.CategorySettings.Add(new CategoryData("Own B", BuiltInCategory.INVALID, RO.Space, RO.Room, RO.Room));
            // Without attribute lists, the loop below would check nothing and the attribute part
            // of the round trip would pass vacuously.
            Assert.NotEmpty(g.catData);
            foreach (CategoryParameterData c in g.catData) c.IsChecked = true;

            // every written setting differs from the document's default, and so do the plain properties
            XmlNode defNode = defVm.SettingMgr.GetXmlNode(new XmlDocument()), node = mgr.GetXmlNode(new XmlDocument());
            // Children are paired by index, so both managers must write the same sections in the
            // same order. Any section equal to its default fails the test.
            for (int i = 0; i < node.ChildNodes.Count; i++)
                Assert.NotEqual(defNode.ChildNodes[i].OuterXml, node.ChildNodes[i].OuterXml);
            // UseRevitID is left out of the differ check only; the loop after the reload still
            // requires it to be kept.
            foreach (PropertyInfo p in PlainSettings().Where(p => p.Name != "UseRevitID"))
                Assert.False(Equals(p.GetValue(defVm.SettingMgr.General), p.GetValue(g)), p.Name + " left at its default");

            // save as SharedData.SaveData does, then load as a new session of the document does
            xs.XSMgr.setFieldData(SharedData.XSDataName, SharedData.GetSaveData(null, mgr, null).OuterXml, "Save");
            // A new COBieXS over the same document reads the stored field, as a new session would.
            SettingManager loaded = new COBieXS(doc).GetSettingVM(map).SettingMgr;

            // The reloaded manager must write exactly the same XML, and then match on content and
            // on every plain property.
            Assert.Equal(node.OuterXml, loaded.GetXmlNode(new XmlDocument()).OuterXml);
            Assert.Equal(Content(g), Content(loaded.General));
            foreach (PropertyInfo p in PlainSettings())
                Assert.True(Equals(p.GetValue(g), p.GetValue(loaded.General)), p.Name + " not kept");
            // Loading from storage must leave the manager not dirty.
            Assert.False(loaded.isDirty);
        }

        [Fact]
        public void RelistingAttributes_KeepsTheChosenParameters()
        {
            var (doc, xs, map) = NewDoc();
            SettingManager mgr = xs.GetSettingVM(map).SettingMgr;
            // Only the furniture Type list is checked; the Instance list keeps its default.
            mgr.General.catData.Single(c => c.Cat == BuiltInCategory.OST_Furniture).ParamLists
                .Single(l => l.ParamType == ParamList.ParameterTypes.Type).IsChecked = true;

            // as Wnd_Landing does before it opens the settings wizard
            mgr.InitializeAttributes(doc, xs, map);

            // After relisting, Cost, the only type parameter, is still chosen. Tag sits on the
            // unchecked Instance list, so the Instance result is empty.
            Assert.Equal(new List<string> { "Cost" }, mgr.General.GetExportableParams(BuiltInCategory.OST_Furniture, ParamList.ParameterTypes.Type));
            Assert.Empty(mgr.General.GetExportableParams(BuiltInCategory.OST_Furniture, ParamList.ParameterTypes.Instance));
        }

        [Fact]
        public void Version1Document_Loads()
        {
            var (doc, xs, map) = NewDoc();
            // The version 1 layout groups settings under General, Units, Names, Spaces,
            // Attributes, Coords and Schedules, with text values and a few flag attributes.
            const string v1 = @"<COBieSettings>
  <General><FirstPriority>Assembly Code (UniFormat)</FirstPriority><SecondPriority>Keynote</SecondPriority>
    <ThirdPriority>n/a</ThirdPriority><UseRevitID>True</UseRevitID><DescFromTypeProps>True</DescFromTypeProps><USTemplate>False</USTemplate></General>
  <Units><Linear>mm</Linear><Area>SqMeter</Area><Volume>CubicMeter</Volume><MeasureStandard>Other</MeasureStandard><MeasureOverride>Own</MeasureOverride></Units>
  <Names><Space AppendType='True'>Number_Name</Space><Type AppendID='True'>Family_Type Mark</Type>
    <System AppendID='False'>System Name_System Classification</System><Families>Mark_ElementID</Families>
    <ZoneLists>AsUniqueLines</ZoneLists><ComponentLists>AsUniqueLines</ComponentLists><ComponentsInSystems>True</ComponentsInSystems></Names>
  <Spaces><Space BIC='OST_Furniture' Value='Space' Default='Room' AllMEP='Room' MEPRun='Room'/>
    <Space Name='Own' Value='Room' Default='Space' AllMEP='Space' MEPRun='Space'/></Spaces>
  <Attributes><Attribute BIC='OST_Furniture'><Param Name='Cost' IsInstance='False'/></Attribute></Attributes>
  <Coords><FamiliesByBoundingBox>False</FamiliesByBoundingBox><FloorsByBoundingBox>False</FloorsByBoundingBox>
    <RoomsByBoundingBox>False</RoomsByBoundingBox><SpacesByBoundingBox>False</SpacesByBoundingBox></Coords>
  <Schedules><Doors>False</Doors><Levels>False</Levels></Schedules>
</COBieSettings>";
            var vm = new WizardVM();
            // Passing the version 1 text instead of an empty string makes Initialize read it
            // rather than use the defaults.
            vm.Initialize(doc, v1, xs, map);
            SettingsGeneral g = vm.SettingMgr.General;

            // The display texts "Assembly Code (UniFormat)", "Keynote" and "n/a" map to
            // AssemblyCode_Uniformat, Keynote and NA.
            Assert.Equal(new[] { PO.AssemblyCode_Uniformat, PO.Keynote, PO.NA },
                new[] { g.FirstPriority, g.SecondPriority, g.ThirdPriority });
            // UseRevitID True becomes IDStyle.RevitId.
            Assert.Equal(IDStyle.RevitId, g.IDType);
            // USTemplate False is read as UKTemplate true.
            Assert.True(g.UseDescFromTypeProps && g.UKTemplate);
            Assert.Equal((LinearUnit.mm, AreaUnit.SqMeter, VolumeUnit.CubicMeter, MeasurementStandards.Other, "Own"),
                (g.Linear, g.Area, g.Volume, g.MeasurementStandard, g.MeasurementOverride));
            NameFields[] Fields(NamingConfiguration n) => n.Fields.Select(f => f.FieldValue).ToArray();
            // "Number_Name" with AppendType True gives Number, Name, then RevitCategory.
            Assert.Equal(new[] { NameFields.Number, NameFields.Name, NameFields.RevitCategory }, Fields(g.NamingSpaces));
            // "Family_Type Mark" with AppendID True ends with ElementId.
            Assert.Equal(new[] { NameFields.Family, NameFields.TypeMark, NameFields.ElementId }, Fields(g.NamingType));
            // AppendID False adds no ElementId.
            Assert.Equal(new[] { NameFields.SystemName, NameFields.SystemClassification }, Fields(g.NamingSystem));
            // Families "Mark_ElementID" becomes component naming with RevitCategory in front.
            Assert.Equal(new[] { NameFields.RevitCategory, NameFields.Mark, NameFields.ElementId }, Fields(g.NamingComponent));
            Assert.Equal((ListOptions.AsUniqueLines, ListOptions.AsUniqueLines, true), (g.ListOptionZones, g.ListOptionComponents, g.ComponentsInSystems));
            // asRoom follows each entry's Value attribute: Space gives false and Room gives true,
            // whatever Default, AllMEP and MEPRun say.
            Assert.False(g.CategorySettings.Single(c => c.BICValue == BuiltInCategory.OST_Furniture).asRoom);
            Assert.True(g.CategorySettings.Single(c => c.Name == "Own").asRoom);
            Assert.Equal(new List<string> { "Cost" }, g.GetExportableParams(BuiltInCategory.OST_Furniture, ParamList.ParameterTypes.Type));
            Assert.Empty(g.GetExportableParams(BuiltInCategory.OST_Furniture, ParamList.ParameterTypes.Instance));
            Assert.False(g.FamilyByBoundingBox || g.FloorsByBoundingBox || g.RoomsByBoundingBox || g.SpacesByBoundingBox);
            // Doors and Levels come from Schedules; Families, which Schedules does not mention, is
            // expected true.
            Assert.Equal((false, false, true), (g.Doors, g.Levels, g.Families));
            // A version 1 load also leaves the manager not dirty.
            Assert.False(vm.SettingMgr.isDirty);
        }

        [Fact]
        public void Priorities_StayDistinctBySwapping()
        {
            // The first assertion below shows that this initializer ends at OmniClass, Keynote,
            // UniclassPr.
            var g = new SettingsGeneral { FirstPriority = PO.OmniClass, SecondPriority = PO.Keynote, ThirdPriority = PO.UniclassPr };
            // Reads the three priorities in order, first to third.
            PO[] All() => new[] { g.FirstPriority, g.SecondPriority, g.ThirdPriority };

            g.FirstPriority = PO.Keynote;    // held by second: second takes the old first
            Assert.Equal(new[] { PO.Keynote, PO.OmniClass, PO.UniclassPr }, All());
            g.FirstPriority = PO.UniclassPr; // held by third: third takes the old first
            Assert.Equal(new[] { PO.UniclassPr, PO.OmniClass, PO.Keynote }, All());
            g.SecondPriority = PO.Keynote;   // held by third: third takes the old second
            Assert.Equal(new[] { PO.UniclassPr, PO.Keynote, PO.OmniClass }, All());
            g.ThirdPriority = PO.NA;         // third only sets itself
            Assert.Equal(new[] { PO.UniclassPr, PO.Keynote, PO.NA }, All());
        }
    }
}
