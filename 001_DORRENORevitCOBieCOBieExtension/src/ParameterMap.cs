using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using Autodesk.Revit.DB;
using DORRENO.Revit.COBie.COBieExtension.Settings;

namespace DORRENO.Revit.COBie.COBieExtension
{
    /// <summary>
    /// Maps each COBie root parameter name the add-in asks for to its sheet, column, categories
    /// and fields. A document uses the map stored in its COBie data when there is one, otherwise
    /// the default map embedded with the add-in.
    /// </summary>
    public class ParameterMap
    {
        #region Enums

        /// <summary>
        /// Where the map came from: the shipped default, the shipped default on a document that
        /// carries the toolkit's data, or a map edited by the user.
        /// </summary>
        public enum ParameterSystems
        {
            Default,
            Toolkit,
            Custom
        }

        #endregion

        #region Fields

        private const string DefaultMapResource = "DORRENO.Revit.COBie.COBieExtension.Resources.DefaultParameterMap.xml";
        private const string ToolkitParameterName = "AcCOBie_StoredCOBieContacts";

        // The saved form of the map when it was last cleaned; IsDirty compares against it.
        private string _cleanXml;

        #endregion

        #region Properties

        public ObservableCollection<ParameterMapping> Mappings { get; }

        public ParameterSystems System { get; set; }

        /// <summary>
        /// Everything that failed to load: unreadable stored XML, mappings and categories.
        /// </summary>
        public List<Exception> LoadErrors { get; }

        public bool IsDirty
        {
            get { return GetSaveNode(new XmlDocument()).OuterXml != _cleanXml; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Reads the map stored in the document's COBie data, or the default map if none is
        /// stored. Reading does not attach storage to the document.
        /// </summary>
        public ParameterMap(Document doc, COBieXS docXS)
            : this(docXS.XSMgr.getFieldData(SharedData.XSDataName, false), doc)
        {
        }

        /// <summary>
        /// Reads the ParameterMap node of a COBieData XML string (stored data or an exported
        /// file), or the default map if it has none.
        /// </summary>
        public ParameterMap(string xml, COBieXS docXS)
            : this(xml, docXS.RevDoc)
        {
        }

        private ParameterMap(string xml, Document doc)
        {
            Mappings = new ObservableCollection<ParameterMapping>();
            LoadErrors = new List<Exception>();

            XmlNode ndMap = null;
            if (!string.IsNullOrEmpty(xml))
            {
                try
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(xml);
                    ndMap = xDoc.GetElementsByTagName("ParameterMap")[0];
                }
                catch (Exception ex)
                {
                    LoadErrors.Add(ex);
                }
            }

            if (ndMap == null)
            {
                XmlDocument defDoc = new XmlDocument();
                defDoc.LoadXml(SharedData.GetXmlFromEmbeddedFile(DefaultMapResource));
                ndMap = defDoc.DocumentElement;
                // The toolkit keeps its contacts in a parameter of the project information.
                System = (doc.ProjectInformation != null && doc.ProjectInformation.LookupParameter(ToolkitParameterName) != null)
                    ? ParameterSystems.Toolkit : ParameterSystems.Default;
            }
            else
            {
                try
                {
                    System = (ParameterSystems)Enum.Parse(typeof(ParameterSystems), ndMap.Attributes["System"].Value);
                }
                catch (Exception ex)
                {
                    LoadErrors.Add(ex);
                    System = ParameterSystems.Custom;
                }
            }

            foreach (XmlNode ndMapping in ndMap.SelectNodes("Mapping"))
            {
                try
                {
                    ParameterMapping mapping = new ParameterMapping(ndMapping.Attributes["RootParameterName"].Value,
                        ndMapping.Attributes["COBieSheet"].Value, ndMapping.Attributes["COBieColumn"].Value);
                    foreach (XmlNode ndCategory in ndMapping.SelectNodes("Category"))
                    {
                        try
                        {
                            mapping.BICategories.Add((BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), ndCategory.InnerText));
                        }
                        catch (Exception ex)
                        {
                            LoadErrors.Add(new Exception("Category '" + ndCategory.InnerText + "' of mapping '" + mapping.RootParameterName + "' could not be read.", ex));
                        }
                    }
                    foreach (XmlNode ndField in ndMapping.SelectNodes("Field"))
                    {
                        mapping.Fields.Add(new ParameterMappingField(ndField.Attributes["Text"].Value, bool.Parse(ndField.Attributes["IsPlainText"].Value)));
                    }
                    Mappings.Add(mapping);
                }
                catch (Exception ex)
                {
                    LoadErrors.Add(new Exception("A mapping could not be read: " + ndMapping.OuterXml, ex));
                }
            }

            Clean();
        }

        #endregion

        #region Methods

        /// <summary>
        /// The name of the first (for callers that need it: the only) parameter field of the
        /// root, or an empty string when the root is not mapped to any parameter.
        /// </summary>
        public string GetSingleParamName(string rootParameterName)
        {
            ParameterMappingField field = Mappings.FirstOrDefault(x => x.RootParameterName == rootParameterName)?.Fields.FirstOrDefault(x => x.IsParameter);
            return field == null ? string.Empty : field.Text;
        }

        /// <summary>
        /// Lists, for every category the map exports, the instance and type parameters found on
        /// the document's elements of that category. A parameter is checked when it is checked in
        /// the settings docXS holds, so re-listing loses no choice.
        /// </summary>
        public List<CategoryParameterData> GetParamsByCategory(Document doc, COBieXS docXS)
        {
            SettingsGeneral held = docXS.GetSettingVM(this)?.SettingMgr.General;
            List<CategoryParameterData> result = new List<CategoryParameterData>();
            foreach (BuiltInCategory bic in Mappings.SelectMany(x => x.BICategories).Distinct())
            {
                Category cat;
                try
                {
                    cat = doc.Settings.Categories.get_Item(bic);
                }
                catch
                {
                    // not a category of this document
                    continue;
                }
                if (cat == null) continue;

                CategoryParameterData data = new CategoryParameterData(bic);
                data.CatName = (cat.Parent == null ? cat.Name : cat.Parent.Name + " » " + cat.Name);
                foreach (Element e in new FilteredElementCollector(doc).OfCategory(bic).WhereElementIsNotElementType())
                {
                    foreach (Parameter p in e.Parameters)
                    {
                        data.AddParameter(p, true);
                    }
                }
                foreach (Element e in new FilteredElementCollector(doc).OfCategory(bic).WhereElementIsElementType())
                {
                    foreach (Parameter p in e.Parameters)
                    {
                        data.AddParameter(p, false);
                    }
                }
                foreach (ParamList pl in data.ParamLists)
                {
                    List<string> chosen = held?.GetExportableParams(bic, pl.ParamType);
                    foreach (ParameterData pd in pl.Params.Where(x => chosen != null && chosen.Contains(x.ParamName)))
                        pd.IsChecked = true;
                }
                result.Add(data);
            }
            return result;
        }

        /// <summary>
        /// The map as a ParameterMap node, stored in the COBieData XML beside contacts and
        /// settings and read back by the constructors.
        /// </summary>
        public XmlNode GetSaveNode(XmlDocument xDoc)
        {
            XmlElement ndRoot = xDoc.CreateElement("ParameterMap");
            SharedData.AddXmlAttribute(ndRoot, "System", System.ToString());
            foreach (ParameterMapping mapping in Mappings)
            {
                XmlElement ndMapping = xDoc.CreateElement("Mapping");
                SharedData.AddXmlAttribute(ndMapping, "RootParameterName", mapping.RootParameterName);
                SharedData.AddXmlAttribute(ndMapping, "COBieSheet", mapping.COBieSheet);
                SharedData.AddXmlAttribute(ndMapping, "COBieColumn", mapping.COBieColumn);
                foreach (BuiltInCategory bic in mapping.BICategories)
                {
                    SharedData.AddXmlChild(ndMapping, "Category", bic.ToString());
                }
                foreach (ParameterMappingField field in mapping.Fields)
                {
                    SharedData.AddXmlChild(ndMapping, "Field", new Dictionary<string, string>
                    {
                        { "IsPlainText", field.IsPlainText.ToString() },
                        { "Text", field.Text }
                    });
                }
                ndRoot.AppendChild(ndMapping);
            }
            return ndRoot;
        }

        /// <summary>
        /// Takes the current map as the saved one, so IsDirty shows only later changes.
        /// </summary>
        public void Clean()
        {
            _cleanXml = GetSaveNode(new XmlDocument()).OuterXml;
        }

        #endregion
    }
}
