/*
 * Holds the list of Revit-user-to-contact-email references, loads it from an XML string and writes
 * it back out as an XML document.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;

namespace DORRENO.Revit.COBie.COBieExtension.Contacts
{
    public class ReferenceManager
    {
        public ObservableCollection <ContactReference> AllReferences { get; set; }
        public string RevitUserName { get; }
        public Exception LoadException { get; set; }

        /// <summary>
        /// revID is kept as the current Revit user name; an empty or null xmlRefs leaves the list
        /// empty.
        /// </summary>
        public ReferenceManager(string xmlRefs, string revID)
        {
            RevitUserName = revID;
            AllReferences = new ObservableCollection<ContactReference>();

            if (!string.IsNullOrEmpty(xmlRefs))
            {
                XmlDocument idlist = new XmlDocument();
                // Without a resolver, LoadXml does not fetch external DTDs or entities.
                idlist.XmlResolver = null;
                try
                {
                    idlist.LoadXml(xmlRefs);
                    // Matching elements are found at any depth, so the root element's name is not
                    // checked.
                    XmlNodeList idnl = idlist.GetElementsByTagName("ContactReference");
                    foreach (XmlNode n in idnl)
                    {
                        // A missing attribute throws and is caught below, and references added
                        // before that point stay in the list.
                        AllReferences.Add(new ContactReference(n.Attributes["RevitID"].Value, n.Attributes["Email"].Value));
                    }
                }
                catch (Exception error)
                {
                    // The error is stored rather than thrown, so the caller has to check
                    // LoadException to detect a failed load.
                    LoadException = error;
                }
            }
        }

        public ContactReference GetReference(string revId)
        {
            // Returns the first match only, because nothing here prevents duplicate RevitIDs.
            return AllReferences.FirstOrDefault(x => x.RevitID == revId);
        }

        public XmlDocument GetXml()
        {
            XmlDocument idDoc = new XmlDocument();
            XmlDeclaration xDec = idDoc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            idDoc.AppendChild(xDec);
            XmlElement parentEl = idDoc.CreateElement("ContactReferences");

            foreach (ContactReference item in AllReferences)
            {
                XmlElement child = idDoc.CreateElement("ContactReference");

                SharedData.AddXmlAttribute(child, "RevitID", item.RevitID);
                SharedData.AddXmlAttribute(child, "Email", item.ContactEmail);

                parentEl.AppendChild(child);
            }

            // The root element is appended after the declaration, once all children are built.
            idDoc.AppendChild(parentEl);

            return idDoc;
        }
    }
}
