/*
 * Loads the XAML layout of a settings panel in its constructor; no event handlers are defined
 * here.
 */
using System.Windows;
using System.Windows.Controls;
using DORRENO.Revit.COBie.COBieExtension;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    /// <summary>
    /// Interaction logic for UC_General.xaml
    /// </summary>
    public partial class UC_General : UserControl
    {
        public UC_General()
        {
            InitializeComponent();
        }
    }
}
