// Starts: the ribbon application Revit loads through COBieExtension.addin. The commands themselves
// cannot run here: each begins with SharedData's startup checks, whose static fields need WPF.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Autodesk.Revit.UI;
using DORRENO.Revit.COBie.COBieExtension;
using Xunit;

namespace COBieExtension.Tests
{
	public class StartTests
	{
		[Fact]
		public void Manifest_NamesTheApplication_WhoseRibbonReachesEveryCommand()
		{
			string dir = Path.GetDirectoryName(typeof(App).Assembly.Location);
			var manifest = new XmlDocument();
			manifest.Load(Path.Combine(dir, "COBieExtension.addin"));
			Assert.Equal(typeof(App).FullName, manifest.SelectSingleNode("//AddIn/FullClassName").InnerText);
			Assert.True(File.Exists(Path.Combine(dir, manifest.SelectSingleNode("//AddIn/Assembly").InnerText)));

			var ribbon = new UIControlledApplication();
			Assert.Equal(Result.Succeeded, new App().OnStartup(ribbon));
			var buttons = ribbon.GetRibbonPanels("Add-Ins").SelectMany(p => p.GetItems()).OfType<PushButton>().ToList();
			// Window types cannot load without WPF; the command types can.
			Type[] types;
			try { types = typeof(App).Assembly.GetTypes(); }
			catch (ReflectionTypeLoadException e) { types = e.Types; }
			var commands = types.Where(t => t != null && typeof(IExternalCommand).IsAssignableFrom(t)).Select(t => t.FullName);
			Assert.Equal(commands.OrderBy(x => x), buttons.Select(b => b.ClassName).OrderBy(x => x));
			Assert.All(buttons, b => Assert.Equal(typeof(App).Assembly.Location, b.AssemblyName));
		}
	}
}
