using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Loader;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using DORRENO.Revit.COBie.COBieExtension;
using DORRENO.Revit.COBie.COBieExtension.Settings;
using Xunit;

namespace COBieExtension.Tests
{
    /// <summary>
    /// Settings jobs: saving a document's settings and loading them back (WizardVM.Initialize, as
    /// COBieXS.GetSettingVM joins it), loading a version 1 settings document, and the priority
    /// swap rules. Not tested here: the settings wizard pages and windows (WPF), and the error
    /// path of SetFromXml (it logs through SharedData.Log, whose static initialiser builds WPF).
    /// </summary>
    [Collection("Revit")]
    public class SettingsTests
    {
        static SettingsTests() { WpfMessageBoxShim.Install(); }

        /// <summary>A document with project information and one furniture type and instance,
        /// each with a parameter, so the attribute lists have entries.</summary>
        private static (Document doc, COBieXS xs, ParameterMap map) NewDoc()
        {
            var doc = new Document(new Application { Username = "bob" }, "T", "C:\\p\\x.rvt");
            doc.AddElement(new ProjectInfo { Name = "P" });
            var sym = new FamilySymbol { Name = "T", FamilyName = "F" };
            doc.AddElement(sym, BuiltInCategory.OST_Furniture);
            sym.AddParameter("Cost", StorageType.Double, 1.0);
            var fi = new FamilyInstance { TypeId = sym.Id };
            doc.AddElement(fi, BuiltInCategory.OST_Furniture);
            fi.AddParameter("Tag", StorageType.String, "x");
            var xs = new COBieXS(doc);
            return (doc, xs, new ParameterMap(doc, xs));
        }

        private static string Xml(SettingManager mgr) => mgr.GetXmlNode(new XmlDocument()).OuterXml;

        private static IEnumerable<PropertyInfo> PlainSettings() => typeof(SettingsGeneral).GetProperties()
            .Where(p => p.CanWrite && (p.PropertyType.IsValueType || p.PropertyType == typeof(string)));

        [Fact]
        public void SavedSettings_ReloadWithEverySettingKept()
        {
            var (doc, xs, map) = NewDoc();
            var defVm = new WizardVM();
            defVm.Initialize(doc, string.Empty, xs, map);
            SettingManager mgr = xs.GetSettingVM(map).SettingMgr;
            SettingsGeneral g = mgr.General;
            g.USTemplate = false; g.IDType = Enums.IDStyle.Mapped; g.UseDescFromTypeProps = true;
            g.Linear = Enums.LinearUnit.mm; g.Area = Enums.AreaUnit.SqMi; g.Volume = Enums.VolumeUnit.CubicMeter;
            g.MeasurementStandard = Enums.MeasurementStandards.Other; g.MeasurementOverride = "Own";
            g.FirstPriority = Enums.PriorityOptions.UniclassPr; g.SecondPriority = Enums.PriorityOptions.UniclassEf;
            g.ThirdPriority = Enums.PriorityOptions.ClassificationManagerOC22;
            g.SystemCategoryOption = Enums.SystemCategoryOptions.CMOmniClass21; g.ComponentsInSystems = true;
            g.ListOptionComponents = Enums.ListOptions.AsUniqueLines; g.ListOptionZones = Enums.ListOptions.AsUniqueLines;
            g.FamilyByBoundingBox = g.FloorsByBoundingBox = g.RoomsByBoundingBox = g.SpacesByBoundingBox = false;
            g.Families = g.Doors = g.Windows = g.Types = g.Spaces = g.Rooms = g.DuctSystems = g.PipeSystems
                = g.ElectricalCircuits = g.SwitchSystems = g.Levels = g.OmniClass = false;
            foreach (NamingConfiguration n in new[] { g.NamingComponent, g.NamingSystem, g.NamingType, g.NamingSpaces })
            {
                n.UseSeparator = false; n.Separator = "-";
                n.Fields.Add(new NamingFieldData { FieldValue = Enums.NameFields.Custom, FieldText = "P" + n.NamingType });
            }
            foreach (CategoryData c in g.CategorySettings) c.asRoom = !c.asRoom;
            // custom categories (a version 1 import makes them), told apart by name only
            g.CategorySettings.Add(new CategoryData("Own A", BuiltInCategory.INVALID, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
            g.CategorySettings.Add(new CategoryData("Own B", BuiltInCategory.INVALID, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
            Assert.NotEmpty(g.catData);
            foreach (CategoryParameterData c in g.catData) c.IsChecked = true;

            // every written setting differs from the document's default, and so do the plain properties
            XmlNode defNode = defVm.SettingMgr.GetXmlNode(new XmlDocument()), node = mgr.GetXmlNode(new XmlDocument());
            for (int i = 0; i < node.ChildNodes.Count; i++)
                Assert.NotEqual(defNode.ChildNodes[i].OuterXml, node.ChildNodes[i].OuterXml);
            foreach (PropertyInfo p in PlainSettings().Where(p => p.Name != "UseRevitID"))
                Assert.False(Equals(p.GetValue(defVm.SettingMgr.General), p.GetValue(g)), p.Name + " left at its default");

            // save as SharedData.SaveData does, then load as a new session of the document does
            xs.XSMgr.setFieldData(SharedData.XSDataName, SharedData.GetSaveData(null, mgr, null).OuterXml, "Save");
            SettingManager loaded = new COBieXS(doc).GetSettingVM(map).SettingMgr;

            Assert.Equal(Xml(mgr), Xml(loaded));
            foreach (PropertyInfo p in PlainSettings())
                Assert.True(Equals(p.GetValue(g), p.GetValue(loaded.General)), p.Name + " not kept");
            Assert.Equal(new[] { "Own A", "Own B" }, loaded.General.CategorySettings.Where(c => c.BICValue == BuiltInCategory.INVALID).Select(c => c.Name));
            Assert.False(loaded.isDirty);
        }

        [Fact]
        public void Version1Document_Loads()
        {
            var (doc, xs, map) = NewDoc();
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
            vm.Initialize(doc, v1, xs, map);
            SettingsGeneral g = vm.SettingMgr.General;

            Assert.Equal(new[] { Enums.PriorityOptions.AssemblyCode_Uniformat, Enums.PriorityOptions.Keynote, Enums.PriorityOptions.NA },
                new[] { g.FirstPriority, g.SecondPriority, g.ThirdPriority });
            Assert.Equal(Enums.IDStyle.RevitId, g.IDType);
            Assert.True(g.UseDescFromTypeProps && g.UKTemplate);
            Assert.Equal((Enums.LinearUnit.mm, Enums.AreaUnit.SqMeter, Enums.VolumeUnit.CubicMeter, Enums.MeasurementStandards.Other, "Own"),
                (g.Linear, g.Area, g.Volume, g.MeasurementStandard, g.MeasurementOverride));
            Enums.NameFields[] Fields(NamingConfiguration n) => n.Fields.Select(f => f.FieldValue).ToArray();
            Assert.Equal(new[] { Enums.NameFields.Number, Enums.NameFields.Name, Enums.NameFields.RevitCategory }, Fields(g.NamingSpaces));
            Assert.Equal(new[] { Enums.NameFields.Family, Enums.NameFields.TypeMark, Enums.NameFields.ElementId }, Fields(g.NamingType));
            Assert.Equal(new[] { Enums.NameFields.SystemName, Enums.NameFields.SystemClassification }, Fields(g.NamingSystem));
            Assert.Equal(new[] { Enums.NameFields.RevitCategory, Enums.NameFields.Mark, Enums.NameFields.ElementId }, Fields(g.NamingComponent));
            Assert.Equal((Enums.ListOptions.AsUniqueLines, Enums.ListOptions.AsUniqueLines, true), (g.ListOptionZones, g.ListOptionComponents, g.ComponentsInSystems));
            Assert.False(g.CategorySettings.Single(c => c.BICValue == BuiltInCategory.OST_Furniture).asRoom);
            Assert.True(g.CategorySettings.Single(c => c.Name == "Own").asRoom);
            Assert.Equal(new List<string> { "Cost" }, g.GetExportableParams(BuiltInCategory.OST_Furniture, ParamList.ParameterTypes.Type));
            Assert.Empty(g.GetExportableParams(BuiltInCategory.OST_Furniture, ParamList.ParameterTypes.Instance));
            Assert.False(g.FamilyByBoundingBox || g.FloorsByBoundingBox || g.RoomsByBoundingBox || g.SpacesByBoundingBox);
            Assert.Equal((false, false, true), (g.Doors, g.Levels, g.Families));
            Assert.False(vm.SettingMgr.isDirty);
        }

        [Fact]
        public void Priorities_StayDistinctBySwapping()
        {
            var g = new SettingsGeneral { FirstPriority = Enums.PriorityOptions.OmniClass, SecondPriority = Enums.PriorityOptions.Keynote, ThirdPriority = Enums.PriorityOptions.UniclassPr };
            Enums.PriorityOptions[] All() => new[] { g.FirstPriority, g.SecondPriority, g.ThirdPriority };

            g.FirstPriority = Enums.PriorityOptions.Keynote;    // held by second: second takes the old first
            Assert.Equal(new[] { Enums.PriorityOptions.Keynote, Enums.PriorityOptions.OmniClass, Enums.PriorityOptions.UniclassPr }, All());
            g.FirstPriority = Enums.PriorityOptions.UniclassPr; // held by third: third takes the old first
            Assert.Equal(new[] { Enums.PriorityOptions.UniclassPr, Enums.PriorityOptions.OmniClass, Enums.PriorityOptions.Keynote }, All());
            g.SecondPriority = Enums.PriorityOptions.Keynote;   // held by third: third takes the old second
            Assert.Equal(new[] { Enums.PriorityOptions.UniclassPr, Enums.PriorityOptions.Keynote, Enums.PriorityOptions.OmniClass }, All());
            g.ThirdPriority = Enums.PriorityOptions.NA;         // third swaps nothing
            Assert.Equal(new[] { Enums.PriorityOptions.UniclassPr, Enums.PriorityOptions.Keynote, Enums.PriorityOptions.NA }, All());

            // the lists leave out the higher choices (NA always offered below the first)
            string D(Enums.PriorityOptions p) => Enums.GetDisplayValue(p);
            Assert.DoesNotContain(D(Enums.PriorityOptions.NA), g.FirstPriorityOptions);
            Assert.DoesNotContain(D(g.FirstPriority), g.SecondPriorityOptions);
            Assert.DoesNotContain(D(g.FirstPriority), g.ThirdPriorityOptions);
            Assert.DoesNotContain(D(g.SecondPriority), g.ThirdPriorityOptions);
            Assert.Contains(D(Enums.PriorityOptions.NA), g.ThirdPriorityOptions);
        }

        [Fact]
        public void OptionTexts_MapBackToOneValue()
        {
            // the option lists show display texts, and EnumDisplayConverter maps a picked text back
            // to the first value showing it, so no two values of one enum may share a text
            foreach (Type t in typeof(Enums).GetNestedTypes().Where(t => t.IsEnum))
            {
                var texts = Enum.GetValues(t).Cast<Enum>().Select(Enums.GetDisplayValue).ToList();
                Assert.True(texts.Distinct().Count() == texts.Count, t.Name + " repeats a display text");
            }
        }
    }

    /// <summary>
    /// SettingManager.SetFromXml names System.Windows.MessageBox (in its error path); .NET 10 has no
    /// PresentationFramework, so the method cannot even be compiled. This writes a stand-in holding
    /// only that MessageBox, whose Show throws its text, so a shown error fails the test.
    /// </summary>
    internal static class WpfMessageBoxShim
    {
        private static bool _installed;

        public static void Install()
        {
            if (_installed) return;
            _installed = true;
            string path = Path.Combine(Path.GetTempPath(), "wpfshim_" + Guid.NewGuid().ToString("N"), "PresentationFramework.dll");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var ab = new PersistedAssemblyBuilder(new AssemblyName("PresentationFramework, Version=4.0.0.0"), typeof(object).Assembly);
            ModuleBuilder mb = ab.DefineDynamicModule("PresentationFramework");
            Type Enum(string name)
            {
                EnumBuilder eb = mb.DefineEnum("System.Windows." + name, TypeAttributes.Public, typeof(int));
                eb.DefineLiteral("None", 0);
                return eb.CreateType();
            }
            Type button = Enum("MessageBoxButton"), image = Enum("MessageBoxImage"), result = Enum("MessageBoxResult");
            TypeBuilder tb = mb.DefineType("System.Windows.MessageBox", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
            MethodBuilder show = tb.DefineMethod("Show", MethodAttributes.Public | MethodAttributes.Static, result,
                new[] { typeof(string), typeof(string), button, image });
            ILGenerator il = show.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Newobj, typeof(InvalidOperationException).GetConstructor(new[] { typeof(string) }));
            il.Emit(OpCodes.Throw);
            tb.CreateType();
            ab.Save(path);
            AssemblyLoadContext.Default.Resolving += (ctx, name) =>
                name.Name == "PresentationFramework" ? ctx.LoadFromAssemblyPath(path) : null;
        }
    }
}
