using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    /// <summary>
    /// Gives the display texts of every value of the bound value's enum type, in declaration
    /// order, for a ComboBox whose SelectedItem uses EnumDisplayConverter.
    /// </summary>
    public class EnumOptionsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Enum))
                return null;
            return Enum.GetValues(value.GetType()).Cast<Enum>().Select(x => Enums.GetDisplayValue(x)).ToList();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
