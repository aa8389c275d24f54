/*
 * Loads the XAML layout of a settings panel; no handlers or state are defined in this code.
 */
using System.Windows;
using System.Windows.Controls;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    /// <summary>
    /// Interaction logic for UC_Finalize.xaml
    /// </summary>
    public partial class UC_Finalize : UserControl
    {
        public UC_Finalize()
        {
            InitializeComponent();
        }
    }
}
