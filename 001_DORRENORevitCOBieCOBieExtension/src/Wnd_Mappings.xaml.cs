using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;

namespace DORRENO.Revit.COBie.COBieExtension
{
    /// <summary>
    /// Interaction logic for Wnd_Mappings.xaml: edits the fields and categories of each mapping
    /// of the map it is given, in place.
    /// </summary>
    public partial class Wnd_Mappings : Window
    {
        /// <summary>
        /// One row of the category check list.
        /// </summary>
        public class CategoryItem
        {
            public BuiltInCategory BIC { get; set; }
            public string Name { get; set; }
            public bool IsChecked { get; set; }
        }

        #region Properties

        public ParameterMap myMap { get; set; }

        #endregion

        #region Fields

        // Every category any mapping uses, with its name in the document.
        private readonly Dictionary<BuiltInCategory, string> _categoryNames = new Dictionary<BuiltInCategory, string>();

        #endregion

        #region Constructor

        public Wnd_Mappings(ParameterMap map, Document doc)
        {
            InitializeComponent();
            myMap = map;
            dg_Mappings.ItemsSource = myMap.Mappings;

            foreach (BuiltInCategory bic in myMap.Mappings.SelectMany(x => x.BICategories).Distinct())
            {
                string name = bic.ToString();
                try
                {
                    Category cat = doc.Settings.Categories.get_Item(bic);
                    if (cat != null) name = cat.Name;
                }
                catch
                {
                    // keep the enum name
                }
                _categoryNames.Add(bic, name);
            }

            if (myMap.Mappings.Count > 0) dg_Mappings.SelectedIndex = 0;
        }

        #endregion

        #region Methods

        private ParameterMapping SelectedMapping
        {
            get { return dg_Mappings.SelectedItem as ParameterMapping; }
        }

        private void dg_Mappings_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ParameterMapping mapping = SelectedMapping;
            if (mapping == null)
            {
                lb_Categories.ItemsSource = null;
                return;
            }
            lb_Categories.ItemsSource = _categoryNames.Select(x => new CategoryItem { BIC = x.Key, Name = x.Value, IsChecked = mapping.BICategories.Contains(x.Key) })
                .OrderBy(x => x.Name).ToList();
        }

        private void chk_Category_Click(object sender, RoutedEventArgs e)
        {
            ParameterMapping mapping = SelectedMapping;
            CategoryItem item = (CategoryItem)((CheckBox)sender).DataContext;
            if (item.IsChecked)
            {
                mapping.BICategories.Add(item.BIC);
            }
            else
            {
                mapping.BICategories.Remove(item.BIC);
            }
        }

        private void btn_AddParameter_Click(object sender, RoutedEventArgs e)
        {
            AddField(false);
        }

        private void btn_AddText_Click(object sender, RoutedEventArgs e)
        {
            AddField(true);
        }

        private void AddField(bool isPlainText)
        {
            if (SelectedMapping == null) return;
            ParameterMappingField field = new ParameterMappingField(string.Empty, isPlainText);
            SelectedMapping.Fields.Add(field);
            lb_Fields.SelectedItem = field;
        }

        private void btn_Remove_Click(object sender, RoutedEventArgs e)
        {
            ParameterMappingField field = lb_Fields.SelectedItem as ParameterMappingField;
            if (field == null) return;
            SelectedMapping.Fields.Remove(field);
        }

        private void btn_Up_Click(object sender, RoutedEventArgs e)
        {
            MoveField(-1);
        }

        private void btn_Down_Click(object sender, RoutedEventArgs e)
        {
            MoveField(1);
        }

        private void MoveField(int step)
        {
            ParameterMappingField field = lb_Fields.SelectedItem as ParameterMappingField;
            if (field == null) return;
            int index = SelectedMapping.Fields.IndexOf(field);
            int newIndex = index + step;
            if (newIndex < 0 || newIndex >= SelectedMapping.Fields.Count) return;
            SelectedMapping.Fields.Move(index, newIndex);
            lb_Fields.SelectedItem = field;
        }

        /// <summary>
        /// Fields left without text would add nothing to a value, so they are dropped.
        /// </summary>
        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            foreach (ParameterMapping mapping in myMap.Mappings)
            {
                foreach (ParameterMappingField field in mapping.Fields.Where(x => string.IsNullOrEmpty(x.Text)).ToList())
                {
                    mapping.Fields.Remove(field);
                }
            }
            DialogResult = true;
        }

        #endregion
    }
}
