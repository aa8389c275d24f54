using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    /// <summary>
    /// Lets a ComboBox list the display texts of an Enums type (as the SettingsGeneral option lists
    /// hold them) while its SelectedItem binds to the enum property itself.
    /// </summary>
    public class EnumDisplayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Enum e ? Enums.GetDisplayValue(e) : null;
        }

        /// <summary>
        /// A cleared selection (for example while an option list is rebuilt) leaves the property
        /// as it is.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string text))
                return Binding.DoNothing;
            return Enum.GetValues(targetType).Cast<Enum>().FirstOrDefault(x => Enums.GetDisplayValue(x) == text) ?? Binding.DoNothing;
        }
    }
}
