/*
 * Acts on every entry in the catData list of the SettingsGeneral object held as DataContext. Two
 * buttons tick or untick all entries. Two others expand or collapse each entry and its nested
 * ParamLists through one shared helper.
 */
using System.Windows.Controls;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    /// <summary>
    /// Interaction logic for UC_Attributes.xaml
    /// </summary>
    public partial class UC_Attributes : UserControl
    {
        public UC_Attributes()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Ticks every category entry by changing only IsChecked, so expansion state stays as it
        /// was.
        /// </summary>
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                foreach (var cat in ((SettingsGeneral)DataContext).catData)
                {
                    cat.IsChecked = true;
                }
            }
            catch { }
        }

        private void Button_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                foreach (var cat in ((SettingsGeneral)DataContext).catData)
                {
                    cat.IsChecked = false;
                }
            }
            catch { }
        }

        private void Btn_ExpandAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ChangeExpansion(true);
        }

        /// <summary>
        /// Applies one expansion value at two levels, so after a call each category and all of its
        /// parameter lists share the same state.
        /// </summary>
        private void ChangeExpansion(bool isExpanded)
        {
            foreach (var cat in ((SettingsGeneral)DataContext).catData)
            {
                cat.IsExpanded = isExpanded;
                
                foreach (var item in cat.ParamLists)
                {
                    item.IsExpanded = isExpanded;
                }
            }
        }

        private void Btn_CollapseAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ChangeExpansion(false);
        }
    }
}
