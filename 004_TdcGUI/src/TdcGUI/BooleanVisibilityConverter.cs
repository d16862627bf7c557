/*
 * Maps a bool binding value to one of two settable Visibility values. The converter parameter
 * chooses which bool counts as a match, so one converter can show an element on true or on false.
 * Conversion works one way only.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace TdcGUI
{
    /// <summary>
    /// Konvertiert Bools zu Visibility.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    class BooleanVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Left unset, this is Visibility.Visible, the default value of the enum.
        /// </summary>
        public Visibility TrueValue { get; set; }

        public Visibility FalseValue { get; set; } = Visibility.Hidden;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return null;

            bool desired;
            // A missing or unparsable parameter means desired = true. For example, with parameter
            // "False" and value false, the values match and TrueValue is returned.
            if (!bool.TryParse(parameter == null ? "True" : parameter.ToString().ToLower(), out desired)) desired = true;

            return (bool?)value == desired ? TrueValue : FalseValue;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
