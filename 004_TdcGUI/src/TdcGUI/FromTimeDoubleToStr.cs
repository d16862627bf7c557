using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;
using Util;

namespace TdcGUI
{
    /// <summary> Converter for <see cref="TimeDouble"/> </summary>
    public class FromTimeDoubleToStr : IValueConverter
    {
        private readonly StringBuilder builder;
        private readonly string description;
        private readonly ConverterModeTimeDouble converterMode;
        /// <summary>
        /// Initializes a new instance of the <see cref="FromTimeDoubleToStr"/> class.
        /// </summary>
        public FromTimeDoubleToStr(ConverterModeTimeDouble mode, string description = "")
        {
            converterMode = mode;
            this.description = description;
            builder = new StringBuilder();
        }

        /// <summary>
        /// Converts the value of the specified object to an output type.
        /// <param name="value"> Value produced by the binding source. </param>
        /// <value><c>null</c> if The operation can not be realized.</value>
        /// The inserted value must be a <see cref="TimeDouble"/>.
        /// </summary>
        /// <returns>
        /// converted value
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The builder is shared across calls, so it is cleared first; one converter instance
            // is not meant to be used from two threads at once.
            builder.Clear ();
            // With a description set, the converted text is appended directly after it, with no
            // separator.
            if (!string.IsNullOrEmpty(description))
            {
                builder.Append(description);
            }
            
            switch (converterMode)
            { 
                // A converter built without a real mode fails loudly here instead of returning an
                // empty string.
                case ConverterModeTimeDouble.Null:
                    throw new TdcGUIException("The inserted value (_converterMode) must have "
                                              + "a value different from ConverterModeTimeDouble.Null "
                                              + "before using this method", TdcGUIExcTag.NullEnum);
                case ConverterModeTimeDouble.FromTimeDoubleToTimeBaseStr:
                    // A value that is not a TimeDouble becomes null through the "as" cast, so each
                    // of these cases throws a NullReferenceException rather than returning null.
                    builder.Append((value as TimeDouble).TimeValueToPicoseconds().ToString());
                    break;
                case ConverterModeTimeDouble.FromTimeDoubleToTimeUnitStr:
                    builder.Append((value as TimeDouble).TimeUnit.GetDescription());
                    break;
                case ConverterModeTimeDouble.FromTimeDoubleToTimeValueStr:
                    builder.Append((value as TimeDouble).ToString());
                    break;
                // Any mode not listed yields null, which the binding treats as no value.
                default:
                    return null;
            }

            return builder.ToString();
        }

        /// <summary>
        /// Converts the value of the specified object back to its original type .
        /// <param name="value"> Value produced by the binding source. </param>
        /// </summary>
        /// <returns>
        /// converted value
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The string is handed back unchanged; bindings that write back get text, not a
            // TimeDouble.
            return value;
        }
    }
}
