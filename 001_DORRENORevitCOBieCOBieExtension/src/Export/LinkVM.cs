/*
 * Describes one linked model offered for export: its path, a display name taken from that path,
 * whether it is selected, and whether it carries COBie data. A tooltip is shown only when it does
 * not.
 */
using System.IO;

namespace DORRENO.Revit.COBie.COBieExtension.Export
{
	public class LinkVM :NotifyBase
	{
		#region Properties
		private string _path = string.Empty;
		public string FilePath
		{
			get { return _path; }
			set
			{
				if (_path == value)
				{
					return;
				}
				_path = value;
				OnPropertyChanged(nameof(FilePath));
				// Name is derived from FilePath, so it is notified together with it.
				OnPropertyChanged(nameof(Name));
			}
		}

		public string Name
		{
			get
			{
				// For C:\Models\Site.rvt this yields Site. If the path cannot be parsed, the raw
				// path is shown instead.
				try
				{
					return Path.GetFileNameWithoutExtension(FilePath);
				}
				catch
				{
					return FilePath;
				}
			}
		}

		private bool _checked = true;
		public bool IsChecked
		{
			get { return _checked; }
			set
			{
				if (_checked == value)
				{
					return;
				}
				_checked = value;
				OnPropertyChanged(nameof(IsChecked));
			}
		}

		private bool _hasCobie = true;
		public bool HasCobieData
		{
			get { return _hasCobie; }
			set
			{
				if (_hasCobie == value)
				{
					return;
				}
				_hasCobie = value;
				OnPropertyChanged(nameof(HasCobieData));
				OnPropertyChanged(nameof(Tooltip));
			}
		}

		public string Tooltip
		{
			get { return HasCobieData ? null : "This link has not been set up for COBie."; }
		}
		#endregion Properties
	}
}
