/*
 * Registers the add-in's commands on Revit's ribbon. Each push button names this assembly's file
 * and a command class by its full type name, so Revit creates that class only when the button is
 * pressed. Nothing is kept between startup and shutdown.
 */
using System.Reflection;
using Autodesk.Revit.UI;

namespace DORRENO.Revit.COBie.COBieExtension
{
	/// <summary>
	/// Revit loads this class through COBieExtension.addin and calls OnStartup, which adds one
	/// ribbon panel with a button per command.
	/// </summary>
	public class App : IExternalApplication
	{
		public Result OnStartup(UIControlledApplication application)
		{
			// Every button loads its command class from this same file, so this path must be the
			// running assembly's location.
			string path = Assembly.GetExecutingAssembly().Location;
			RibbonPanel panel = application.CreateRibbonPanel("COBie Extension");
			panel.AddItem(new PushButtonData("COBieSetup", "Setup", path, typeof(SetupCommand).FullName));
			panel.AddItem(new PushButtonData("COBieModify", "Modify", path, typeof(ModifyCommand).FullName));
			// The Export button runs DomainExporter directly.
			panel.AddItem(new PushButtonData("COBieExport", "Export", path, typeof(Export.DomainExporter).FullName));
			panel.AddItem(new PushButtonData("COBieStoredData", "Stored Data", path, typeof(StoredDataCommand).FullName));
			panel.AddItem(new PushButtonData("COBieAbout", "About", path, typeof(AboutCommand).FullName));
			return Result.Succeeded;
		}

		public Result OnShutdown(UIControlledApplication application)
		{
			return Result.Succeeded;
		}
	}
}
