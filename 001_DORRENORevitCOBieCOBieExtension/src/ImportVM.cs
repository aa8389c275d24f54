using DORRENO.Revit.COBie.COBieExtension.Contacts;

namespace DORRENO.Revit.COBie.COBieExtension
{
	/// <summary>
	/// Choices of Dlg_ImportOptions. Each Has* tells whether the file holds that part, and only a
	/// part the file holds can be chosen for import.
	/// </summary>
	public class ImportVM : NotifyBase
	{
		private bool _hasContacts;
		private bool _hasSettings;
		private bool _hasParameterMap;
		private bool _importContacts;
		private bool _importSettings;
		private bool _importMapping;

		public bool HasContacts
		{
			get { return _hasContacts; }
			set
			{
				_hasContacts = value;
				OnPropertyChanged("HasContacts");
			}
		}

		public bool HasSettings
		{
			get { return _hasSettings; }
			set
			{
				_hasSettings = value;
				OnPropertyChanged("HasSettings");
			}
		}

		public bool HasParameterMap
		{
			get { return _hasParameterMap; }
			set
			{
				_hasParameterMap = value;
				OnPropertyChanged("HasParameterMap");
			}
		}

		public bool ImportContacts
		{
			get { return _importContacts; }
			set
			{
				_importContacts = value;
				OnPropertyChanged("ImportContacts");
			}
		}

		public bool ImportSettings
		{
			get { return _importSettings; }
			set
			{
				_importSettings = value;
				OnPropertyChanged("ImportSettings");
			}
		}

		public bool ImportMapping
		{
			get { return _importMapping; }
			set
			{
				_importMapping = value;
				OnPropertyChanged("ImportMapping");
			}
		}

		/// <summary>
		/// How imported contacts join the existing ones; AddIgnore keeps an existing contact with
		/// the same email.
		/// </summary>
		public ContactDialogVM.ImportMode ContactImportMode { get; set; } = ContactDialogVM.ImportMode.AddIgnore;
	}
}
