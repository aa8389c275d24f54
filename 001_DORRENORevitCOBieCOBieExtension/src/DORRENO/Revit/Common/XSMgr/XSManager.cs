/*
 * Stores string values in Revit extensible storage on one element per document: the owner family
 * in a family document, otherwise the project information element. The constructor looks up the
 * schema by GUID. If the schema is not registered, it builds the schema from the field dictionary
 * inside a transaction, and that step also attaches an entity with every field empty. getFieldData
 * and setFieldData reuse the cached schema, attach an entity first if the element has none, then
 * read or write one field. Each modifying step tries a new Transaction and, if that throws, falls
 * back to a SubTransaction, which Revit permits only inside an already open transaction.
 * StartupError makes reads return an empty string and writes return false.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace DORRENO.Revit.Common.XSMgr
{
    public class XSManager
    {
        /// <summary>
        /// Set by initializeXS when the transaction or subtransaction it opens fails to start;
        /// getFieldData and setFieldData then return early.
        /// </summary>
        private bool _startupError;
        /// <summary>
        /// Schema GUID as text; new Guid throws on a malformed string, so a bad value fails the
        /// constructor.
        /// </summary>
        private readonly string _myId;
        /// <summary>
        /// A non-empty value makes CreateSchema restrict read and write access to this vendor.
        /// </summary>
        private readonly string _vendorId;
        private readonly string _schemaName;
        private readonly string _schemaDescription;
        /// <summary>
        /// Maps field name to documentation text; every key becomes a string field of the schema
        /// and is set to empty in attachEntity.
        /// </summary>
        private readonly Dictionary<string, string> _fields;
        /// <summary>
        /// Null until initializeXS finds or builds the schema; it stays null if setup could not
        /// start a transaction.
        /// </summary>
        private Schema _schema;
        /// <summary>
        /// Setup runs immediately, so constructing an instance can modify the document by
        /// registering the schema and attaching an entity.
        /// </summary>
        public XSManager(Document doc, string myGUID, string VendorID, string schName, string schDesc, Dictionary<string, string> fields)
        {
            RevitDoc = doc;
            _myId = myGUID;
            _vendorId = VendorID;
            _schemaName = schName;
            _schemaDescription = schDesc;
            _fields = fields;
            initializeXS();
        }

        public bool StartupError {
            get { return _startupError; }
        }

        public Schema mySchema {
            get { return (_schema); }
        }

        /// <summary>
        /// Reuses a schema already registered in the Revit session under the GUID. Only when that
        /// schema is missing does it build one, first in its own Transaction and, if that throws,
        /// in a SubTransaction of the transaction already open.
        /// </summary>
        private void initializeXS()
        {
            Schema schema = Schema.Lookup(new Guid(_myId));
            if (schema == null) {
                //If the schema is not found, then register it.  Note that each add-in must
                //register its own schema correctly.
                try
                {
                    using (Transaction trans = new Transaction(RevitDoc, "Add Extensible Storage"))
                    {
                        TransactionStatus tRes = trans.Start();
                        // A start that fails without throwing is recorded rather than retried, so
                        // _schema stays null.
                        if (tRes != TransactionStatus.Started)
                        {
                            _startupError = true;
                        }
                        else
                        {
                            CreateSchema();
                            trans.Commit();
                        }
                    }
                }
                catch
                {
                    using (SubTransaction subtrans = new SubTransaction(RevitDoc))
                    {
                        TransactionStatus tRes = subtrans.Start();
                        if (tRes != TransactionStatus.Started)
                        {
                            _startupError = true;
                        }
                        else
                        {
                            CreateSchema();
                            subtrans.Commit();
                        }

                    }
                }

            // If the schema is found, then use it.
            } else
                _schema = schema;
        }

        /// <summary>
        /// Every instance method picks its storage element from this document; reassigning it does
        /// not rebuild the schema.
        /// </summary>
        public Document RevitDoc { get; set; }

        //Call this method to get the value of the field.
        public string getFieldData(string fieldName, bool attachEntityIfInvalid = true)
        {
            // After a failed setup there is no schema to query, so an empty string is returned
            // before any element is touched.
            if(StartupError)
            {
                return "";
            }
            Element storageElement = null;
            //The entity is placed on the owner family or on the project information element.
            if (RevitDoc.IsFamilyDocument)
            {
                storageElement = RevitDoc.OwnerFamily;
            }
            else
            {
                storageElement = RevitDoc.ProjectInformation;
            }
            // GetEntity returns an entity whose IsValid is false when the element holds nothing
            // for this schema.
            Entity entity = storageElement.GetEntity(_schema);
            if (!entity.IsValid())
            {
                // With attachEntityIfInvalid false, a missing entity reads as empty and the
                // document is untouched. The default attaches an all-empty entity, so even a plain
                // read can modify the document.
                if (attachEntityIfInvalid == false)
                {
                    return string.Empty;
                }
                try
                {
                    using (Transaction trans = new Transaction(RevitDoc, "Set Extensible Storage"))
                    {
                        trans.Start();
                        attachEntity();
                        trans.Commit();
                    }

                }
                catch
                {
                    using (SubTransaction subtrans = new SubTransaction(RevitDoc))
                    {
                        subtrans.Start();
                        attachEntity();
                        subtrans.Commit();
                    }

                }

                // Fetched again so the value comes from the entity now stored on the element.
                entity = storageElement.GetEntity(_schema);
            }
            // Example: right after attaching, any field from the dictionary reads as an empty
            // string until setFieldData writes it.
            return entity.Get<string>(_schema.GetField(fieldName));
        }

        //Call this method to set the value of the field
        public bool setFieldData(string fieldName, string fieldValue, string TransactionName)
        {
            // False here means setup failed; the outer catch below also returns false for any
            // exception from the attach or write steps, including the SubTransaction fallbacks.
            if(StartupError)
            {
                return false;
            }
            try
            {
                Element storageElement = null;
                if (RevitDoc.IsFamilyDocument)
                {
                    storageElement = RevitDoc.OwnerFamily;
                }
                else
                {
                    storageElement = RevitDoc.ProjectInformation;
                }
                Entity entity = storageElement.GetEntity(_schema);


                if (!entity.IsValid())
                {
                    // As in getFieldData, a SubTransaction inside the caller's open transaction
                    // attaches the entity when a transaction cannot start.
                    try
                    {
                        using (Transaction trans = new Transaction(RevitDoc, "Set Extensible Storage"))
                        {
                            trans.Start();
                            attachEntity();
                            trans.Commit();
                        }
                    }
                    catch
                    {
                        using (SubTransaction subtrans = new SubTransaction(RevitDoc))
                        {
                            subtrans.Start();
                            attachEntity();
                            subtrans.Commit();
                        }
                    }

                    entity = storageElement.GetEntity(_schema);
                }

                Field fld = _schema.GetField(fieldName);
                try
                    {
                        // TransactionName labels the change in the undo history when a new
                        // transaction opens; the SubTransaction fallback commits within the
                        // enclosing transaction instead.
                        using (Transaction trans = new Transaction(RevitDoc, TransactionName))
                        {
                            trans.Start();
                            entity.Set<string>(fld, fieldValue);
                            // The modified entity is written back to the element inside the same
                            // transaction as the Set call.
                            storageElement.SetEntity(entity);
                            trans.Commit();
                        }
                    }
                    catch
                    {
                        using (SubTransaction subtrans = new SubTransaction(RevitDoc))
                        {
                            subtrans.Start();
                            entity.Set<string>(fld, fieldValue);
                            storageElement.SetEntity(entity);
                            subtrans.Commit();
                        }

                    }

                    return true;
                }
                catch
                {
                    return false;
                }

        }

        /// <summary>
        /// A static check that never registers a schema or attaches an entity. It is true only when
        /// the schema is registered, the storage element has a valid entity, and the named field is
        /// non-empty. Example: a freshly attached entity, with all fields empty, yields false.
        /// </summary>
        public static bool DoesDocumentHaveFieldData(Document doc,string schemaId, string fieldName)
        {
            Schema schema = Schema.Lookup(new Guid(schemaId));
            if (schema != null)
            {
                Element storageElement = null;
                if (doc.IsFamilyDocument)
                {
                    storageElement = doc.OwnerFamily;
                }
                else
                {
                    storageElement = doc.ProjectInformation;
                }
                Entity entity = storageElement.GetEntity(schema);
                if (entity.IsValid())
                {
                    return string.IsNullOrEmpty(entity.Get<string>(schema.GetField(fieldName))) ? false : true;
                }
                else
                    return false;
            }
            else
                return false;
        }
       
        //Registers also our schema
        private void CreateSchema()
        {
            // Runs only inside the transaction or subtransaction opened by initializeXS, because
            // its final attachEntity call modifies the document.
            SchemaBuilder lSchemaBuilder = new SchemaBuilder(new Guid(_myId));
          
            

            // Vendor access limits reading and writing to add-ins with this vendor id; a null or
            // empty id makes the schema public.
            if (!String.IsNullOrEmpty(_vendorId))
            {
                lSchemaBuilder.SetReadAccessLevel(AccessLevel.Vendor);
                lSchemaBuilder.SetWriteAccessLevel(AccessLevel.Vendor);
                // set the vendorId for the schema.
                lSchemaBuilder.SetVendorId(_vendorId);
            } else
            {
                lSchemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                lSchemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
            }

            // set the name and documentation string.
            lSchemaBuilder.SetSchemaName(_schemaName);
            lSchemaBuilder.SetDocumentation(_schemaDescription);

            //A Schema root can have as many fields as needed
            foreach(KeyValuePair<string,string> pair in _fields)
            lSchemaBuilder.AddSimpleField(pair.Key, typeof(String)).SetDocumentation(pair.Value);

            // Register the schema object
            _schema = lSchemaBuilder.Finish();
            // Gives the storage element an entity right after registration, so later reads find a
            // valid entity with all fields empty.
            attachEntity();
        }


        //Creates new entity;  Typically done when initializing an extensible storage element
        private void attachEntity()
        {
            // Create a new Entity object, which stores our data.  Typically non-persistent until stored in data storage
            Entity entity = new Entity(_schema);

            //Decorate the Entity with Empty Strings
            foreach(KeyValuePair<string, string> pair in _fields)
            {
                // Each dictionary key is looked up in _schema, so the keys need to match the
                // registered schema's field names.
                Field fld = _schema.GetField(pair.Key);
            //Initialize our fields with empty strings
                entity.Set<string>(fld,string.Empty);
            }
            // Attach the schema (empty) entity to the owner family or the project information element
            Element storageElement = null;
            if (RevitDoc.IsFamilyDocument)
            {
                storageElement = RevitDoc.OwnerFamily;
            }
            else
            {
                storageElement = RevitDoc.ProjectInformation;
            }
            // Replaces any entity of this schema already on the element, resetting stored values
            // to empty; a transaction must be open.
            storageElement.SetEntity(entity);
        }
    }
}
