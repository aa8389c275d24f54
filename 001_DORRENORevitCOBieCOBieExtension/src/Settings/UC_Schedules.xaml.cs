/*
 * Toggles the schedule flags of a SettingsGeneral DataContext through select-all and select-none
 * buttons that both use one helper.
 */
using System.Windows;
using System.Windows.Controls;
using DORRENO.Revit.COBie.COBieExtension;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    /// <summary>
    /// Interaction logic for UC_Schedules.xaml
    /// </summary>
    public partial class UC_Schedules : UserControl
    {
        public UC_Schedules()
        {
            InitializeComponent();
        }

        private void btn_SelectAll_Click(object sender, RoutedEventArgs e)
        {
            SetAllSchedules(true);
        }

        private void btn_SelectNone_Click(object sender, RoutedEventArgs e)
        {
            SetAllSchedules(false);
        }

        /// <summary>
        /// Writes the same value to all twelve schedule flags listed below; a flag not listed here
        /// is left as it is. Nothing happens when the DataContext is not SettingsGeneral.
        /// </summary>
        private void SetAllSchedules(bool setValue)
        {
            if (!(DataContext is SettingsGeneral settings))
                return;

            settings.Levels = setValue;
            settings.Families = setValue;
            settings.Doors = setValue;
            settings.Windows = setValue;
            settings.Types = setValue;
            settings.Spaces = setValue;
            settings.Rooms = setValue;
            settings.DuctSystems = setValue;
            settings.PipeSystems = setValue;
            settings.ElectricalCircuits = setValue;
            settings.SwitchSystems = setValue;
            settings.OmniClass = setValue;
        }
    }
}
