/*
 * Holds the COBie export settings in one SettingsGeneral object and moves them to and from an XML
 * element tree. GetXmlNode writes the settings as children of a COBieSettings element stamped with
 * SettingsVersion 2.0. SetFromXml reads that layout back by matching child element names, and
 * sends documents without the version attribute to a separate reader for the older grouped layout.
 * Parameter selections are only restored into categories already present in General.catData, so
 * that list must be filled before SetFromXml runs. XML and parse failures are caught inside the
 * manager and reported in a message box, not thrown to the caller.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Xml;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    /// <summary>
    /// All state lives in General; the debugger view shows the dirty flag read through it.
    /// </summary>
    [DebuggerDisplay("Dirty={isDirty}")]
    public class SettingManager
    {

        /// <summary>
        /// The single settings object that every read and write goes through. The constructor fills
        /// it and Clone replaces it, and the members below assume it is not null.
        /// </summary>
        public SettingsGeneral General { get; set; }

        /// <summary>
        /// Forwards General's own dirty flag because the manager keeps none of its own, so this
        /// throws a NullReferenceException if General has been set to null.
        /// </summary>
        public bool isDirty { get { return this.General.isDirty; } }

        /// <summary>
        /// Starts from a fresh SettingsGeneral, so a manager that never loads XML exports whatever
        /// defaults that type's constructor sets.
        /// </summary>
        public SettingManager()
        {
            this.General = new SettingsGeneral();
        }

        /// <summary>
        /// Passes the Revit document and the two companion objects straight to
        /// General.GetAttributes; the manager stores none of them.
        /// </summary>
        public void InitializeAttributes(Document doc, COBieXS docXS, ParameterMap docParameterMap)
        {
            this.General.GetAttributes(doc, docXS, docParameterMap);
        }

        /// <summary>
        /// Builds the version 2.0 settings element inside xDoc but does not attach it, so the
        /// caller appends the returned node where it belongs. Scalar settings become simple child
        /// elements and naming schemes go through AddNamingNode. Category options and parameter
        /// selections become nested elements with attributes. SetFromXml reads children by name, so
        /// the order written here does not matter to the reader, but each element name must exactly
        /// match a case label there.
        /// </summary>
        public XmlNode GetXmlNode(XmlDocument xDoc)
        {
            XmlElement ndRoot = xDoc.CreateElement("COBieSettings");
            // SetFromXml uses the presence of this attribute to tell this layout from the older
            // grouped one; without it, saved files would be read by LoadVersion1Format.
            XmlAttribute attr = xDoc.CreateAttribute("SettingsVersion");
            attr.Value = "2.0";
            ndRoot.Attributes.Append(attr);

            // Booleans and enums are written with ToString, which gives True, False or a member
            // name. Those are the forms Boolean.Parse and Enum.Parse accept when the file is read
            // back.
            SharedData.AddXmlChild(ndRoot, "USTemplate", this.General.USTemplate.ToString());
            SharedData.AddXmlChild(ndRoot, "IDType", this.General.IDType.ToString());

            SharedData.AddXmlChild(ndRoot, "Linear", this.General.Linear.ToString());
            SharedData.AddXmlChild(ndRoot, "Area", this.General.Area.ToString());
            SharedData.AddXmlChild(ndRoot, "Volume", this.General.Volume.ToString());
            SharedData.AddXmlChild(ndRoot, "MeasureStandard", this.General.MeasurementStandard.ToString());
            // MeasurementOverride is already a string and is stored as it is; the reader copies
            // the element's inner text back without parsing it.
            SharedData.AddXmlChild(ndRoot, "MeasureOverride", this.General.MeasurementOverride);

            // Each naming scheme becomes its own element holding the separator settings and an
            // ordered Fields list, and ReadNaming rebuilds it in the same field order.
            this.AddNamingNode(ndRoot, "NamingComponent", this.General.NamingComponent);
            this.AddNamingNode(ndRoot, "NamingSystem", this.General.NamingSystem);
            SharedData.AddXmlChild(ndRoot, "SystemCategory", this.General.SystemCategoryOption.ToString());
            SharedData.AddXmlChild(ndRoot, "ComponentLists", this.General.ListOptionComponents.ToString());
            SharedData.AddXmlChild(ndRoot, "ComponentsInSystems", this.General.ComponentsInSystems.ToString());
            this.AddNamingNode(ndRoot, "NamingType", this.General.NamingType);
            // Priorities are written by enum name. On load, a name that Enums.PriorityOptions does
            // not define falls back to a fixed default for each slot instead of failing.
            SharedData.AddXmlChild(ndRoot, "FirstPriority", this.General.FirstPriority.ToString());
            SharedData.AddXmlChild(ndRoot, "SecondPriority", this.General.SecondPriority.ToString());
            SharedData.AddXmlChild(ndRoot, "ThirdPriority", this.General.ThirdPriority.ToString());
            SharedData.AddXmlChild(ndRoot, "DescFromTypeProps", this.General.UseDescFromTypeProps.ToString());

            // Spaces
            XmlElement ndCategorySettings = xDoc.CreateElement("CategorySettings");
            // Writes one CategorySetting element per entry, with all four option values as
            // attributes. On load, only Value changes an existing entry. Default, AllMEP and
            // MEPRun are used only when the category is not yet in the list and a new entry is
            // created.
            foreach (CategoryData data in this.General.CategorySettings)
            {
                XmlElement ndCategorySetting = xDoc.CreateElement("CategorySetting");
                // a custom category has no BIC and is read back by its name
                if (data.BICValue == BuiltInCategory.INVALID) SharedData.AddXmlAttribute(ndCategorySetting, "Name", data.Name);
                else SharedData.AddXmlAttribute(ndCategorySetting, "BIC", data.BICValue.ToString());
                // RoomOption is saved under Value. The reader turns it back into the asRoom flag
                // by comparing it with RoomOptionTypes.Room, so any other member reads back as
                // asRoom false.
                SharedData.AddXmlAttribute(ndCategorySetting, "Value", data.RoomOption.ToString());
                SharedData.AddXmlAttribute(ndCategorySetting, "Default", data.DefaultOption.ToString());
                SharedData.AddXmlAttribute(ndCategorySetting, "AllMEP", data.AllMepOption.ToString());
                SharedData.AddXmlAttribute(ndCategorySetting, "MEPRun", data.MepRunOption.ToString());
                ndCategorySettings.AppendChild(ndCategorySetting);
            }
            ndRoot.AppendChild(ndCategorySettings);

            this.AddNamingNode(ndRoot, "NamingSpace", this.General.NamingSpaces);
            SharedData.AddXmlChild(ndRoot, "ZoneLists", this.General.ListOptionZones.ToString());

            SharedData.AddXmlChild(ndRoot, "FamiliesByBoundingBox", this.General.FamilyByBoundingBox.ToString());
            SharedData.AddXmlChild(ndRoot, "FloorsByBoundingBox", this.General.FloorsByBoundingBox.ToString());
            SharedData.AddXmlChild(ndRoot, "RoomsByBoundingBox", this.General.RoomsByBoundingBox.ToString());
            SharedData.AddXmlChild(ndRoot, "SpacesByBoundingBox", this.General.SpacesByBoundingBox.ToString());

            // Parameter settings
            XmlElement ndCatParameterData = xDoc.CreateElement("CategoryParameterData");
            // Only checked parameters are saved, grouped by category. Both the category name and
            // its BIC are written, but the reader looks up categories by BIC alone.
            foreach (CategoryParameterData catData in this.General.catData)
            {
                XmlElement ndCatParameterSetting = xDoc.CreateElement("CategoryParameterSetting");
                SharedData.AddXmlAttribute(ndCatParameterSetting, "Name", catData.CatName);
                SharedData.AddXmlAttribute(ndCatParameterSetting, "BIC", catData.Cat.ToString());
                // The Type and Instance lists are flattened into one run of Parameter elements.
                // The IsInstance attribute lets the reader send each name back to the matching
                // list.
                foreach (ParamList pl in catData.ParamLists)
                {
                    // Unchecked parameters are left out rather than saved as false, so loading can
                    // only turn checks on, never off.
                    foreach (ParameterData p in pl.Params.Where(x => x.IsChecked))
                    {
                        XmlElement ndParameter = xDoc.CreateElement("Parameter");
                        SharedData.AddXmlAttribute(ndParameter, "Name", p.ParamName);
                        SharedData.AddXmlAttribute(ndParameter, "IsInstance", p.IsInstance.ToString());
                        ndCatParameterSetting.AppendChild(ndParameter);
                    }
                }
                ndCatParameterData.AppendChild(ndCatParameterSetting);
            }
            ndRoot.AppendChild(ndCatParameterData);

            // COBie settings
            SharedData.AddXmlChild(ndRoot, "Families", this.General.Families.ToString());
            // Like the other settings, these flags are matched by element name on load.
            // ElectricalCircuits is stored under the name Circuits, and the reader maps it back
            // from that name.
            SharedData.AddXmlChild(ndRoot, "Doors", this.General.Doors.ToString());
            SharedData.AddXmlChild(ndRoot, "Windows", this.General.Windows.ToString());
            SharedData.AddXmlChild(ndRoot, "Types", this.General.Types.ToString());
            SharedData.AddXmlChild(ndRoot, "Spaces", this.General.Spaces.ToString());
            SharedData.AddXmlChild(ndRoot, "Rooms", this.General.Rooms.ToString());
            SharedData.AddXmlChild(ndRoot, "DuctSystems", this.General.DuctSystems.ToString());
            SharedData.AddXmlChild(ndRoot, "PipeSystems", this.General.PipeSystems.ToString());
            SharedData.AddXmlChild(ndRoot, "Circuits", this.General.ElectricalCircuits.ToString());
            SharedData.AddXmlChild(ndRoot, "SwitchSystems", this.General.SwitchSystems.ToString());
            SharedData.AddXmlChild(ndRoot, "Levels", this.General.Levels.ToString());
            SharedData.AddXmlChild(ndRoot, "OmniClass", this.General.OmniClass.ToString());

            // The returned element belongs to xDoc but has no parent yet.
            return ndRoot;
        }

        /// <summary>
        /// Applies saved settings onto the existing General rather than replacing it, so any
        /// setting absent from the XML keeps its current value. Every failure inside is caught
        /// below, logged and shown to the user: malformed XML, an unknown enum name, or a missing
        /// attribute whose Value is read through a null reference. The method never throws.
        /// Assignments made before the failing node stay applied, so a bad file can leave a partial
        /// import.
        /// </summary>
        public void SetFromXml(string xmlString)
        {
            // do nothing if string is null or empty
            if (String.IsNullOrEmpty(xmlString)) { return; }

            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(xmlString);

                // GetElementsByTagName searches the whole document, so the settings element need
                // not be the root. When no such element exists, the indexer yields null and the
                // method ends without changes.
                XmlNode ndRoot = xDoc.GetElementsByTagName("COBieSettings")[0];

                if (ndRoot != null)
                {
                    // A missing SettingsVersion attribute marks the older layout, which groups
                    // settings under parent elements such as General, Units and Names. Any
                    // attribute value, not only 2.0, selects the current reader below.
                    if (ndRoot.Attributes["SettingsVersion"] == null)
                    {
                        // settings version 1, so do the legacy import
                        LoadVersion1Format(xDoc);
                    }
                    else
                    {
                        // do everything for settings version 2
                        foreach (XmlNode nd in ndRoot.ChildNodes)
                        {
                            // Children are handled in document order. Unknown names fall through
                            // the switch, so extra elements are ignored, and when a scalar element
                            // appears twice the later one wins.
                            switch (nd.Name)
                            {
                                case "FirstPriority":
                                    // Enum.IsDefined with a string matches member names exactly,
                                    // letter case included. A numeric string or a misspelt name
                                    // therefore fails the check and gets the default below,
                                    // instead of reaching Enum.Parse and throwing. For example,
                                    // Keynote parses, while keynote or 2 sets OmniClass.
                                    if (Enum.IsDefined(typeof(Enums.PriorityOptions), nd.InnerText))
                                    {
                                        this.General.FirstPriority = (Enums.PriorityOptions)Enum.Parse(typeof(Enums.PriorityOptions), nd.InnerText);
                                    }
                                    else
                                    {
                                        this.General.FirstPriority = Enums.PriorityOptions.OmniClass;
                                    }
                                    break;
                                case "SecondPriority":
                                    if (Enum.IsDefined(typeof(Enums.PriorityOptions), nd.InnerText))
                                    {
                                        this.General.SecondPriority = (Enums.PriorityOptions)Enum.Parse(typeof(Enums.PriorityOptions), nd.InnerText);
                                    }
                                    else
                                    {
                                        // Each priority slot falls back to a different member, so
                                        // a damaged file still yields three separate priorities.
                                        this.General.SecondPriority = Enums.PriorityOptions.AssemblyCode_Uniformat;
                                    }
                                    break;
                                case "ThirdPriority":
                                    if (Enum.IsDefined(typeof(Enums.PriorityOptions), nd.InnerText))
                                    {
                                        this.General.ThirdPriority = (Enums.PriorityOptions)Enum.Parse(typeof(Enums.PriorityOptions), nd.InnerText);
                                    }
                                    else
                                    {
                                        this.General.ThirdPriority = Enums.PriorityOptions.Keynote;
                                    }
                                    break;
                                // Files that still carry a fourth priority load without error, and
                                // its value is discarded.
                                case "FourthPriority":
                                    // this setting is deprecated.
                                    break;
                                // GetXmlNode does not write UseRevitID, so it is only set when an
                                // incoming file carries it; otherwise General keeps its current
                                // value.
                                case "UseRevitID":
                                    this.General.UseRevitID = Boolean.Parse(nd.InnerText);
                                    break;
                                // Unlike the priorities, this and the other unguarded Enum.Parse
                                // calls throw on an unknown name. That ends the rest of the import
                                // through the catch below.
                                case "IDType":
                                    this.General.IDType = (Enums.IDStyle)Enum.Parse(typeof(Enums.IDStyle), nd.InnerText);
                                    break;
                                case "DescFromTypeProps":
                                    this.General.UseDescFromTypeProps = Boolean.Parse(nd.InnerText);
                                    break;
                                case "USTemplate":
                                    this.General.USTemplate = Boolean.Parse(nd.InnerText);
                                    break;
                                // Boolean.Parse accepts True or False in any letter case, with
                                // surrounding white space. Anything else, including empty text,
                                // throws and ends the import.
                                case "Families":
                                    this.General.Families = Boolean.Parse(nd.InnerText);
                                    break;
                                case "Doors":
                                    this.General.Doors = Boolean.Parse(nd.InnerText);
                                    break;
                                case "Windows":
                                    this.General.Windows = Boolean.Parse(nd.InnerText);
                                    break;
                                case "Types":
                                    this.General.Types = Boolean.Parse(nd.InnerText);
                                    break;
                                case "Spaces":
                                    this.General.Spaces = Boolean.Parse(nd.InnerText);
                                    break;
                                case "Rooms":
                                    this.General.Rooms = Boolean.Parse(nd.InnerText);
                                    break;
                                case "DuctSystems":
                                    this.General.DuctSystems = Boolean.Parse(nd.InnerText);
                                    break;
                                case "PipeSystems":
                                    this.General.PipeSystems = Boolean.Parse(nd.InnerText);
                                    break;
                                // The element name Circuits maps onto ElectricalCircuits,
                                // mirroring the writer.
                                case "Circuits":
                                    this.General.ElectricalCircuits = Boolean.Parse(nd.InnerText);
                                    break;
                                case "SwitchSystems":
                                    this.General.SwitchSystems = Boolean.Parse(nd.InnerText);
                                    break;
                                case "Levels":
                                    this.General.Levels = Boolean.Parse(nd.InnerText);
                                    break;
                                case "OmniClass":
                                    this.General.OmniClass = Boolean.Parse(nd.InnerText);
                                    break;
                                case "FamiliesByBoundingBox":
                                    this.General.FamilyByBoundingBox = Boolean.Parse(nd.InnerText);
                                    break;
                                case "FloorsByBoundingBox":
                                    this.General.FloorsByBoundingBox = Boolean.Parse(nd.InnerText);
                                    break;
                                case "RoomsByBoundingBox":
                                    this.General.RoomsByBoundingBox = Boolean.Parse(nd.InnerText);
                                    break;
                                case "SpacesByBoundingBox":
                                    this.General.SpacesByBoundingBox = Boolean.Parse(nd.InnerText);
                                    break;
                                case "Linear":
                                    this.General.Linear = (Enums.LinearUnit)Enum.Parse(typeof(Enums.LinearUnit), nd.InnerText);
                                    break;
                                case "Area":
                                    this.General.Area = (Enums.AreaUnit)Enum.Parse(typeof(Enums.AreaUnit), nd.InnerText);
                                    break;
                                case "Volume":
                                    this.General.Volume = (Enums.VolumeUnit)Enum.Parse(typeof(Enums.VolumeUnit), nd.InnerText);
                                    break;
                                case "MeasureStandard":
                                    this.General.MeasurementStandard = (Enums.MeasurementStandards)Enum.Parse(typeof(Enums.MeasurementStandards), nd.InnerText);
                                    break;
                                case "MeasureOverride":
                                    this.General.MeasurementOverride = nd.InnerText;
                                    break;
                                // Restores parameter checks one category at a time. Only
                                // categories and parameters already present in General.catData are
                                // touched, and anything that does not match is skipped without
                                // error.
                                case "CategoryParameterData":
                                    foreach (XmlNode ndCatParameterSetting in nd.ChildNodes)
                                    {
                                        BuiltInCategory bic;
                                        // A saved OST_FabricationParts name is not parsed. It is
                                        // redirected to the category that
                                        // Enums.GetFabricationHangerCategory returns, so the
                                        // checks land on that category's entry in catData.
                                        if (ndCatParameterSetting.Attributes["BIC"].Value == "OST_FabricationParts")
                                        {
                                            bic = DORRENO.Revit.COBie.COBieExtension.Settings.Enums.GetFabricationHangerCategory();
                                        }
                                        else
                                        {
                                            bic = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), ndCatParameterSetting.Attributes["BIC"].Value);
                                        }
                                        // The lookup uses the BIC only; the Name attribute written
                                        // alongside it is not consulted. With no match, all of
                                        // that category's parameters are skipped.
                                        var cpd = this.General.catData.FirstOrDefault(x => x.Cat == bic);
                                        if (cpd != null)
                                        {
                                            foreach (XmlElement ndParameter in ndCatParameterSetting.ChildNodes)
                                            {
                                                string pName = ndParameter.Attributes["Name"].Value;
                                                ParameterData pd;

                                                // IsInstance picks which ParamList to search: False
                                                // selects the Type list and True the Instance list.
                                                // The null-conditional keeps a category without that
                                                // list from throwing; pd is then null and the name
                                                // is skipped. Example: Name=Mark with
                                                // IsInstance=True finds Mark in the Instance list
                                                // and checks it.
                                                if (bool.Parse(ndParameter.Attributes["IsInstance"].Value) == false)
                                                {
                                                    pd = cpd.ParamLists.FirstOrDefault(x => x.ParamType == ParamList.ParameterTypes.Type)?.Params.FirstOrDefault(x => x.ParamName == pName);
                                                }
                                                else
                                                {
                                                    pd = cpd.ParamLists.FirstOrDefault(x => x.ParamType == ParamList.ParameterTypes.Instance)?.Params.FirstOrDefault(x => x.ParamName == pName);
                                                }

                                                if (pd != null)
                                                {
                                                    // This only ever sets true, so checks already on in
                                                    // General stay on even when the file does not list
                                                    // them.
                                                    pd.IsChecked = true;
                                                }
                                            }
                                        }
                                    }
                                    break;
                                // Merges saved category options into General.CategorySettings. An
                                // element without a BIC attribute is matched by name, otherwise by
                                // BIC. A missing entry is created from the saved Default, AllMEP
                                // and MEPRun options, while an existing entry keeps its own and
                                // only has asRoom updated.
                                case "CategorySettings":
                                    foreach (XmlNode el in nd.ChildNodes)
                                    {
                                        // All four options are parsed before any lookup, so an
                                        // unknown option name in any attribute throws before this
                                        // element changes anything.
                                        CategoryData.RoomOptionTypes roomOption = (CategoryData.RoomOptionTypes)Enum.Parse(typeof(CategoryData.RoomOptionTypes), el.Attributes["Value"].Value);
                                        CategoryData.RoomOptionTypes defaultOption = (CategoryData.RoomOptionTypes)Enum.Parse(typeof(CategoryData.RoomOptionTypes), el.Attributes["Default"].Value);
                                        CategoryData.RoomOptionTypes allMepOption = (CategoryData.RoomOptionTypes)Enum.Parse(typeof(CategoryData.RoomOptionTypes), el.Attributes["AllMEP"].Value);
                                        CategoryData.RoomOptionTypes mepRunOption = (CategoryData.RoomOptionTypes)Enum.Parse(typeof(CategoryData.RoomOptionTypes), el.Attributes["MEPRun"].Value);

                                        // revit native categories were added with BIC at all categories.  Otherwise, this is for the custom settings
                                        if (el.Attributes["BIC"] == null)
                                        {
                                            // A custom entry is keyed by its name. New ones get
                                            // BuiltInCategory.INVALID, which is also what makes
                                            // GetXmlNode write them back by Name.
                                            string nm = el.Attributes["Name"].Value;
                                            CategoryData settings = this.General.CategorySettings.FirstOrDefault(x => x.Name == nm);
                                            if (settings == null)
                                            {
                                                settings = new CategoryData(nm, BuiltInCategory.INVALID, defaultOption, allMepOption, mepRunOption);
                                                General.CategorySettings.Add(settings);
                                            }
                                            settings.asRoom = (roomOption == CategoryData.RoomOptionTypes.Room);
                                        }
                                        else
                                        {
                                            List<BuiltInCategory> bics = new List<BuiltInCategory>();
                                            // A single saved OST_FabricationParts entry stands for
                                            // a group of categories. The same options and room
                                            // flag go to every category
                                            // GetAllFabricationCategories returns, and entries are
                                            // created where needed. The parameter reader above
                                            // maps the same name to just one hanger category
                                            // instead.
                                            if (el.Attributes["BIC"].Value == "OST_FabricationParts")
                                            {
                                                //add all the fabrication categories
                                                bics = Settings.Enums.GetAllFabricationCategories();
                                            }
                                            else
                                            {
                                                BuiltInCategory bic = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), el.Attributes["BIC"].Value);
                                                bics.Add(bic);
                                            }

                                            foreach (BuiltInCategory bic in bics)
                                            {
                                                // New native entries get an empty name, so the
                                                // lookups here find them by BICValue only.
                                                CategoryData settings = this.General.CategorySettings.FirstOrDefault(x => x.BICValue == bic);
                                                if (settings == null)
                                                {
                                                    settings = new CategoryData(string.Empty, bic, defaultOption, allMepOption, mepRunOption);
                                                    this.General.CategorySettings.Add(settings);
                                                }
                                                // Example: Value=Room sets asRoom to true, and any
                                                // other member of RoomOptionTypes sets it to false.
                                                settings.asRoom = (roomOption == CategoryData.RoomOptionTypes.Room);
                                            }
                                        }
                                    }
                                    break;
                                // ReadNaming rebuilds each naming element from scratch, replacing
                                // the whole previous configuration rather than merging into it.
                                case "NamingSpace":
                                    this.General.NamingSpaces = ReadNaming(nd, Enums.NamingTypes.Spaces);
                                    break;
                                case "NamingSystem":
                                    this.General.NamingSystem = ReadNaming(nd, Enums.NamingTypes.Systems);
                                    break;
                                case "NamingType":
                                    this.General.NamingType = ReadNaming(nd, Enums.NamingTypes.Types);
                                    break;
                                case "NamingComponent":
                                    this.General.NamingComponent = ReadNaming(nd, Enums.NamingTypes.Components);
                                    break;
                                // List options use an unguarded parse and throw on names that
                                // Enums.ListOptions does not define.
                                case "ZoneLists":
                                    this.General.ListOptionZones = (Enums.ListOptions)Enum.Parse(typeof(Enums.ListOptions), nd.InnerText);
                                    break;
                                case "ComponentLists":
                                    this.General.ListOptionComponents = (Enums.ListOptions)Enum.Parse(typeof(Enums.ListOptions), nd.InnerText);
                                    break;
                                case "ComponentsInSystems":
                                    this.General.ComponentsInSystems = Boolean.Parse(nd.InnerText);
                                    break;
                                // Guarded like the priorities: an undefined name quietly becomes
                                // LeaveBlank.
                                case "SystemCategory":
                                    if (Enum.IsDefined(typeof(Enums.SystemCategoryOptions), nd.InnerText))
                                    {
                                        this.General.SystemCategoryOption = (Enums.SystemCategoryOptions)Enum.Parse(typeof(Enums.SystemCategoryOptions), nd.InnerText);
                                    }
                                    else
                                    {
                                        this.General.SystemCategoryOption = Enums.SystemCategoryOptions.LeaveBlank;
                                    }

                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception text goes to the log tagged SM, and the user sees the message
                // and stack trace. Settings updated before the failure are kept.
                SharedData.Log.AddLine("Exception in setting manager:\r\n" + ex, "SM", true);
                MessageBox.Show("Failed to import xml settings:\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Import Failed", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Delegates entirely to General.Clean, because the manager has nothing of its own to
        /// reset.
        /// </summary>
        public void Clean()
        {
            this.General.Clean();
        }

        /// <summary>
        /// MemberwiseClone copies the manager shallowly, which would leave both copies pointing at
        /// one SettingsGeneral. Replacing General with General.Clone() keeps edits to the clone
        /// from reaching this instance through that reference. How deep the copy goes inside
        /// General depends on SettingsGeneral.Clone.
        /// </summary>
        public SettingManager Clone()
        {
            SettingManager clone = this.MemberwiseClone() as SettingManager;
            clone.General = this.General.Clone();
            return clone;
        }

        #region helper methods
        /// <summary>
        /// Helper method for adding Naming configurations
        /// </summary>
        private void AddNamingNode(XmlNode ndRoot, string parentName, NamingConfiguration config)
        {
            // Elements are created through ndRoot.OwnerDocument because a node can only be
            // appended into the tree of the XmlDocument that created it. A node from another
            // document would make AppendChild throw.
            XmlElement xEle = ndRoot.OwnerDocument.CreateElement(parentName);
            SharedData.AddXmlChild(xEle, "UseSeparator", config.UseSeparator.ToString());
            // ReadNaming reads the separator back from this element's InnerText and parses
            // UseSeparator with Boolean.Parse.
            SharedData.AddXmlChild(xEle, "SeparatorString", config.Separator);

            XmlElement fieldsElement = ndRoot.OwnerDocument.CreateElement("Fields");
            // Fields keep their list order, and ReadNaming restores them by position.
            foreach (NamingFieldData field in config.Fields)
            {
                XmlElement fieldAttrib = ndRoot.OwnerDocument.CreateElement("Field");
                // Each field is stored by its enum name under Value and its free text under Text.
                // ReadNaming requires both attributes and throws if either is missing.
                SharedData.AddXmlAttribute(fieldAttrib, "Value", field.FieldValue.ToString());
                SharedData.AddXmlAttribute(fieldAttrib, "Text", field.FieldText);
                fieldsElement.AppendChild(fieldAttrib);
            }

            xEle.AppendChild(fieldsElement);
            ndRoot.AppendChild(xEle);
        }

        /// <summary>
        /// Load the old version of saved settings
        /// </summary>
        private void LoadVersion1Format(XmlDocument xDoc)
        {

            // Reads the older layout, where settings sit under group elements such as General,
            // Units, Names, Spaces, Attributes, Coords and Schedules rather than directly under
            // COBieSettings. It has its own catch, so a failure here shows the message box but is
            // neither logged nor seen by the catch in SetFromXml.
            try
            {
                // SetFromXml has already confirmed that this element exists, so the lookup here is
                // not checked for null.
                XmlNode ndRoot = xDoc.GetElementsByTagName("COBieSettings")[0];

                foreach (XmlNode nd in ndRoot.ChildNodes)
                {
                    switch (nd.Name)
                    {
                        // Groups and entries with unknown names are skipped. Within each group,
                        // the later-wins and unguarded-parse rules of the current reader also
                        // hold.
                        case "General":
                            foreach (XmlNode ndGen in nd.ChildNodes)
                            {
                                switch (ndGen.Name)
                                {
                                    case "FirstPriority":
                                        // Version 1 saved priorities as display text rather than
                                        // enum names, so they go through TranslateV1Priority
                                        // instead of Enum.Parse.
                                        this.General.FirstPriority = TranslateV1Priority(ndGen.InnerText);
                                        break;
                                    case "SecondPriority":
                                        this.General.SecondPriority = TranslateV1Priority(ndGen.InnerText);
                                        break;
                                    case "ThirdPriority":
                                        this.General.ThirdPriority = TranslateV1Priority(ndGen.InnerText);
                                        break;
                                    case "UseRevitID":
                                        this.General.UseRevitID = Boolean.Parse(ndGen.InnerText);
                                        break;
                                    case "DescFromTypeProps":
                                        this.General.UseDescFromTypeProps = Boolean.Parse(ndGen.InnerText);
                                        break;
                                    case "USTemplate":
                                        this.General.USTemplate = Boolean.Parse(ndGen.InnerText);
                                        break;
                                }
                            }
                            break;
                        // Units used the same enum names as the current layout, so they parse
                        // directly.
                        case "Units":
                            foreach (XmlNode ndUnit in nd.ChildNodes)
                            {
                                switch (ndUnit.Name)
                                {
                                    case "Linear":
                                        this.General.Linear = (Enums.LinearUnit)Enum.Parse(typeof(Enums.LinearUnit), ndUnit.InnerText);
                                        break;
                                    case "Area":
                                        this.General.Area = (Enums.AreaUnit)Enum.Parse(typeof(Enums.AreaUnit), ndUnit.InnerText);
                                        break;
                                    case "Volume":
                                        this.General.Volume = (Enums.VolumeUnit)Enum.Parse(typeof(Enums.VolumeUnit), ndUnit.InnerText);
                                        break;
                                    case "MeasureStandard":
                                        this.General.MeasurementStandard = (Enums.MeasurementStandards)Enum.Parse(typeof(Enums.MeasurementStandards), ndUnit.InnerText);
                                        break;
                                    case "MeasureOverride":
                                        this.General.MeasurementOverride = ndUnit.InnerText;
                                        break;
                                }
                            }
                            break;
                        // Version 1 stored each naming scheme as a preset string plus an append
                        // flag. Each preset is rebuilt by overwriting entries in the constructor's
                        // default field list and adding a field when the preset needs more. A
                        // preset string not listed here leaves the constructor's fields unchanged.
                        case "Names":
                            foreach (XmlNode ndName in nd.ChildNodes)
                            {
                                switch (ndName.Name)
                                {
                                    case "Space":
                                        NamingConfiguration space = new NamingConfiguration(Enums.NamingTypes.Spaces);
                                        // AppendType must be present and hold True or False. A
                                        // missing attribute throws a NullReferenceException and
                                        // ends this import.
                                        bool appendSpace = Boolean.Parse(ndName.Attributes["AppendType"].Value);
                                        switch (ndName.InnerText)
                                        {
                                            case "Number":
                                                // Writing Fields[0] and Fields[1] relies on the
                                                // Spaces constructor providing at least two fields.
                                                // Example: Number with AppendType True gives Number,
                                                // then RevitCategory; with False, Fields[1] keeps
                                                // whatever the constructor put there.
                                                space.Fields[0].FieldValue = Enums.NameFields.Number;
                                                if (appendSpace) { space.Fields[1].FieldValue = Enums.NameFields.RevitCategory; }
                                                break;
                                            case "Name":
                                                space.Fields[0].FieldValue = Enums.NameFields.Name;
                                                if (appendSpace) { space.Fields[1].FieldValue = Enums.NameFields.RevitCategory; }
                                                break;
                                            // Example: Number_Name with AppendType True yields
                                            // three fields, Number, Name and RevitCategory, where
                                            // the last is added as a new NamingFieldData.
                                            case "Number_Name":
                                                space.Fields[0].FieldValue = Enums.NameFields.Number;
                                                space.Fields[1].FieldValue = Enums.NameFields.Name;
                                                if (appendSpace) { space.Fields.Add(new NamingFieldData() { FieldValue = Enums.NameFields.RevitCategory }); }
                                                break;
                                        }
                                        this.General.NamingSpaces = space;
                                        break;
                                    case "Type":
                                        NamingConfiguration type = new NamingConfiguration(Enums.NamingTypes.Types);
                                        // The Type presets write Fields[2], so this path needs the
                                        // Types constructor to provide at least three fields.
                                        // Otherwise the indexer throws and the catch reports a
                                        // failed import.
                                        bool appendType = Boolean.Parse(ndName.Attributes["AppendID"].Value);
                                        switch (ndName.InnerText)
                                        {
                                            // Example: Family_Type Mark with AppendID True gives
                                            // Family, TypeMark and ElementId. With False, the
                                            // third slot keeps its constructor default.
                                            case "Family_Type Mark":
                                                type.Fields[0].FieldValue = Enums.NameFields.Family;
                                                type.Fields[1].FieldValue = Enums.NameFields.TypeMark;
                                                if (appendType) { type.Fields[2].FieldValue = Enums.NameFields.ElementId; }
                                                break;
                                            case "Family_Type_Type Mark":
                                                type.Fields[0].FieldValue = Enums.NameFields.Family;
                                                type.Fields[1].FieldValue = Enums.NameFields.Type;
                                                type.Fields[2].FieldValue = Enums.NameFields.TypeMark;
                                                if (appendType) { type.Fields.Add(new NamingFieldData() { FieldValue = Enums.NameFields.ElementId }); }
                                                break;
                                        }
                                        this.General.NamingType = type;
                                        break;
                                    case "System":
                                        // System presets follow the space pattern: SystemName
                                        // always comes first, and ElementId fills the next slot or
                                        // is appended when AppendID is True.
                                        NamingConfiguration system = new NamingConfiguration(Enums.NamingTypes.Systems);
                                        bool appendSystem = Boolean.Parse(ndName.Attributes["AppendID"].Value);
                                        switch (ndName.InnerText)
                                        {
                                            case "System Name":
                                                system.Fields[0].FieldValue = Enums.NameFields.SystemName;
                                                if (appendSystem) { system.Fields[1].FieldValue = Enums.NameFields.ElementId; }
                                                break;
                                            case "System Name_System Classification":
                                                system.Fields[0].FieldValue = Enums.NameFields.SystemName;
                                                system.Fields[1].FieldValue = Enums.NameFields.SystemClassification;
                                                if (appendSystem) { system.Fields.Add(new NamingFieldData() { FieldValue = Enums.NameFields.ElementId }); }
                                                break;
                                        }
                                        this.General.NamingSystem = system;
                                        break;
                                    case "Families":
                                        // The component scheme has no append attribute.
                                        // RevitCategory always leads and the preset picks what
                                        // follows; for example, Mark_ElementID gives
                                        // RevitCategory, Mark and ElementId.
                                        NamingConfiguration components = new NamingConfiguration(Enums.NamingTypes.Components);
                                        components.Fields[0].FieldValue = Enums.NameFields.RevitCategory;
                                        switch (ndName.InnerText)
                                        {
                                            case "Mark":
                                                components.Fields[1].FieldValue = Enums.NameFields.Mark;
                                                break;
                                            case "ElementID":
                                                components.Fields[1].FieldValue = Enums.NameFields.ElementId;
                                                break;
                                            case "Mark_ElementID":
                                                components.Fields[1].FieldValue = Enums.NameFields.Mark;
                                                components.Fields.Add(new NamingFieldData() { FieldValue = Enums.NameFields.ElementId });
                                                break;
                                        }
                                        this.General.NamingComponent = components;
                                        break;
                                    // In version 1, the list options and ComponentsInSystems sat
                                    // in the Names group and are read from there.
                                    case "ZoneLists":
                                        this.General.ListOptionZones = (Enums.ListOptions)Enum.Parse(typeof(Enums.ListOptions), ndName.InnerText);
                                        break;
                                    case "ComponentLists":
                                        this.General.ListOptionComponents = (Enums.ListOptions)Enum.Parse(typeof(Enums.ListOptions), ndName.InnerText);
                                        break;
                                    case "ComponentsInSystems":
                                        this.General.ComponentsInSystems = Boolean.Parse(ndName.InnerText);
                                        break;
                                }
                            }
                            break;
                        // Same matching and creation rules as CategorySettings in the current
                        // reader, except that OST_FabricationParts gets no special handling and
                        // goes to Enum.Parse like any other BIC name.
                        case "Spaces":
                            foreach (XmlNode ndSpace in nd.ChildNodes)
                            {
                                CategoryData.RoomOptionTypes roomOption = (CategoryData.RoomOptionTypes)Enum.Parse(typeof(CategoryData.RoomOptionTypes), ndSpace.Attributes["Value"].Value);
                                CategoryData.RoomOptionTypes defaultOption = (CategoryData.RoomOptionTypes)Enum.Parse(typeof(CategoryData.RoomOptionTypes), ndSpace.Attributes["Default"].Value);
                                CategoryData.RoomOptionTypes allMepOption = (CategoryData.RoomOptionTypes)Enum.Parse(typeof(CategoryData.RoomOptionTypes), ndSpace.Attributes["AllMEP"].Value);
                                CategoryData.RoomOptionTypes mepRunOption = (CategoryData.RoomOptionTypes)Enum.Parse(typeof(CategoryData.RoomOptionTypes), ndSpace.Attributes["MEPRun"].Value);
                                CategoryData settings = null;

                                // revit native categories were added with BIC at all categories.  Otherwise, this is for the custom settings
                                if (ndSpace.Attributes["BIC"] == null)
                                {
                                    string nm = ndSpace.Attributes["Name"].Value;
                                    settings = this.General.CategorySettings.FirstOrDefault(x => x.Name == nm);
                                    if (settings == null)
                                    {
                                        settings = new CategoryData(nm, BuiltInCategory.INVALID, defaultOption, allMepOption, mepRunOption);
                                        General.CategorySettings.Add(settings);
                                    }
                                }
                                else
                                {
                                    BuiltInCategory bic = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), ndSpace.Attributes["BIC"].Value);
                                    settings = this.General.CategorySettings.FirstOrDefault(x => x.BICValue == bic);
                                    if (settings == null)
                                    {
                                        settings = new CategoryData(string.Empty, bic, defaultOption, allMepOption, mepRunOption);
                                        General.CategorySettings.Add(settings);
                                    }
                                }
                                // settings is not null here: either the lookup found an entry, or
                                // one was just created and added.
                                settings.asRoom = (roomOption == CategoryData.RoomOptionTypes.Room);
                            }
                            break;
                        // Version 1 counterpart of CategoryParameterData. Checked parameters are
                        // listed per category and matched by BIC, then routed to the Type or
                        // Instance list by IsInstance. Unknown categories or names are skipped,
                        // and there is no fabrication redirect.
                        case "Attributes":
                            foreach (XmlNode ndAttrib in nd.ChildNodes)
                            {
                                BuiltInCategory bic = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), ndAttrib.Attributes["BIC"].Value);
                                var cpd = this.General.catData.FirstOrDefault(x => x.Cat == bic);
                                if (cpd != null)
                                {
                                    foreach (XmlElement ndParam in ndAttrib.ChildNodes)
                                    {
                                        string pName = ndParam.Attributes["Name"].Value;
                                        ParamList pl;

                                        if (bool.Parse(ndParam.Attributes["IsInstance"].Value) == false)
                                        {
                                            pl = cpd.ParamLists.FirstOrDefault(x => x.ParamType == ParamList.ParameterTypes.Type);
                                        }
                                        else
                                        {
                                            pl = cpd.ParamLists.FirstOrDefault(x => x.ParamType == ParamList.ParameterTypes.Instance);
                                        }

                                        // pl is null when the category has no list of the
                                        // requested kind. The null-conditional then makes pd null
                                        // and the parameter is ignored.
                                        var pd = pl?.Params.FirstOrDefault(x => x.ParamName == pName);

                                        if (pd != null)
                                        {
                                            pd.IsChecked = true;
                                        }
                                    }
                                }
                            }
                            break;
                        // In version 1, the bounding-box options sat under Coords; their element
                        // names match the current layout.
                        case "Coords":
                            foreach (XmlNode ndCoords in nd.ChildNodes)
                            {
                                switch (ndCoords.Name)
                                {
                                    case "FamiliesByBoundingBox":
                                        this.General.FamilyByBoundingBox = Boolean.Parse(ndCoords.InnerText);
                                        break;
                                    case "FloorsByBoundingBox":
                                        this.General.FloorsByBoundingBox = Boolean.Parse(ndCoords.InnerText);
                                        break;
                                    case "RoomsByBoundingBox":
                                        this.General.RoomsByBoundingBox = Boolean.Parse(ndCoords.InnerText);
                                        break;
                                    case "SpacesByBoundingBox":
                                        this.General.SpacesByBoundingBox = Boolean.Parse(ndCoords.InnerText);
                                        break;
                                }
                            }
                            break;
                        // In version 1, the schedule flags sat under Schedules. As in the current
                        // reader, Circuits maps to ElectricalCircuits.
                        case "Schedules":
                            foreach (XmlNode ndSchedules in nd.ChildNodes)
                            {
                                switch (ndSchedules.Name)
                                {
                                    case "Families":
                                        this.General.Families = Boolean.Parse(ndSchedules.InnerText);
                                        break;
                                    case "Doors":
                                        this.General.Doors = Boolean.Parse(ndSchedules.InnerText);
                                        break;
                                    case "Windows":
                                        this.General.Windows = Boolean.Parse(ndSchedules.InnerText);
                                        break;
                                    case "Types":
                                        this.General.Types = Boolean.Parse(ndSchedules.InnerText);
                                        break;
                                    case "Spaces":
                                        this.General.Spaces = Boolean.Parse(ndSchedules.InnerText);
                                        break;
                                    case "Rooms":
                                        this.General.Rooms = Boolean.Parse(ndSchedules.InnerText);
                                        break;
                                    case "DuctSystems":
                                        this.General.DuctSystems = Boolean.Parse(ndSchedules.InnerText);
                                        break;
                                    case "PipeSystems":
                                        this.General.PipeSystems = Boolean.Parse(ndSchedules.InnerText);
                                        break;
                                    case "Circuits":
                                        this.General.ElectricalCircuits = Boolean.Parse(ndSchedules.InnerText);
                                        break;
                                    case "SwitchSystems":
                                        this.General.SwitchSystems = Boolean.Parse(ndSchedules.InnerText);
                                        break;
                                    case "Levels":
                                        this.General.Levels = Boolean.Parse(ndSchedules.InnerText);
                                        break;
                                    case "OmniClass":
                                        this.General.OmniClass = Boolean.Parse(ndSchedules.InnerText);
                                        break;
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A version 1 failure is reported only by this message box. Nothing is logged, and
                // settings assigned before the failure stay in place.
                MessageBox.Show("Failed to import xml settings:\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Import Failed", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Maps the display strings that version 1 saved to PriorityOptions members. The match is
        /// exact and case-sensitive, and any unrecognised text, such as a differently spelt
        /// assembly code label, becomes NA, so this method never throws.
        /// </summary>
        private Enums.PriorityOptions TranslateV1Priority(string value)
        {
            switch (value)
            {
                case "Assembly Code (UniFormat)":
                    return Enums.PriorityOptions.AssemblyCode_Uniformat;
                case "OmniClass":
                    return Enums.PriorityOptions.OmniClass;
                case "n/a":
                    return Enums.PriorityOptions.NA;
                case "Keynote":
                    return Enums.PriorityOptions.Keynote;
                default:
                    return Enums.PriorityOptions.NA;
            }
        }

        /// <summary>
        /// Builds a fresh configuration of the given naming type from one naming element.
        /// UseSeparator and Separator keep the constructor's values unless the element supplies
        /// them. The constructor's default fields are cleared first, so the result holds exactly
        /// the saved fields, and a naming element with no Fields child yields an empty field list.
        /// </summary>
        private NamingConfiguration ReadNaming(XmlNode nd, Enums.NamingTypes namingType)
        {
            NamingConfiguration retVal = new NamingConfiguration(namingType);
            // After clearing, the Count test below is false for the first Fields element, so every
            // saved field is appended in file order.
            retVal.Fields.Clear();
            foreach (XmlNode ndSetting in nd.ChildNodes)
            {
                switch (ndSetting.Name)
                {
                    case "UseSeparator":
                        retVal.UseSeparator = Boolean.Parse(ndSetting.InnerText);
                        break;
                    case "SeparatorString":
                        retVal.Separator = ndSetting.InnerText;
                        break;
                    case "Fields":
                        // fieldIndex restarts at zero for each Fields element. If a second Fields
                        // element appears, it overwrites by position: a first list of three
                        // followed by a second list of two replaces entries 0 and 1 and keeps
                        // entry 2 from the first.
                        int fieldIndex = 0;
                        foreach (XmlNode ndInner in ndSetting.ChildNodes)
                        {
                            // Both attributes are required. A missing one throws a
                            // NullReferenceException, and an unknown field name makes Enum.Parse
                            // throw; either exception reaches the catch in SetFromXml.
                            Enums.NameFields field = (Enums.NameFields)Enum.Parse(typeof(Enums.NameFields), ndInner.Attributes["Value"].Value);
                            string fieldText = ndInner.Attributes["Text"].Value;

                            if (retVal.Fields.Count > fieldIndex)
                            {
                                retVal.Fields[fieldIndex].FieldValue = field;
                                retVal.Fields[fieldIndex].FieldText = fieldText;
                            }
                            else
                            {
                                retVal.Fields.Add(new NamingFieldData() { FieldValue = field, FieldText = fieldText });
                            }
                            fieldIndex++;
                        }
                        break;
                }
            }

            return retVal;
        }
        #endregion // helper methods

    }
}
