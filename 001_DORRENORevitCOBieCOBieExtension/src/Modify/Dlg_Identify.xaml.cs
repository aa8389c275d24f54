/*
 * Dialog that builds an IdentifyVM for the document and binds to it; after OK returns true, the
 * caller reads the checked categories, types and instances from myContext.
 */
using System.Windows;
using Autodesk.Revit.DB;

namespace DORRENO.Revit.COBie.COBieExtension.Modify
{
    /// <summary>
    /// Interaction logic for Dlg_Identify.xaml
    /// </summary>
    public partial class Dlg_Identify : Window
    {
        public IdentifyVM myContext;

        public Dlg_Identify(Document doc) {
            InitializeComponent();
            myContext = new IdentifyVM(doc);
            DataContext = myContext;
        }

        private void btn_OK_Click(object sender, RoutedEventArgs e) {
            DialogResult = true;
        }
    }
}
