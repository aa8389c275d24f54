/*
 * Dialog that builds a FieldsVM from the document and binds to it; the caller reads myVM after OK
 * makes ShowDialog return true.
 */
using System.Windows;
using Autodesk.Revit.DB;

namespace DORRENO.Revit.COBie.COBieExtension.Modify
{
    /// <summary>
    /// Interaction logic for Dlg_Fields.xaml
    /// </summary>
    public partial class Dlg_Fields : Window
    {
        public FieldsVM myVM;

        public Dlg_Fields(Document doc) {
            InitializeComponent();
            myVM = new FieldsVM(doc);
            DataContext = myVM;
        }

        private void btn_OK_Click(object sender, RoutedEventArgs e) {
            DialogResult = true;
        }
    }
}
