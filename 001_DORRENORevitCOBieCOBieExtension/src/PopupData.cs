using DORRENO.Revit.COBie.COBieExtension.Contacts;

namespace DORRENO.Revit.COBie.COBieExtension
{
	/// <summary>
	/// One help text. Contact entries are found by DataField, setting entries by SettingField and
	/// export entries by FieldName; the key an entry does not use is left at its default.
	/// </summary>
	public class PopupData
	{
		public ContactField.FieldType DataField { get; set; }
		public string SettingField { get; set; }
		public string FieldName { get; set; }
		public string Text { get; set; }
	}
}
