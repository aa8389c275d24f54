/*
 * Tests build a small in-memory Revit document that holds a project information element, wrap it
 * in COBieXS storage, and create a ParameterMap either from the document or from an XML string. A
 * map built from the document falls back to a default map when nothing is stored. A map built from
 * XML collects load errors and keeps the mappings it can read. The round-trip test edits a map,
 * writes it through SharedData.GetSaveData, and reads it back from the XML and from the storage
 * field. Content turns a map into a string so that two maps can be compared without using the
 * map's own writer.
 */
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using DORRENO.Revit.COBie.COBieExtension;
using Xunit;

namespace COBieExtension.Tests
{
    /// <summary>
    /// Parameter map jobs: a document's default map, the saved map read back (from an exported
    /// file and from the document's storage), the single parameter name lookup and the load errors
    /// of a broken map. Not tested here: Wnd_Mappings, the map editor (WPF).
    /// </summary>
    [Collection("Revit")]
    public class ParameterMapTests
    {
        /// <summary>
        /// Each call makes a new document, so no test sees storage written by another. With
        /// toolkitData, the project information gets the AcCOBie_StoredCOBieContacts parameter, and
        /// the first test expects that to switch the default map's System to Toolkit.
        /// </summary>
        private static (Document doc, COBieXS xs) NewDoc(bool toolkitData = false)
        {
            var doc = new Document(new Application { Username = "bob" }, "T", "C:\\p\\x.rvt");
            var info = new ProjectInfo { Name = "P" };
            doc.AddElement(info);
            if (toolkitData) info.AddParameter("AcCOBie_StoredCOBieContacts", StorageType.String, string.Empty);
            return (doc, new COBieXS(doc));
        }

        /// <summary>What a map holds, read without GetSaveNode.</summary>
        private static string Content(ParameterMap map) => map.System + string.Concat(map.Mappings.Select(m =>
            "|" + m.RootParameterName + "," + m.COBieSheet + "," + m.COBieColumn + "," + string.Join(",", m.BICategories)
            + "," + string.Concat(m.Fields.Select(f => f.IsPlainText + ":" + f.Text + ";"))));

        /// <summary>
        /// Wraps mapping elements in a version 2.0 COBieData envelope. The system name defaults to
        /// Custom, so a test passes another name only when it wants an unknown-system error.
        /// </summary>
        private static string MapXml(string inner, string system = "Custom") =>
            "<COBieData Version='2.0'><ParameterMap System='" + system + "'>" + inner + "</ParameterMap></COBieData>";

        [Fact]
        public void DocumentWithoutStoredMap_UsesDefaultMap_ToolkitWhenToolkitDataPresent()
        {
            var (doc, xs) = NewDoc();
            var map = new ParameterMap(doc, xs);
            Assert.Equal(ParameterMap.ParameterSystems.Default, map.System);
            Assert.Empty(map.LoadErrors);
            // roots the exporter and modify tools look up
            Assert.NotEqual(string.Empty, map.GetSingleParamName("COBie"));
            Assert.NotEqual(string.Empty, map.GetSingleParamName("COBie.Type"));
            // A map just built from the document is not dirty; the next test shows that editing
            // mappings sets IsDirty.
            Assert.False(map.IsDirty);

            var (tdoc, txs) = NewDoc(toolkitData: true);
            var tmap = new ParameterMap(tdoc, txs);
            Assert.Equal(ParameterMap.ParameterSystems.Toolkit, tmap.System);
            // The toolkit map has the same root parameter names, in the same order, as the default
            // map; only System tells them apart here.
            Assert.Equal(map.Mappings.Select(m => m.RootParameterName), tmap.Mappings.Select(m => m.RootParameterName));
        }

        [Fact]
        public void SavedMap_ReadBackFromFileAndFromDocument()
        {
            var (doc, xs) = NewDoc();
            var map = new ParameterMap(doc, xs);
            map.System = ParameterMap.ParameterSystems.Custom;
            // First throws if no mapping has this root, so this line also checks that the default
            // map contains COBie.Type.
            ParameterMapping type = map.Mappings.First(m => m.RootParameterName == "COBie.Type");
            // With the plain text "T-" placed before the parameter field, the lookup at the end of
            // this test must skip plain text to return "Own Type Flag".
            type.Fields.Clear();
            type.Fields.Add(new ParameterMappingField("T-", true));
            type.Fields.Add(new ParameterMappingField("Own Type Flag", false));
            type.BICategories.Add(BuiltInCategory.OST_Doors);
            var extra = new ParameterMapping("Own.Root", "Component", "Own");
            extra.Fields.Add(new ParameterMappingField("Own Param", false));
            map.Mappings.Add(extra);
            Assert.True(map.IsDirty);

            // as SharedData.ExportData writes a file and ImportData reads it
            string xml = SharedData.GetSaveData(null, null, map).OuterXml;
            // This is the string constructor that an import uses, fed the exact XML an export
            // writes.
            var fromFile = new ParameterMap(xml, xs);
            Assert.Empty(fromFile.LoadErrors);
            Assert.Equal(Content(map), Content(fromFile));
            Assert.Equal(ParameterMap.ParameterSystems.Custom, fromFile.System);
            Assert.Equal("Own Type Flag", fromFile.GetSingleParamName("COBie.Type"));

            // as SharedData.SaveData stores it and the next command reads it
            xs.XSMgr.setFieldData(SharedData.XSDataName, xml, "Save");
            // A new COBieXS over the same document reads the stored field, so the map outlives the
            // storage object that saved it.
            Assert.Equal(Content(map), Content(new ParameterMap(doc, new COBieXS(doc))));
        }

        [Fact]
        public void GetSingleParamName_FirstParameterFieldOrEmpty()
        {
            var (_, xs) = NewDoc();
            var map = new ParameterMap(MapXml(
                "<Mapping RootParameterName='A' COBieSheet='S' COBieColumn='C'><Field IsPlainText='True' Text='p'/>" +
                "<Field IsPlainText='False' Text='x'/><Field IsPlainText='False' Text='y'/></Mapping>" +
                "<Mapping RootParameterName='B' COBieSheet='S' COBieColumn='C'><Field IsPlainText='True' Text='p'/></Mapping>"), xs);
            // For A, the fields are plain p, then parameter x, then parameter y, so the result is
            // x, the first non-plain field. B has only plain text and gives an empty string, as
            // does a root with no mapping, rather than throwing.
            Assert.Equal("x", map.GetSingleParamName("A"));
            Assert.Equal(string.Empty, map.GetSingleParamName("B"));
            Assert.Equal(string.Empty, map.GetSingleParamName("Unmapped"));
        }

        [Fact]
        public void BrokenMap_ListsLoadErrors_KeepsWhatReads()
        {
            var (doc, xs) = NewDoc();
            var map = new ParameterMap(MapXml(
                "<Mapping RootParameterName='A' COBieSheet='S' COBieColumn='C'><Category>OST_Doors</Category>" +
                "<Category>OST_NoSuchCategory</Category><Field IsPlainText='False' Text='a'/></Mapping>" +
                "<Mapping COBieSheet='S' COBieColumn='C'/>" +
                "<Mapping RootParameterName='B' COBieSheet='S' COBieColumn='C'><Field IsPlainText='perhaps' Text='b'/></Mapping>",
                system: "NoSuchSystem"), xs);
            // unknown system, unknown category, mapping without root name, unreadable field
            Assert.Equal(4, map.LoadErrors.Count);
            // An unknown system name is reported and read as Custom.
            Assert.Equal(ParameterMap.ParameterSystems.Custom, map.System);
            // The mapping with no root name and B, with its unreadable IsPlainText, are both
            // dropped. A stays and keeps OST_Doors, losing only the unknown category.
            ParameterMapping a = Assert.Single(map.Mappings);
            Assert.Equal(new[] { BuiltInCategory.OST_Doors }, a.BICategories);
            Assert.Equal("a", map.GetSingleParamName("A"));

            // unreadable XML: one error, and the document's default map
            var unreadable = new ParameterMap("<COBieData><ParameterMap", xs);
            // XML that cannot be parsed gives exactly one error, and the map then holds the same
            // content as a default map built from the document.
            Assert.Single(unreadable.LoadErrors);
            Assert.Equal(Content(new ParameterMap(doc, xs)), Content(unreadable));
        }
    }
}
