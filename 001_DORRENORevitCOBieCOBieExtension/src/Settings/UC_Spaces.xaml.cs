/*
 * Sets, for each CategoryData in the SettingsGeneral CategorySettings, whether asRoom is true or
 * false through preset buttons. Two presets write one value to every category. Three others copy a
 * per-category option, so categories can end up split between the two values.
 */
using System.Windows.Controls;
using System.Windows;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    /// <summary>
    /// Interaction logic for UC_Spaces.xaml
    /// </summary>
    public partial class UC_Spaces : UserControl
    {
        public UC_Spaces()
        {
            InitializeComponent();
        }

        private void btn_AllRooms_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is SettingsGeneral settings))
                return;

            foreach (CategoryData cat in settings.CategorySettings)
            {
                cat.asRoom = true;
            }
        }

        private void btn_AllSpaces_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is SettingsGeneral settings))
                return;

            foreach (CategoryData cat in settings.CategorySettings)
            {
                cat.asRoom = false;
            }
        }

        /// <summary>
        /// A category gets asRoom true only when its AllMepOption is Room; any other option value
        /// sets it false.
        /// </summary>
        private void btn_SpacesMEP_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is SettingsGeneral settings))
                return;

            foreach (CategoryData cat in settings.CategorySettings)
            {
                cat.asRoom = (cat.AllMepOption == CategoryData.RoomOptionTypes.Room);
            }
        }

        /// <summary>
        /// Same rule as the MEP preset but read from MepRunOption, so one category can come out
        /// differently under these two presets.
        /// </summary>
        private void btn_MEPRuns_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is SettingsGeneral settings))
                return;

            foreach (CategoryData cat in settings.CategorySettings)
            {
                cat.asRoom = (cat.MepRunOption == CategoryData.RoomOptionTypes.Room);
            }
        }

        /// <summary>
        /// DefaultOption drives this preset by the same rule.
        /// </summary>
        private void btn_Default_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is SettingsGeneral settings))
                return;

            foreach (CategoryData cat in settings.CategorySettings)
            {
                cat.asRoom = (cat.DefaultOption == CategoryData.RoomOptionTypes.Room);
            }
        }
    }
}
