/*
 * Lists the assemblies loaded in a given AppDomain, sorted by full name, and opens a
 * Wnd_AssemblyData window for the assembly behind whichever row button is clicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Reflection;

namespace DORRENO.Revit.COBie.COBieExtension.Export
{
    /// <summary>
    /// Interaction logic for Wnd_DomainData.xaml
    /// </summary>
    public partial class Wnd_DomainData : Window
    {
        public List<Assembly> Assemblies { get; set; }

        public Wnd_DomainData(AppDomain dm)
        {
            InitializeComponent();

            DataContext = dm;
			
			
            // The list is a snapshot taken when the window opens, so assemblies loaded into the
            // domain afterwards do not appear.
            Assemblies = dm.GetAssemblies().OrderBy(x => x.FullName).ToList();
			
			lv_Assemblies.DataContext = Assemblies;
			

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null) return;

            Assembly a = btn.DataContext as Assembly;
            if (a == null) return;

            var wnd = new Wnd_AssemblyData(a);
            wnd.Show();
        }
    }
}
