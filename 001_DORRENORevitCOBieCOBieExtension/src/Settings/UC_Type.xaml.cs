using System.Windows.Controls;
using System.Windows;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    /// <summary>
    /// Interaction logic for UC_Type.xaml
    /// </summary>
    public partial class UC_Type : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML.
        /// </summary>
        public UC_Type()
        {
            InitializeComponent();
        }
    }
}
