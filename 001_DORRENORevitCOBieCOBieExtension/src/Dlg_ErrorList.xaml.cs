/*
 * A WPF dialog that binds to itself to show a description and a list of strings. Callers fill
 * Items after constructing it, and OK closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.ObjectModel;

namespace DORRENO.Revit.COBie.COBieExtension
{
    /// <summary>
    /// Interaction logic for Dlg_ErrorList.xaml
    /// </summary>
    public partial class Dlg_ErrorList : Window
    {
        #region Properties

        public string Description
        {
            get;
            set;
        }
        public ObservableCollection<string> Items
        {
            get;
            set;
        }

        #endregion
        #region Constructor

        public Dlg_ErrorList(string desc)
        {
            InitializeComponent();
            Items = new ObservableCollection<string>();
            Description = desc;
            // Description is set before this line because it raises no change notification. Items
            // is an ObservableCollection, so strings added later still appear in the list.
            this.DataContext = this;
        }

        #endregion

        #region Methods

        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion
    }
}
