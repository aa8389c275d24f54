/*
 * Holds the choices for one export as bindable state: the template, the output path, which sheets
 * to write, whether to create a new workbook or append to one, and the linked models to include.
 * Setters raise change notification through NotifyBase. Paired flags notify both of their
 * properties so that bound controls stay in step. TotalSheets and the popup properties are
 * computed on every read and store nothing.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

namespace DORRENO.Revit.COBie.COBieExtension.Export
{
	[DebuggerDisplay("ExportVM : New={CreateNew} : Sheets={TotalSheets} : Path={FilePath}")]
	public class ExportVM:NotifyBase
	{
		public enum TemplateTypes
		{
			US, UK
		}
		/// <summary>
		/// This starts as US, the enum's first value, so a new instance has the US template
		/// selected.
		/// </summary>
		private TemplateTypes _template;
		public bool USTemplate
		{
			get { return _template == TemplateTypes.US; }
			// Setting false selects UK rather than leaving the value alone. Both template
			// properties are notified because one field backs both of them and they always differ.
			set
			{
				_template = value ? TemplateTypes.US : TemplateTypes.UK;
				OnPropertyChanged(nameof(USTemplate));
				OnPropertyChanged(nameof(UKTemplate));
			}
		}
		public bool UKTemplate
		{
			get { return _template == TemplateTypes.UK; }
			set
			{
				_template = value ? TemplateTypes.UK : TemplateTypes.US;
				OnPropertyChanged(nameof(USTemplate));
				OnPropertyChanged(nameof(UKTemplate));
			}
		}
		public TemplateTypes Template
		{
			get { return _template; }
		}

		#region Properties
		private string _path = string.Empty;
		public string FilePath
		{
			get { return _path; }
			set
			{
				// Notification is raised only when the value actually changes. The flags below
				// follow the same pattern.
				if (_path == value)
				{
					return;
				}
				_path = value;
				OnPropertyChanged(nameof(FilePath));
			}
		}

		private bool _contact = true;
		public bool ExportContact
		{
			get { return _contact; }
			set
			{
				if (_contact == value)
				{
					return;
				}
				_contact = value;
				OnPropertyChanged(nameof(ExportContact));
			}
		}

		private bool _facility = true;
		public bool ExportFloor
		{
			get { return _floor; }
			set
			{
				if (_floor == value)
				{
					return;
				}
				_floor = value;
				OnPropertyChanged(nameof(ExportFloor));
			}
		}

		private bool _floor = true;
		public bool ExportFacility
		{
			get { return _facility; }
			set
			{
				if (_facility == value)
				{
					return;
				}
				_facility = value;
				OnPropertyChanged(nameof(ExportFacility));
			}
		}

		private bool _space = true;
		public bool ExportSpace
		{
			get { return _space; }
			set
			{
				if (_space == value)
				{
					return;
				}
				_space = value;
				OnPropertyChanged(nameof(ExportSpace));
			}
		}

		private bool _zone = true;
		public bool ExportZone
		{
			get { return _zone; }
			set
			{
				if (_zone == value)
				{
					return;
				}
				_zone = value;
				OnPropertyChanged(nameof(ExportZone));
			}
		}

		private bool _type = true;
		public bool ExportType
		{
			get { return _type; }
			set
			{
				if (_type == value)
				{
					return;
				}
				_type = value;
				OnPropertyChanged(nameof(ExportType));
			}
		}

		private bool _component = true;
		public bool ExportComponent
		{
			get { return _component; }
			set
			{
				if (_component == value)
				{
					return;
				}
				_component = value;
				OnPropertyChanged(nameof(ExportComponent));
			}
		}

		private bool _system = true;
		public bool ExportSystem
		{
			get { return _system; }
			set
			{
				if (_system == value)
				{
					return;
				}
				_system = value;
				OnPropertyChanged(nameof(ExportSystem));
			}
		}

		private bool _attribute = true;
		public bool ExportAttribute
		{
			get { return _attribute; }
			set
			{
				if (_attribute == value)
				{
					return;
				}
				_attribute = value;
				OnPropertyChanged(nameof(ExportAttribute));
			}
		}

		private bool _coordinate = true;
		public bool ExportCoordinate
		{
			get { return _coordinate; }
			set
			{
				if (_coordinate == value)
				{
					return;
				}
				_coordinate = value;
				OnPropertyChanged(nameof(ExportCoordinate));
			}
		}

		private bool _new = true;
		public bool CreateNew
		{
			get { return _new; }
			set
			{
				if (_new == value)
				{
					return;
				}
				_new = value;
				OnPropertyChanged(nameof(CreateNew));
				OnPropertyChanged(nameof(AppendExisting));
			}
		}
		/// <summary>
		/// AppendExisting is the inverse of _new, so a value that differs from _new is already in
		/// effect and nothing changes. For example, with _new true, setting AppendExisting to true
		/// passes the guard and sets _new to false.
		/// </summary>
		public bool AppendExisting
		{
			get { return !_new; }
			set
			{
				if (_new != value)
				{
					return;
				}
				_new = !value;
				OnPropertyChanged(nameof(CreateNew));
				OnPropertyChanged(nameof(AppendExisting));

			}
		}

		private readonly ObservableCollection<LinkVM> _links = new ObservableCollection<LinkVM>();
		public ObservableCollection<LinkVM> Links
		{
			get { return _links; }
		}
		/// <summary>
		/// This reflects the collection only at the moment it is read.
		/// </summary>
		public bool NoLinks
		{
			get { return _links == null || _links.Count == 0; }
		}

		/// <summary>
		/// Calculated property that returns the number of workbook tabs (sheets) that will be in the exported workbook.
		/// </summary>
		public int TotalSheets
		{
			// Counts one sheet for each enabled flag among nine of them; ExportCoordinate adds
			// nothing. With all the defaults true the result is 9, and turning off ExportZone and
			// ExportSystem gives 7.
			get {
				var result = 0;
				if(ExportContact) { result++; }
				if (ExportFloor) { result++; }
				if (ExportFacility) { result++; }
				if (ExportSpace) { result++; }
				if (ExportZone) { result++; }
				if (ExportType) { result++; }
				if (ExportComponent) { result++; }
				if (ExportSystem) { result++; }
				if (ExportAttribute) { result++; }
				return result;
			}
		}

		public PopupData puNew
		{
			// Each read searches the popup list again and returns null when no entry has the
			// matching FieldName.
			get { return SharedData.puReader.ExportPopups.FirstOrDefault(x => x.FieldName == "Create New"); }
			
		}
		public PopupData puAppend
		{
			get { return SharedData.puReader.ExportPopups.FirstOrDefault(x => x.FieldName == "AppendExisting"); }
		}
		public PopupData puExport
		{
			get { return SharedData.puReader.ExportPopups.FirstOrDefault(x => x.FieldName == "ExportFile"); }
		}
		#endregion Properties
	}
}
