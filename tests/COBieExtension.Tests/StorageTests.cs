// Stored data of a document: contacts and references, zones, the stored-data tools, the upgrade of
// data kept under the old schemas, and the extensible storage manager beneath them.
// Not tested here: reading the toolkit's contacts (COBieXS.LoadContactsAndReferences with a
// Toolkit parameter map) deserializes them with BinaryFormatter, which .NET 10 lacks; and
// SharedData.SaveData, ContactDialogVM.GetXmlNode and the StoredDataCommand itself read SharedData's
// static fields (a WPF control), so their steps are done by hand in the format they write.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using DORRENO.Revit.Common.XSMgr;
using DORRENO.Revit.COBie.COBieExtension;
using DORRENO.Revit.COBie.COBieExtension.Contacts;
using DORRENO.Revit.COBie.COBieExtension.ZoneManager;
using Xunit;

namespace COBieExtension.Tests
{
	[Collection("Revit")]
	public class StorageTests
	{
		private static Document NewDoc(string user = "bob")
		{
			var doc = new Document(new Application { Username = user }, "T", "C:\\p\\t.rvt");
			doc.AddElement(new ProjectInfo { Name = "P" });
			return doc;
		}

		/// <summary>A contact node in the form ContactDialogVM.GetXmlNode writes.</summary>
		private static XmlElement ContactNode(XmlDocument x, Guid id, string email, string company, string reference = null)
		{
			XmlElement c = x.CreateElement("Contact");
			SharedData.AddXmlAttribute(c, "ID", id.ToString());
			SharedData.AddXmlChild(c, nameof(ContactField.FieldType.CreatedBy), email);
			SharedData.AddXmlChild(c, nameof(ContactField.FieldType.CreatedOn), "2024-01-02 03:04:05");
			SharedData.AddXmlChild(c, nameof(ContactField.FieldType.Email), email);
			SharedData.AddXmlChild(c, nameof(ContactField.FieldType.Company), company);
			if (reference != null) SharedData.AddXmlChild(c, "Reference", reference);
			return c;
		}

		/// <summary>The COBieData document SharedData.SaveData stores, holding these contacts.</summary>
		private static string ContactData(params Func<XmlDocument, XmlElement>[] contacts)
		{
			XmlDocument save = SharedData.GetSaveData(null, null, null);
			XmlElement list = save.CreateElement("ContactList");
			foreach (var c in contacts) list.AppendChild(c(save));
			save.DocumentElement.AppendChild(list);
			return save.OuterXml;
		}

		private static string References(params (string user, string email)[] refs)
		{
			var mgr = new ReferenceManager(null, "x");
			foreach (var r in refs) mgr.AllReferences.Add(new ContactReference(r.user, r.email));
			return mgr.GetXml().OuterXml;
		}

		[Fact]
		public void StoredContactsAndReferences_LoadThroughCOBieXS()
		{
			Document doc = NewDoc("bob");
			var xs = new COBieXS(doc);
			var pm = new ParameterMap(doc, xs);
			Guid idA = Guid.NewGuid();
			xs.XSMgr.setFieldData("IDList", References(("bob", "a@x.com")), "t");
			xs.XSMgr.setFieldData("COBieDataStore", ContactData(
				x => ContactNode(x, idA, "a@x.com", "A Co"),
				x => ContactNode(x, Guid.NewGuid(), "c@x.com", "C Co", "carol")), "t");

			ContactDialogVM vm = xs.GetContactVM(pm);
			ReferenceManager refs = xs.GetRefMgr(pm);

			Assert.Null(vm.LoadError);
			Assert.Equal(new[] { "a@x.com", "c@x.com" }, vm.Contacts.Select(c => c.EmailText));
			Assert.Equal(idA, vm.Contacts[0].ID);
			Assert.Equal("A Co", vm.Contacts[0].Company.Value);
			// The stored list plus the reference a contact carries; the user's claim is the default creator.
			Assert.Equal(new[] { "bob:a@x.com", "carol:c@x.com" }, refs.AllReferences.Select(r => r.RevitID + ":" + r.ContactEmail));
			Assert.Equal("a@x.com", vm.DefaultCreator);
			Assert.Same(vm, xs.GetContactVM(pm));

			// A loaded contact tells bound views of an email edit; a reload from a file that
			// lacks one of its fields keeps that field.
			Contact a = vm.Contacts[0];
			var changed = new List<string>();
			a.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
			a.Email.Value = "a2@x.com";
			Assert.Contains(nameof(Contact.EmailText), changed);
			var file = new XmlDocument();
			file.LoadXml("<Contact><Email>a3@x.com</Email><Company>New Co</Company></Contact>");
			a.CloneFromExisting(new Contact(file.DocumentElement, null));
			Assert.Equal(new[] { "a3@x.com", "New Co", "a@x.com" }, new[] { a.EmailText, a.Company.Value, a.Creator.Value });
		}

		[Fact]
		public void UnreadableStoredReferencesOrContacts_AreReported()
		{
			Document doc = NewDoc("bob");
			var xs = new COBieXS(doc);
			var pm = new ParameterMap(doc, xs);
			xs.XSMgr.setFieldData("IDList", "<ContactReferences>", "t");
			xs.XSMgr.setFieldData("COBieDataStore", ContactData(x => ContactNode(x, Guid.NewGuid(), "a@x.com", "A", "bob")), "t");

			// Contacts still load, but no reference is taken from them and no default creator is set.
			ContactDialogVM vm = xs.GetContactVM(pm);
			Assert.NotNull(xs.GetRefMgr(pm).LoadException);
			Assert.Single(vm.Contacts);
			Assert.Empty(xs.GetRefMgr(pm).AllReferences);
			Assert.Null(vm.DefaultCreator);

			// Contacts that do not parse: the error dialog, and no view model.
			Document doc2 = NewDoc("bob");
			var xs2 = new COBieXS(doc2);
			xs2.XSMgr.setFieldData("COBieDataStore", "<COBieData><ContactList><Contact ID=\"x\"/></ContactList></COBieData>", "t");
			Assert.Null(xs2.GetContactVM(new ParameterMap(doc2, xs2)));
			Assert.Equal("Error reading contacts", TaskDialog.LastShown.MainInstruction);
			Assert.Contains(nameof(FormatException), TaskDialog.LastShown.ExpandedContent);
		}

		[Fact]
		public void SavedZones_ComeBackWithTheirSpaces()
		{
			Document doc = NewDoc();
			Level lvl = doc.AddElement(new Level { Name = "L1", Elevation = 0 });
			Room r1 = doc.AddElement(new Room { Name = "R1", Number = "1", LevelId = lvl.Id });
			Room r2 = doc.AddElement(new Room { Name = "R2", Number = "2", LevelId = lvl.Id });
			Space s1 = doc.AddElement(new Space { Name = "S1", Number = "3", LevelId = lvl.Id });
			var xs = new COBieXS(doc);

			// As the zone manager window makes zones and assigns spaces, then saves.
			var vm = new ZoneManagerVM(doc, xs);
			var z1 = new ZoneData("Zone 1", "") { CreatedBy = "a@x.com", CreatedOn = "2024-01-02T03:04:05", Category = "Circulation", Description = "D1", ExternalID = "EXT" };
			var z2 = new ZoneData("Zone 2", "");
			vm.Zones.Add(z1);
			vm.Zones.Add(z2);
			foreach (SpaceData s in vm.AllSpaces.Where(s => s.ID != r2.UniqueId)) z1.Spaces.Add(s);
			vm.SaveTempData();
			Assert.Null(xs.SaveZones(vm));

			// A room deleted since is dropped from its zone.
			using (var t = new Transaction(doc, "d")) { t.Start(); doc.Delete(r1.Id); t.Commit(); }
			var back = new ZoneManagerVM(doc, new COBieXS(doc));

			Assert.Equal(new[] { "Zone 1", "Zone 2" }, back.Zones.Select(z => z.Name));
			ZoneData b1 = back.Zones[0];
			Assert.Equal(new[] { z1.ID, z1.ExternalID, z1.Category, z1.Description, z1.CreatedBy, z1.CreatedOn },
				new[] { b1.ID, b1.ExternalID, b1.Category, b1.Description, b1.CreatedBy, b1.CreatedOn });
			Assert.Equal(z2.ID, back.Zones[1].ID);
			Assert.Equal(new[] { s1.UniqueId }, b1.Spaces.Select(s => s.ID));
			Assert.Same(back.AllSpaces.Single(s => s.ID == s1.UniqueId), b1.Spaces[0]);
			Assert.Empty(back.Zones[1].Spaces);
			Assert.False(back.Dirty);

			// The host's storage reads a linked document's zones (as the export does) without attaching to it.
			Document linked = NewDoc();
			new COBieXS(linked).XSMgrZones.setFieldData("Zones", "<Zones><Zone Name=\"LZ\" ID=\"9\" Category=\"\" Description=\"\" CreatedBy=\"\" CreatedOn=\"\" /></Zones>", "t");
			Document bare = NewDoc();
			doc.AddElement(new RevitLinkInstance(linked));
			doc.AddElement(new RevitLinkInstance(bare));
			Assert.Equal(new[] { "LZ" }, new ZoneManagerVM(linked, xs).Zones.Select(z => z.Name));
			Assert.Empty(new ZoneManagerVM(bare, xs).Zones);
			Assert.False(bare.ProjectInformation.GetEntity(xs.XSMgrZones.mySchema).IsValid());
		}

		[Fact]
		public void StoredDataTools_ShowAndClearWhatIsStored()
		{
			Document doc = NewDoc();
			var xs = new COBieXS(doc);
			string settings = ContactData(x => ContactNode(x, Guid.NewGuid(), "a@x.com", "A"));
			string refs = References(("bob", "a@x.com"));
			const string zones = "<Zones><Zone Name=\"Z\" /></Zones>";
			xs.XSMgr.setFieldData("COBieDataStore", settings, "t");
			xs.XSMgr.setFieldData("IDList", refs, "t");
			xs.XSMgrZones.setFieldData("Zones", zones, "t");

			Assert.Equal("Raw Data:\r\n\r\n" + XDocument.Parse(settings), COBieXS.GetRawSettings(doc));
			Assert.Equal("Raw Data:\r\n\r\n" + XDocument.Parse(refs), COBieXS.GetRawReferences(doc));
			Assert.Equal("Raw Data:\r\n\r\n" + XDocument.Parse(zones), COBieXS.GetRawZones(doc));

			string result = COBieXS.ClearStorage(doc);
			Assert.DoesNotContain("Fail", result);
			Assert.DoesNotContain("Error", result);
			foreach (var f in new[] { (SharedData.XSID, "COBieDataStore"), (SharedData.XSID, "IDList"), (SharedData.XSIDZones, "Zones") })
				Assert.False(XSManager.DoesDocumentHaveFieldData(doc, f.Item1, f.Item2), f.Item2);
			Assert.Equal("Raw Data:\r\n\r\n", COBieXS.GetRawZones(doc));

			// A document without project information holds no data.
			var bare = new Document(new Application(), "B");
			foreach (Func<Document, string> tool in new Func<Document, string>[] { COBieXS.ClearStorage, COBieXS.GetRawSettings, COBieXS.GetRawReferences, COBieXS.GetRawZones })
				Assert.Equal("Project Information is null, No COBie data exists", tool(bare));
		}

		[Fact]
		public void DataUnderTheOldSchemas_MovesToTheNewStore()
		{
			foreach (string id in new[] { SharedData.XSID, SharedData.XSIDZones })
				if (Schema.Lookup(new Guid(id)) != null) Schema.EraseSchemaAndAllEntities(Schema.Lookup(new Guid(id)), true);
			Document doc = NewDoc("bob");
			string contacts = ContactData(x => ContactNode(x, Guid.NewGuid(), "a@x.com", "A"));
			const string settings = "<COBieSettings SettingsVersion=\"2.0\"><IDType>RevitId</IDType></COBieSettings>";
			string refs = References(("bob", "a@x.com"));
			const string zones = "<Zones><Zone Name=\"Z\" /></Zones>";
			Schema oldMain = OldSchema("9de4afdf-2410-4a07-bb5a-31533f8536e8", doc, ("Contacts", contacts), ("IDList", refs), ("Settings", settings));
			Schema oldZones = OldSchema("aeccc270-1699-451a-a27f-ba7d9ddaa207", doc, ("Zones", zones));

			var xs = new COBieXS(doc);

			Assert.Equal(refs, xs.XSMgr.getFieldData("IDList"));
			Assert.Equal(zones, xs.XSMgrZones.getFieldData("Zones"));
			var stored = XDocument.Parse(xs.XSMgr.getFieldData("COBieDataStore"));
			Assert.Equal(XElement.Parse(settings).ToString(), stored.Root.Element("COBieSettings").ToString());
			var pm = new ParameterMap(doc, xs);
			Assert.Equal(new[] { "a@x.com" }, xs.GetContactVM(pm).Contacts.Select(c => c.EmailText));
			Assert.Equal("a@x.com", xs.GetContactVM(pm).DefaultCreator);
			Assert.Null(Schema.Lookup(oldMain.GUID));
			Assert.Null(Schema.Lookup(oldZones.GUID));
		}

		private static Schema OldSchema(string guid, Document doc, params (string name, string value)[] fields)
		{
			var b = new SchemaBuilder(new Guid(guid)).SetSchemaName("Old");
			foreach (var f in fields) b.AddSimpleField(f.name, typeof(string));
			Schema s = b.Finish();
			var e = new Entity(s);
			foreach (var f in fields) e.Set(s.GetField(f.name), f.value);
			using (var t = new Transaction(doc, "old")) { t.Start(); doc.ProjectInformation.SetEntity(e); t.Commit(); }
			return s;
		}

		private static XSManager Manager(Document doc, string guid) =>
			new XSManager(doc, guid, "", "Test", "d", new Dictionary<string, string> { { "A", "a" }, { "B", "b" } });

		[Fact]
		public void XSManager_RegistersOnceAndKeepsFieldsPerDocument()
		{
			string guid = Guid.NewGuid().ToString();
			Document doc = NewDoc();
			XSManager m1 = Manager(doc, guid);
			Assert.False(m1.StartupError);
			Assert.True(doc.ProjectInformation.GetEntity(m1.mySchema).IsValid());
			Assert.False(XSManager.DoesDocumentHaveFieldData(doc, guid, "A"));

			Assert.True(m1.setFieldData("A", "1", "t"));
			XSManager m2 = Manager(doc, guid);
			Assert.Same(m1.mySchema, m2.mySchema);
			Assert.Equal("1", m2.getFieldData("A"));
			Assert.Equal("", m2.getFieldData("B"));
			Assert.True(XSManager.DoesDocumentHaveFieldData(doc, guid, "A"));
			Assert.False(XSManager.DoesDocumentHaveFieldData(doc, guid, "B"));
			Assert.False(XSManager.DoesDocumentHaveFieldData(doc, Guid.NewGuid().ToString(), "A"));

			// Another document: reading without attaching leaves it untouched; reading with attaching adds the entity.
			Document other = NewDoc();
			XSManager m3 = Manager(other, guid);
			Assert.Equal("", m3.getFieldData("A", false));
			Assert.False(other.ProjectInformation.GetEntity(m3.mySchema).IsValid());
			Assert.Equal("", m3.getFieldData("A"));
			Assert.True(other.ProjectInformation.GetEntity(m3.mySchema).IsValid());

			// A family document keeps the entity on its owner family.
			var fam = new Document(new Application(), "F") { IsFamilyDocument = true };
			fam.OwnerFamily = fam.AddElement(new Family { Name = "F" });
			XSManager mf = Manager(fam, guid);
			Assert.True(mf.setFieldData("B", "2", "t"));
			Assert.Equal("2", mf.getFieldData("B"));
			Assert.True(XSManager.DoesDocumentHaveFieldData(fam, guid, "B"));
		}

		[Fact]
		public void XSManager_WorksInsideAnOpenTransactionAndFlagsWhenNoneCanStart()
		{
			// Another top-level transaction is open: the schema is registered and written through sub-transactions.
			Document doc = NewDoc();
			string guid = Guid.NewGuid().ToString();
			using (var t = new Transaction(doc, "outer"))
			{
				t.Start();
				XSManager m = Manager(doc, guid);
				Assert.False(m.StartupError);
				Assert.True(m.setFieldData("A", "1", "t"));
				Assert.Equal("1", m.getFieldData("A"));
				t.Commit();
			}
			Assert.True(XSManager.DoesDocumentHaveFieldData(doc, guid, "A"));

			// The same inside another document, whose element has no entity of the registered schema yet.
			Document other = NewDoc();
			using (var t = new Transaction(other, "outer"))
			{
				t.Start();
				Assert.True(Manager(other, guid).setFieldData("B", "2", "t"));
				t.Commit();
			}
			Assert.Equal("2", Manager(other, guid).getFieldData("B"));

			// A linked document cannot start any transaction: the schema stays unregistered.
			Document linked = NewDoc();
			NewDoc().AddElement(new RevitLinkInstance(linked));
			string guid2 = Guid.NewGuid().ToString();
			XSManager ml = Manager(linked, guid2);
			Assert.True(ml.StartupError);
			Assert.Null(Schema.Lookup(new Guid(guid2)));
			Assert.Equal("", ml.getFieldData("A"));
			Assert.False(ml.setFieldData("A", "1", "t"));
		}
	}
}
