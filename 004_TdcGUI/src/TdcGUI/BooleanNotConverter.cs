/*
 * WPF value converter that negates a bool for one-way bindings. A null value passes through as
 * null, and converting back throws NotSupportedException.
 */
using System;
using System.Windows.Data;

namespace TdcGUI
{
    /// <summary>
    /// Invertiert Bools.
    /// </summary>
    class BooleanNotConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            if (value == null)
                return null;

            // Unboxing to bool means any non-null value that is not a bool throws
            // InvalidCastException here.
            return !((bool)value);
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
