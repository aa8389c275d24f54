/*
 * Keeps a Revit document's COBie data in extensible storage and hands it out as view models. The
 * constructor builds two XSManager instances, one for contacts, settings and reference IDs and one
 * for zones. When the current schema is not yet registered, it moves data from older schemas into
 * them. It also builds the category list from an embedded resource. The contact, settings and
 * reference objects are created on the first Get call and cached in fields; GetContactVM and
 * GetRefMgr share LoadContactsAndReferences, which fills both. The static methods open fresh
 * managers on any document to clear or dump the stored XML, and report the outcome as text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using DORRENO.Revit.Common.XSMgr;
using DORRENO.Revit.COBie.COBieExtension.Contacts;
using DORRENO.Revit.COBie.COBieExtension.Settings;
using RalsaTra;
using AcCOBie;
using Microsoft.Win32;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using Autodesk.Revit.UI;
using System.ComponentModel;
using DORRENO.Revit.COBie.COBieExtension.ZoneManager;
using System.Xml.Linq;

namespace DORRENO.Revit.COBie.COBieExtension
{
    public class COBieXS
    {
        #region Fields

        /// <summary>
        /// Stays null until first loaded; it is set back to null when stored contacts fail to
        /// parse, so the next GetContactVM call tries again.
        /// </summary>
        private ContactDialogVM _contactVM;
        private WizardVM _wizard;
        private ReferenceManager _refMgr;

        #region Categories

        /// <summary>
        /// Built once in the constructor. GetCategoryValues returns this same list instance, so
        /// changes a caller makes to its entries are seen by every later caller.
        /// </summary>
        private List<CategoryCheckData> _categoryMap;

        #endregion

        #endregion

        #region Properties

        #region Managers

        /// <summary>
        /// Extensible storage manager for document
        /// </summary>
        public XSManager XSMgr { get; set; }

        /// <summary>
        /// Extensible storage manager for document zones
        /// </summary>
        public XSManager XSMgrZones { get; set; }

        #endregion

        #region Contact Properties

        /// <summary>
        /// Holds the ContactDialogVM
        /// </summary>
        public ContactDialogVM GetContactVM(ParameterMap docParameterMap)
        {
            // Nothing is loaded when storage failed to start, so the result is null unless
            // SetContactVM supplied a value.
            if (_contactVM == null && !XSMgr.StartupError)
            {
                // Fills both _refMgr and _contactVM in one pass, replacing whatever either held.
                LoadContactsAndReferences(docParameterMap);
            }
            return _contactVM;
        }
        public void SetContactVM(ContactDialogVM vm)
        {
            _contactVM = vm;
        }

        #endregion

        #region Wizard Properties

        /// <summary>
        /// Holds the WizardVM
        /// </summary>
        public WizardVM GetSettingVM(ParameterMap docParameterMap)
        {
            // Settings are read from the same XSDataName field that contacts come from; after an
            // upgrade, that field holds one COBieData document with both a ContactList and a
            // COBieSettings element.
            if (_wizard == null && !XSMgr.StartupError)
            {
                _wizard = new WizardVM();
                string wizData = XSMgr.getFieldData(SharedData.XSDataName, true);
                _wizard.Initialize(RevDoc, wizData, this, docParameterMap);
            }
            return _wizard;
        }
        public void SetSettingVM(WizardVM vm)
        {
            _wizard = vm;
        }

        #endregion

        #region Reference Properties

        /// <summary>
        /// Holds the ReferenceManager
        /// </summary>
        public ReferenceManager GetRefMgr(ParameterMap docParameterMap)
        {
            // Loading here also rebuilds _contactVM, replacing any view model set through
            // SetContactVM.
            if (_refMgr == null && !XSMgr.StartupError)
            {
                LoadContactsAndReferences(docParameterMap);
            }
            return _refMgr;
        }
        public void SetRefMgr(ReferenceManager mgr)
        {
            _refMgr = mgr;
        }

        #endregion

        #region Document

        /// <summary>
        /// Holds the current document
        /// </summary>
        public Document RevDoc
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the save path of the document
        /// </summary>
        public string DocumentPath
        {
            get
            {
                // Captured once from PathName in the constructor, so it does not follow a later
                // save to a new location.
                return _docPath;
            }
        }
        
        /// <summary>
        /// Gets the title of the document
        /// </summary>
        public string DocumentTitle
        {
            get
            {
                // Any exception thrown while reading the title yields an empty string instead.
                try
                {
                    return RevDoc.Title;
                }
                catch
                {
                    return String.Empty;
                }
            }
        }
        private string _docPath = String.Empty;

        #endregion
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor for COBieXS: Initializes property values, extensible storage schemas, and storage managers
        /// </summary>
        /// <param name="myDoc">The document for which the object is created</param>
        public COBieXS(Document myDoc)
        {
            //Properties
            RevDoc = myDoc;
            _docPath = RevDoc.PathName;

            #region Storage Managers

            // This is looked up before the managers are constructed, so it records whether the
            // current schema existed beforehand. Migration from older schemas runs only when it
            // did not.
            bool needsUpdate = (Schema.Lookup(new Guid(SharedData.XSID)) == null);
            XSMgr = new XSManager(myDoc, SharedData.XSID, SharedData.XSVendor, SharedData.XSName, 
                SharedData.XSDesc, SharedData.GetFields());
            XSMgrZones = new XSManager(myDoc, SharedData.XSIDZones, SharedData.XSVendor, SharedData.XSNameZones,
                SharedData.XSDescZones, SharedData.GetFieldsZones());
            if(needsUpdate)
            {
                // UpgradeOld writes through both XSMgr and XSMgrZones, so it must run after both
                // are assigned.
                UpgradeOld(myDoc);
            }
            // A startup failure is only reported here; construction continues, and the Get methods
            // then return null.
            if (XSMgr.StartupError || XSMgrZones.StartupError)
            {
                TaskDialog.Show("Error", "Failed to start extensible storage; contacts, settings, Parameter Mapping, and zones may not function properly.");
            }
            #endregion

            #region Categories

            _categoryMap = new List<CategoryCheckData>();
            // Each resource line is taken as a BuiltInCategory enum name.
            foreach (string s in SharedData.GetValuesFromEmbeddedText("DORRENO.Revit.COBie.COBieExtension.Resources.BaseCategories.txt"))
            {
                try
                {
                    if (s == "OST_FabricationParts") continue;
                    // Enum.Parse throws on an unknown name, and a category the document lacks
                    // fails when its Name is read; the catch below drops that entry in both cases.
                    BuiltInCategory bic = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), s);
                    Category cat = myDoc.Settings.Categories.get_Item(bic);
                    CategoryCheckData ccd = new CategoryCheckData(bic, 
                        (cat.Parent == null ? cat.Name: cat.Parent.Name + " » " + cat.Name), false);
                    _categoryMap.Add(ccd);
                }
                catch
                {
                    //do not add
                }
            }

            #endregion
        }



        #endregion

        #region Methods

        #region Zones

        /// <summary>
        /// Returns null on success, or the Exception instead of throwing it. Zones are appended to
        /// vm.Zones without clearing it first, and each space is resolved by ID against
        /// vm.AllSpaces, so AllSpaces must be filled before this is called.
        /// </summary>
        public Exception GetZones(ZoneManagerVM vm, Document revDoc)
        {
            if (XSMgrZones == null || XSMgrZones.StartupError)
            {
                return new Exception("Failed to start extensible storage; zone manager may not function properly.");
            }
            // Repoints the shared zone manager at the given document and checks StartupError
            // again. The manager stays pointed at revDoc afterwards, so a later SaveZones writes
            // to that document.
            if (XSMgrZones.RevitDoc != revDoc)
            {
                XSMgrZones.RevitDoc = revDoc;
                if (XSMgrZones.StartupError)
                {
                    return new Exception("Failed to start extensible storage; zone manager may not function properly.");
                }
            }
            // The second argument is true only for documents that are not linked.
            string zones = XSMgrZones.getFieldData(SharedData.XSZoneName, !revDoc.IsLinked);
            if (!string.IsNullOrEmpty(zones))
            {
                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.LoadXml(zones);
                    // ID and ExternalID are optional, but a missing Category, Description,
                    // CreatedBy or CreatedOn attribute throws. That ends the load, and the zones
                    // added before it stay in vm.Zones.
                    foreach (XmlNode nd in doc.GetElementsByTagName("Zone"))
                    {
                        ZoneData zone = new ZoneData(
                            nd.Attributes["Name"].Value,
                            (nd.Attributes["ID"]==null?string.Empty:nd.Attributes["ID"].Value));
                        if (nd.Attributes["ExternalID"] != null)
                        {
                            zone.ExternalID = nd.Attributes["ExternalID"].Value;
                        }
                        zone.Category = nd.Attributes["Category"].Value;
                        zone.Description = nd.Attributes["Description"].Value;
                        zone.CreatedBy = nd.Attributes["CreatedBy"].Value;
                        zone.CreatedOn = nd.Attributes["CreatedOn"].Value;
                        // Every child node is read for an ID attribute. A child whose ID matches
                        // no space in AllSpaces is skipped without error.
                        foreach (XmlNode ndSpace in nd.ChildNodes)
                        {
                            SpaceData space = vm.AllSpaces.Where(x => x.ID == ndSpace.Attributes["ID"].Value).FirstOrDefault();
                            if (space != null)
                            {
                                zone.Spaces.Add(space);
                            }
                        }
                        vm.Zones.Add(zone);
                    }
                }
                catch (Exception ex)
                {
                    return ex;
                }
            }
            return null;
        }
        /// <summary>
        /// The caller must build vm.TempSaveData before calling. Its XML replaces the whole zone
        /// field in whichever document the zone manager currently points at.
        /// </summary>
        public Exception SaveZones(ZoneManagerVM vm)
        {
            if (XSMgrZones == null || XSMgrZones.StartupError)
            {
                return new Exception("Failed to start extensible storage; zone manager may not function properly.");
            }
            if (XSMgrZones.setFieldData(SharedData.XSZoneName, vm.TempSaveData.OuterXml, "Save Zones"))
            {
                return null;
            }
            else
            {
                return new Exception("Failed to store zones in extensible storage.");
            }
        }

        #endregion

        public List<CategoryCheckData> GetCategoryValues()
        {
            return _categoryMap;
        }
        /// <summary>
        /// Writes an empty string into the contact-ID, settings and zone fields. Each write is
        /// tried separately, so one failure does not stop the others, and every outcome is added to
        /// the returned text as one CRLF-ended line.
        /// </summary>
        public static string ClearStorage(Document myDoc)
        {
            // The stored entities hang off ProjectInformation (UpgradeOld reads them from there),
            // so without it there is nothing to clear.
            if (myDoc.ProjectInformation == null)
            {
                return "Project Information is null, No COBie data exists";
            }
            string result = string.Empty;
            //ContactId set
            XSManager xsmgr = new XSManager(myDoc, SharedData.XSID, SharedData.XSVendor, SharedData.XSName,
                SharedData.XSDesc, SharedData.GetFields());
            if (xsmgr.StartupError)
            {
                result += "Error starting main XS Manager, could not clear data\r\n";
            }
            else
            {
                try
                {
                    result += xsmgr.setFieldData(SharedData.XSContactIDsName, string.Empty, "Reset Contact Id's") ? "Successfully reset contact id's\r\n" : "Failed to reset contact id's\r\n";
                }
                catch (Exception e)
                {
                    result += "Failed to reset contact id's: " + e.ToString() + "\r\n";
                }
                try
                {
                    result += xsmgr.setFieldData(SharedData.XSDataName, string.Empty, "Reset Settings and Contacts") ? "Successfully reset settings and contacts\r\n" : "Failed to reset settings and contacts\r\n";
                }
                catch (Exception e)
                {
                    result += "Failed to reset settings and contacts: " + e.ToString() + "\r\n";
                }
            }

            XSManager xsmgrZones = new XSManager(myDoc, SharedData.XSIDZones, SharedData.XSVendor, SharedData.XSNameZones,
                SharedData.XSDescZones, SharedData.GetFieldsZones());
            if (xsmgrZones.StartupError)
            {
                result += "Error starting zones manager, could not clear data\r\n";
            }
            else
            {
                //Zones
                try
                {
                    result += xsmgrZones.setFieldData(SharedData.XSZoneName, string.Empty, "Reset Zones") ? "Successfully reset zones\r\n" : "Failed to reset zones\r\n";
                }
                catch (Exception e)
                {
                    result += "Failed to reset zones: " + e.ToString() + "\r\n";
                }
            }

            return result;
        }
        /// <summary>
        /// Returns as soon as the read succeeds; result collects only error text.
        /// </summary>
        public static string GetRawSettings(Document myDoc)
        {
            if (myDoc.ProjectInformation == null)
            {
                return "Project Information is null, No COBie data exists";
            }
            string result = string.Empty;
            XSManager xsmgr = new XSManager(myDoc, SharedData.XSID, SharedData.XSVendor, SharedData.XSName,
                SharedData.XSDesc, SharedData.GetFields());
            if (xsmgr.StartupError)
            {
                result += "Error starting main XS Manager, could not get data\r\n";
            }
            else
            {
                try
                {
                    string cobieData = xsmgr.getFieldData(SharedData.XSDataName, true);
                    if (!string.IsNullOrEmpty(cobieData))
                    {
                        try
                        {
                            // Well-formed XML is re-indented for display, e.g. "<a><b/></a>"
                            // becomes "<a>", "  <b />" and "</a>" on separate lines. Text that
                            // fails to parse is returned as stored.
                            cobieData = System.Xml.Linq.XDocument.Parse(cobieData).ToString();
                        }
                        catch
                        {
                            //do nothing
                        }
                    }
                    return "Raw Data:\r\n\r\n" + cobieData;
                }
                catch (Exception e)
                {
                    result += "Failed to read settings and contacts:\r\n\r\n" + e.ToString() + "\r\n";
                }
            }

            return result;
        }
        /// <summary>
        /// Does the same as GetRawSettings, but for the reference-ID field.
        /// </summary>
        public static string GetRawReferences(Document myDoc)
        {
            if (myDoc.ProjectInformation == null)
            {
                return "Project Information is null, No COBie data exists";
            }
            string result = string.Empty;
            //ContactId set
            XSManager xsmgr = new XSManager(myDoc, SharedData.XSID, SharedData.XSVendor, SharedData.XSName,
                SharedData.XSDesc, SharedData.GetFields());
            if (xsmgr.StartupError)
            {
                result += "Error starting main XS Manager, could not get data\r\n";
            }
            else
            {
                try
                {
                    string refData = xsmgr.getFieldData(SharedData.XSContactIDsName, true);
                    if (!string.IsNullOrEmpty(refData))
                    {
                        try
                        {
                            refData = System.Xml.Linq.XDocument.Parse(refData).ToString();
                        }
                        catch
                        {
                            //do nothing
                        }
                    }
                    return "Raw Data:\r\n\r\n" + refData;
                }
                catch (Exception e)
                {
                    result += "Failed to read contact id's:\r\n\r\n" + e.ToString() + "\r\n";
                }
            }

            return result;
        }
        /// <summary>
        /// Does the same as GetRawSettings, but for the zone field, read through a fresh zone
        /// manager.
        /// </summary>
        public static string GetRawZones(Document myDoc)
        {
            if (myDoc.ProjectInformation == null)
            {
                return "Project Information is null, No COBie data exists";
            }
            string result = string.Empty;
            XSManager xsmgrZones = new XSManager(myDoc, SharedData.XSIDZones, SharedData.XSVendor, SharedData.XSNameZones,
                SharedData.XSDescZones, SharedData.GetFieldsZones());
            if (xsmgrZones.StartupError)
            {
                result += "Error starting Zones XS Manager, could not get data\r\n";
            }
            else
            {
                //Zones
                try
                {
                    string rawData = xsmgrZones.getFieldData(SharedData.XSZoneName, true);
                    if (!string.IsNullOrEmpty(rawData))
                    {
                        try
                        {
                            rawData = System.Xml.Linq.XDocument.Parse(rawData).ToString();
                        }
                        catch
                        {
                            //Do nothing
                        }
                    }
                    return "Raw Data:\r\n\r\n" + rawData;                    
                }
                catch (Exception e)
                {
                    result += "Failed to read zones:\r\n\r\n" + e.ToString() + "\r\n";
                }
            }
            return result;
        }
        /// <summary>
        /// Old main data is moved by copying IDList unchanged into the reference field. The
        /// Contacts and Settings fields are merged into one COBieData document with Version 2.0 and
        /// written to the settings field. The old zone field is copied as is.
        /// </summary>
        private void UpgradeOld(Document myDoc)
        {
            ProjectInfo proj = myDoc.ProjectInformation;
            Schema oldSchema = Schema.Lookup(new Guid("b17817ab-bebb-4b67-a256-2c5534eaa86c"));
            if (oldSchema == null)
            {
                // The two older schema IDs are tried in this order, and only the first one found
                // is migrated.
                oldSchema = Schema.Lookup(new Guid("9de4afdf-2410-4a07-bb5a-31533f8536e8"));
            }
            if (oldSchema != null && XSMgr != null && !XSMgr.StartupError)
            {
                Entity oldData = proj.GetEntity(oldSchema);
                if (oldData.IsValid())
                {
                    string conData = oldData.Get<string>(oldSchema.GetField("Contacts"));
                    string refData = oldData.Get<string>(oldSchema.GetField("IDList"));
                    string setData = oldData.Get<string>(oldSchema.GetField("Settings"));
                    XmlDocument docBase = new XmlDocument();
                    XmlDeclaration xmldecl = docBase.CreateXmlDeclaration("1.0", "UTF-8", "yes");
                    docBase.AppendChild(xmldecl);
                    XmlNode parentNode = docBase.CreateElement("COBieData");
                    XmlAttribute vers = docBase.CreateAttribute("Version");
                    vers.Value = "2.0";
                    parentNode.Attributes.Append(vers);
                    XmlDocument contactsDoc = new XmlDocument();
                    // A parse or import failure is swallowed, so that section is simply left out
                    // of the merged document.
                    try
                    {
                        contactsDoc.LoadXml(conData);
                        XmlNode node = contactsDoc.GetElementsByTagName("ContactList")[0];
                        XmlNode impNode = docBase.ImportNode(node, true);
                        parentNode.AppendChild(impNode);
                    }
                    catch
                    {
                        //do nothing
                    }
                    XmlDocument settingsDoc = new XmlDocument();
                    try
                    {
                        settingsDoc.LoadXml(setData);
                        XmlNode node = settingsDoc.GetElementsByTagName("COBieSettings")[0];
                        XmlNode impNode = docBase.ImportNode(node, true);
                        parentNode.AppendChild(impNode);
                    }
                    catch
                    {
                        //do nothing
                    }
                    // The root is attached only after its children, so it follows the XML
                    // declaration.
                    docBase.AppendChild(parentNode);

                    bool upgraded = XSMgr.setFieldData(SharedData.XSContactIDsName, refData, "Upgrade References");
                    // The &= keeps upgraded false if either write failed, so the old schema is
                    // kept unless both copies landed.
                    upgraded &= XSMgr.setFieldData(SharedData.XSDataName, docBase.OuterXml, "Upgrade Settings and Contacts");
                    try
                    {
                        // Erasing runs in its own transaction; any exception is swallowed, and the
                        // old schema then stays in the document.
                        using (Transaction t = new Transaction(myDoc, "Delete Old COBie XS"))
                        {
                            t.Start();
                            // The old data is erased only once the new storage holds it.
                            if (upgraded) Schema.EraseSchemaAndAllEntities(oldSchema, true);
                            t.Commit();
                        }
                    }
                    catch
                    {
                        //do nothing
                    }
                }
            }
            Schema oldZoneSchema = Schema.Lookup(new Guid("aeccc270-1699-451a-a27f-ba7d9ddaa207"));
            if (oldZoneSchema != null && XSMgrZones != null && !XSMgrZones.StartupError)
            {
                Entity oldData = proj.GetEntity(oldZoneSchema);
                // Starts true, so an old zone schema with no valid entity on the project
                // information is erased without copying anything.
                bool zonesUpgraded = true;
                if (oldData.IsValid())
                {
                    string zoneData = oldData.Get<string>(oldZoneSchema.GetField("Zones"));
                    zonesUpgraded = XSMgrZones.setFieldData(SharedData.XSZoneName, zoneData, "Upgrade Zones");
                }
                try
                {
                    using (Transaction t = new Transaction(myDoc, "Delete Old COBie XS"))
                    {
                        t.Start();
                        if (zonesUpgraded) Schema.EraseSchemaAndAllEntities(oldZoneSchema, true);
                        t.Commit();
                    }
                }
                catch
                {
                    //do nothing
                }
            }

        }
        /// <summary>
        /// The reference manager is built first because every loaded contact subscribes to it.
        /// Contacts from the toolkit parameter are imported only when the parameter map uses the
        /// Toolkit system. Otherwise, or when there is nothing to import, contacts and settings
        /// come from the XSDataName field. Last, the default creator is set from the current Revit
        /// user's reference.
        /// </summary>
        private void LoadContactsAndReferences(ParameterMap docParameterMap)
        {
            bool hasToolkitData = false;
            #region Reference Id's

            string refData = XSMgr.getFieldData(SharedData.XSContactIDsName, true);
            // Keyed to the current Revit username, the same name used below to find the default
            // creator.
            _refMgr = new ReferenceManager(refData, RevDoc.Application.Username);

            #endregion

            #region Toolkit Contacts

            if (docParameterMap.System == ParameterMap.ParameterSystems.Toolkit)
            {
                // The stored value is Base64 text; it decodes to 4 bytes followed by the
                // serialized StoredCOBieContacts.
                Parameter param = RevDoc.ProjectInformation.LookupParameter("AcCOBie_StoredCOBieContacts");
                if (param != null)
                {
                    try
                    {
                        string data = param.AsString();
                        if (!string.IsNullOrEmpty(data))
                        {
                            BinaryFormatter serializer = new BinaryFormatter();
                            serializer.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                            serializer.Binder = new SimpleSerializationBinder();
                            byte[] bytes = Convert.FromBase64String(data);
                            int length = BitConverter.ToInt32(bytes, 0);
                            // The stream skips the first 4 bytes, so position 0 is byte 4 of the
                            // array; a 104-byte array gives a 100-byte stream.
                            MemoryStream ms = new MemoryStream(bytes, 4, bytes.Length - 4);
                            ms.Position = 0;
                            StoredCOBieContacts scc = (StoredCOBieContacts)serializer.Deserialize(ms);
                            hasToolkitData = true;
                            _contactVM = new ContactDialogVM();
                            // A placeholder contact goes in first, and every imported contact uses
                            // its email as the creator.
                            Contact tempCon = new Contact("toolkit@upgrade", "toolkit@upgrade",
                                "<Unknown>", "<Unknown>", DateTime.Now,
                                "", "", "", "", "", "", "", "", "", "", "", "");
                            _contactVM.Contacts.Add(tempCon);

                            foreach (KeyValuePair<string, COBieContact> kvp in scc.DictContacts)
                            {
                                COBieContact con = kvp.Value;
                                Contact ct = new Contact("toolkit@upgrade", con.Email, con.Company, con.Phone, DateTime.Now, 
                                    con.GivenName, con.FamilyName, 
                                    con.Department, con.OrganizationCode, con.Street, 
                                    con.PostalBox, con.Town, con.StateRegion, 
                                    con.PostalCode, con.Country, string.Empty, 
                                    con.Category);
                                _contactVM.Contacts.Add(ct);
                            }
                            SharedData.SaveData();
                            foreach(Contact ct in _contactVM.Contacts)
                            {
                                ct.SetupRefMgrSubscription(_refMgr);
                            }

                            // Clearing the parameter once the import succeeds means the next load
                            // reads stored contacts instead of importing these again.
                            using (Transaction t = new Transaction(RevDoc, "Remove toolkit contacts"))
                            {
                                t.Start();
                                param.Set(string.Empty);
                                t.Commit();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // If the failure comes after hasToolkitData is set, the partly filled
                        // toolkit contacts are kept and the stored contacts are not read.
                        TaskDialog td = new TaskDialog("Upgrade Failed");
                        td.MainInstruction = "Failed to upgrade toolkit contacts.";
                        td.ExpandedContent = ex.ToString();
                        td.Show();
                    }
                }
            }

            #endregion

            // Stored contacts are read only when nothing came from the toolkit parameter.
            if (!hasToolkitData)
            {
                #region Contacts and Settings

                string wizData = XSMgr.getFieldData(SharedData.XSDataName, true);
                _contactVM = new ContactDialogVM(wizData, _refMgr);


                if (_contactVM.LoadError == null)
                {
                    foreach (Contact ct in _contactVM.Contacts)
                    {
                        ct.SetupRefMgrSubscription(_refMgr);
                    }
                }
                else
                {
                    // On a read error _contactVM is cleared and the method returns before the
                    // default creator is set; _refMgr keeps its new value.
                    TaskDialog td = new TaskDialog("Error");
                    td.MainInstruction = "Error reading contacts";
                    td.MainContent = "Failed to read contacts from extensible storage.  Please contact program creators for support.";
                    td.ExpandedContent = _contactVM.LoadError.ToString();
                    td.Show();
                    _contactVM = null;
                    return;
                }

                #endregion
            }


            // The default creator is the contact email the reference manager maps to the current
            // Revit username; it is left unset if reference data failed to load.
            if (_refMgr.LoadException == null)
            {
                ContactReference reference = _refMgr.GetReference(RevDoc.Application.Username);
                if (reference != null)
                {
                    _contactVM.DefaultCreator = reference.ContactEmail;
                }
            }

        }
        #endregion
    }
}
