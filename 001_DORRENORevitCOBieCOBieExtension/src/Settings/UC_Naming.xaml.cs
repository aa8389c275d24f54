/*
 * Edits the ordered Fields list of a NamingConfiguration held as DataContext. Adding appends a new
 * field. The remove, up and down buttons find their target field through their own DataContext,
 * which must be a NamingFieldData for anything to happen.
 */
using System.Windows;
using System.Windows.Controls;
using DORRENO.Revit.COBie.COBieExtension;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    /// <summary>
    /// Interaction logic for UC_Naming.xaml
    /// </summary>
    public partial class UC_Naming : UserControl
    {
        public UC_Naming()
        {
            InitializeComponent();
        }

        private void btn_Add_Click(object sender, RoutedEventArgs e)
        {
            // A new field starts as NameFields.NA and goes to the end of the list.
            if (DataContext is NamingConfiguration config)
                config.Fields.Add(new NamingFieldData { FieldValue = Enums.NameFields.NA });
        }

        private void btn_Remove_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is NamingConfiguration config)
            {
                if (sender is Button senderButton)
                {
                    if (senderButton.DataContext is NamingFieldData fd)
                    {
                        config.Fields.Remove(fd);
                    }
                }
            }
        }

        private void btn_Up_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is NamingConfiguration config)
            {
                if (sender is Button senderButton)
                {
                    if (senderButton.DataContext is NamingFieldData fd)
                    {
                        // Example: the field at index 2 moves to index 1. Index 0 is already
                        // first, and -1 (field not found) also fails the check, so both leave the
                        // list unchanged.
                        var index = config.Fields.IndexOf(fd);
                        if (index > 0)
                            config.Fields.Move(index, index - 1);
                    }
                }
            }
        }

        private void btn_Down_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is NamingConfiguration config)
            {
                if (sender is Button senderButton)
                {
                    if (senderButton.DataContext is NamingFieldData fd)
                    {
                        var index = config.Fields.IndexOf(fd);
                        // In a four-field list only indices 0 to 2 move down; index 3 is already
                        // last, and -1 means the field is not in the list.
                        if (index >= 0 && index < config.Fields.Count - 1)
                            config.Fields.Move(index, index + 1);
                    }
                }
            }
        }
    }
}
