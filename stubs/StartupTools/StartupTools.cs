// Stand-in for the maker's registration and update tool (outside code), not the real thing.
// Registration is a licence check and stays in force: this stand-in is never registered, its
// registration dialog always answers false, it offers no update, and its About box shows the
// definition's title and version in a plain message.
using System;
using System.Windows;
using System.Windows.Media;

namespace DORRENO.Common.CMI.StartupTools
{
	public class HostSoftware
	{
		public string Title { get; set; }
		public string ReleaseVersion { get; set; }
		public string Build { get; set; }
		public string Language { get; set; }
	}

	public class SoftwareDefinition
	{
		public string Title { get; set; }
		public Version CurrentVersion { get; set; }
		public string WebsiteLink { get; set; }
		public ImageSource DialogIcon { get; set; }
		public ImageSource DialogImage { get; set; }
		public HostSoftware Host { get; set; }
	}

	public class StartupToolsConnector
	{
		public StartupToolsConnector(SoftwareDefinition definition)
		{
			Definition = definition;
		}

		private SoftwareDefinition Definition { get; }

		/// <summary>Never registered.</summary>
		public bool HasRegistered => false;

		/// <summary>No update is offered.</summary>
		public bool UpdatedVersionAvailable => false;

		/// <summary>Registration cannot be completed here: always false.</summary>
		public bool ShowRegistrationDialog() => false;

		public void ShowUpdateDialog() { }

		public void ShowAboutDialog()
		{
			MessageBox.Show(AboutText, Definition.Title, MessageBoxButton.OK, MessageBoxImage.Information);
		}

		/// <summary>The text the About box shows.</summary>
		private string AboutText =>
			Definition.Title + "\nVersion " + Definition.CurrentVersion +
			(Definition.Host == null ? string.Empty : "\n" + Definition.Host.Title + " " + Definition.Host.ReleaseVersion);
	}
}
