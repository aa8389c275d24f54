using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace DORRENO.Revit.COBie.COBieExtension.Export
{
	/// <summary>
	/// Interaction logic for Wnd_AssemblyData.xaml
	/// </summary>
	public partial class Wnd_AssemblyData : Window
	{
		private Dictionary<string, object> Properties { get; }

		public Wnd_AssemblyData(Assembly a)
		{
			InitializeComponent();
			// This reads the readable properties of the Assembly object itself, sorted by name.
			// The values are captured once, when the window is built. A property the assembly
			// cannot give (a dynamic assembly has no location) shows the reason instead.
			Properties = a.GetType().GetProperties().Where(x => x.CanRead).OrderBy(x => x.Name)
				.ToDictionary(x => x.Name, x => { try { return x.GetValue(a, null); } catch (TargetInvocationException ex) { return ex.InnerException.Message; } });
			DataContext = Properties;
		}


	}
}
