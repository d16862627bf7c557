/*
 * Inverts a boolean binding value and passes null through as null. Converting back throws
 * NotSupportedException, so it suits one-way bindings only.
 */
using System;
using System.Windows.Data;

namespace ConfigEditor
{
    internal class BooleanNotConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
