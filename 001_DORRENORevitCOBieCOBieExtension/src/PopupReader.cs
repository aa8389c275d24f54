/*
 * Loads the help texts once, in the constructor, from the embedded XML into three lists split by
 * element name. Contact entries turn their Field attribute into a ContactField.FieldType; Setting
 * and Export entries keep it as a string. Each entry's text is the element's inner text.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using DORRENO.Revit.COBie.COBieExtension.Contacts;

namespace DORRENO.Revit.COBie.COBieExtension
{
	/// <summary>
	/// Reads the help texts from the embedded Resources/Popups.xml: Contact, Setting and Export
	/// elements, each with a Field key and the text as its content.
	/// </summary>
	public class PopupReader
	{
		private const string ResourceName = "DORRENO.Revit.COBie.COBieExtension.Resources.Popups.xml";

		public List<PopupData> ContactPopups { get; } = new List<PopupData>();
		public List<PopupData> SettingPopups { get; } = new List<PopupData>();
		public List<PopupData> ExportPopups { get; } = new List<PopupData>();

		public PopupReader()
		{
			var doc = new XmlDocument();
			doc.LoadXml(SharedData.GetXmlFromEmbeddedFile(ResourceName));
			// Every element needs a Field attribute, and a Contact's Field must name a FieldType
			// member exactly, or reading it throws.
			foreach(XmlNode nd in doc.GetElementsByTagName("Contact")) {
				ContactPopups.Add(new PopupData
				{
					DataField = (ContactField.FieldType)Enum.Parse(typeof(ContactField.FieldType), nd.Attributes["Field"].Value),
					Text = nd.InnerText
				});
			}
			foreach(XmlNode nd in doc.GetElementsByTagName("Setting")) {
				SettingPopups.Add(new PopupData
				{
					SettingField = nd.Attributes["Field"].Value,
					Text = nd.InnerText
				});
			}
			foreach(XmlNode nd in doc.GetElementsByTagName("Export")) {
				ExportPopups.Add(new PopupData
				{
					FieldName = nd.Attributes["Field"].Value,
					Text = nd.InnerText
				});
			}
		}
	}
}
