using System;
using System.Globalization;
using System.Windows.Data;
using TdcGUI;
using Util;

namespace TdcGUI
{
	/// <summary>
	/// Converter between TimeUnit - unitMode pairs and physical time unit string.
	/// </summary>
	public class FromPairTimeUnitUnitModeToStr : IValueConverter
	{

		public object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			// The value must be a TimeUnit; the cast throws on anything else. The description is
			// wrapped in parentheses.
			return "(" + UtilFunctions.GetDescription((TimeUnit)value) + ")";
		}

		public object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			// Returns the value unchanged; no string is parsed back into a unit.
			return value;
		}
	}
}
