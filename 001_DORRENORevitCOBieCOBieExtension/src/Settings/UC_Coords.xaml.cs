/*
 * Lets four radio-button pairs choose, for families, floors, rooms and spaces, between bounding
 * box and location point. When the DataContext changes, the buttons are loaded from a
 * SettingsGeneral object. Each Checked event writes the choice back as the matching ByBoundingBox
 * flag.
 */
using System.Windows;
using System.Windows.Controls;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    /// <summary>
    /// Interaction logic for UC_Coords.xaml
    /// </summary>
    public partial class UC_Coords : UserControl
    {
        public UC_Coords()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Writes only the bounding-box flag: the box button sets it true and the point button sets
        /// it false. No LocationPoint property is assigned here.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            var RButton = (RadioButton)sender;

            // Settings come from the sending button's own DataContext; if that holds anything
            // other than SettingsGeneral, nothing changes.
            if (!(RButton.DataContext is SettingsGeneral settings))
                return;

            if (RButton == rb_FamBox)
                settings.FamilyByBoundingBox = true;
            else if (RButton == rb_FamPoint)
                settings.FamilyByBoundingBox = false;
            else if (RButton == rb_FloorBox)
                settings.FloorsByBoundingBox = true;
            else if (RButton == rb_FloorPoint)
                settings.FloorsByBoundingBox = false;
            else if (RButton == rb_RoomBox)
                settings.RoomsByBoundingBox = true;
            else if (RButton == rb_RoomPoint)
                settings.RoomsByBoundingBox = false;
            else if (RButton == rb_SpaceBox)
                settings.SpacesByBoundingBox = true;
            else if (RButton == rb_SpacePoint)
                settings.SpacesByBoundingBox = false;
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(DataContext is SettingsGeneral settings))
                return;

            try
            {
                // Each button of a pair gets its own property instead of one being derived from
                // the other.
                rb_FamBox.IsChecked = settings.FamilyByBoundingBox;
                rb_FamPoint.IsChecked = settings.FamilyByLocationPoint;
                rb_FloorBox.IsChecked = settings.FloorsByBoundingBox;
                rb_FloorPoint.IsChecked = settings.FloorsByLocationPoint;
                rb_RoomBox.IsChecked = settings.RoomsByBoundingBox;
                rb_RoomPoint.IsChecked = settings.RoomsByLocationPoint;
                rb_SpaceBox.IsChecked = settings.SpacesByBoundingBox;
                rb_SpacePoint.IsChecked = settings.SpacesByLocationPoint;
            }
            catch { }
        }
    }
}
