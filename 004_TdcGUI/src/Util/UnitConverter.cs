using System;
using System.Collections.Generic;
using System.Linq;


namespace Util
{
	/// <summary>
	/// Conversions between time and frequency units and between linear and logarithmic scales.
	/// </summary>
	public static class UnitConverter
	{
		// Number of decimal digits of each unit relative to picoseconds
		private static readonly Dictionary<TimeUnit, int> UnitPrecision = new Dictionary<TimeUnit, int>
		{
			{ TimeUnit.PicoSec, 0 },
			{ TimeUnit.NanoSec, 3 },
			{ TimeUnit.MicroSec, 6 },
			{ TimeUnit.MilliSec, 9 },
			{ TimeUnit.Sec, 12 },
			{ TimeUnit.Min, 15 },
			{ TimeUnit.Hour, 18 },
			{ TimeUnit.Hertz, 18 },
			{ TimeUnit.KiloHertz, 18 },
			{ TimeUnit.MegaHertz, 18 },
			{ TimeUnit.GigaHertz, 18 }
		};

		// Picoseconds in one unit
		private static readonly Dictionary<TimeUnit, double> TimeUnitCoefficient = new Dictionary<TimeUnit, double>
		{
			{ TimeUnit.PicoSec, 1d },
			{ TimeUnit.NanoSec, 1e3 },
			{ TimeUnit.MicroSec, 1e6 },
			{ TimeUnit.MilliSec, 1e9 },
			{ TimeUnit.Sec, 1e12 },
			{ TimeUnit.Min, 6e13 },
			{ TimeUnit.Hour, 3.6e15 }
		};

		// Picoseconds in the period of one unit of frequency
		private static readonly Dictionary<TimeUnit, double> FrequencyUnitCoefficient = new Dictionary<TimeUnit, double>
		{
			{ TimeUnit.Hertz, 1e12 },
			{ TimeUnit.KiloHertz, 1e9 },
			{ TimeUnit.MegaHertz, 1e6 },
			{ TimeUnit.GigaHertz, 1e3 }
		};

		/// <summary>
		/// Find the unit of the same kind (time or frequency) in which the value is the smallest one greater than 1.
		/// </summary>
		/// <param name="time">The value with its unit.</param>
		/// <returns>The nearest unit.</returns>
		public static TimeUnit NearestUnit(TimeDouble time)
		{
			// Frequency units are searched only when the input unit is not a time unit, so a value
			// is never moved between time and frequency here.
			var units = (TimeUnitCoefficient.ContainsKey(time.TimeUnit) ? TimeUnitCoefficient : FrequencyUnitCoefficient).Keys.ToArray();
			double bestValue = time.TimeValue.Value;
			TimeUnit bestUnit = time.TimeUnit;
			foreach (var unit in units)
			{
				double converted = time.TimeValueToAnotherUnit(unit);
				// A starting value not above 1 (0.5 ms) gives way to any converted value above 1.
				// A negative starting value is replaced by any larger converted value, so the
				// first unit yielding a positive result then starts the search for the smallest
				// value above 1.
				if ((converted > 1 && (converted < bestValue || bestValue <= 1)) || (bestValue < 0 && converted > bestValue))
				{
					bestValue = converted;
					bestUnit = unit;
				}
			}
			return bestUnit;
		}

		/// <summary>
		/// Convert a value from a time or frequency unit into another time or frequency unit.
		/// </summary>
		/// <param name="input">The value to convert.</param>
		/// <param name="inputunit">The unit of input.</param>
		/// <param name="outputunit">The unit of the result.</param>
		/// <returns>The converted value.</returns>
		public static double FromTimeUnitToOtherUnit(double input, TimeUnit inputunit, TimeUnit outputunit)
		{
			double picoSeconds;
			// A frequency is turned into its period: 2 MHz gives 1e6 / 2 = 5e5 ps.
			if (FrequencyUnitCoefficient.ContainsKey(inputunit))
				picoSeconds = FrequencyUnitCoefficient[inputunit] / input;
			else
				picoSeconds = input * TimeUnitCoefficient[inputunit];

			// Both directions pass through picoseconds: 5e5 ps shown in kHz is 1e9 / 5e5 = 2000
			// kHz.
			if (FrequencyUnitCoefficient.ContainsKey(outputunit))
				picoSeconds = FrequencyUnitCoefficient[outputunit] / picoSeconds;
			else
				picoSeconds /= TimeUnitCoefficient[outputunit];
			// A zero input with a frequency unit divides by zero and yields infinity rather than
			// throwing.
			return picoSeconds;
		}

		private static int GetUnitPrecision(TimeUnit unit)
		{
			if (UnitPrecision.TryGetValue(unit, out int precision))
				return precision;
			// Reached for any TimeUnit not listed in UnitPrecision.
			throw new UtilException("The inserted value (outputunit) has a non supported TimeUnit format");
		}

		/// <summary>
		/// Get a format string showing a value in unit with the precision of baseUnit.
		/// </summary>
		public static string GetUnitFormatter(TimeUnit unit, TimeUnit baseUnit)
		{
			// Digits needed to show a value in unit with the resolution of baseUnit, never
			// negative: microseconds with nanosecond base give 6 - 3 = 3, so "0.###".
			int decimals = Math.Max(0, GetUnitPrecision(unit) - GetUnitPrecision(baseUnit));
			// Zero decimals give "0.", which shows whole numbers.
			return "0." + new string('#', decimals);
		}

		/// <summary>
		/// Map a point of a linear scale onto a logarithmic scale.
		/// </summary>
		public static double FromLinToLogScale(double minLin, double maxLin, double minLog, double maxLog, double pointLin, double logBase)
		{
			// Exponent per linear step; minLog and maxLog must be positive and minLin must differ
			// from maxLin.
			double slope = Math.Log(maxLog / minLog, logBase) / (maxLin - minLin);
			// Scaled so that pointLin = maxLin returns maxLog, and pointLin = minLin returns
			// minLog.
			return maxLog / Math.Pow(logBase, slope * maxLin) * Math.Pow(logBase, slope * pointLin);
		}

		/// <summary>
		/// Map a point of a logarithmic scale onto a linear scale.
		/// </summary>
		public static double FromLogToLinScale(double minLin, double maxLin, double minLog, double maxLog, double pointLog, double logBase)
		{
			double slope = Math.Log(maxLog / minLog, logBase) / (maxLin - minLin);
			// Same factor as in FromLinToLogScale, so the two methods are inverses for the same
			// range and base.
			double factor = maxLog / Math.Pow(logBase, slope * maxLin);
			return Math.Log(pointLog / factor, logBase) / slope;
		}
	}

	/// <summary>
	/// Exception class for errors in Util project.
	/// </summary>
	[Serializable()]
	public class UtilException : Exception
	{
		/// <summary> Default constructor. </summary>
		/// <param name="message"> The exceptions message. </param>
		public UtilException(string message)
			: base(message)
		{
		}


	}


	/// <summary>
	/// Class for some useful functions for trasforming strings
	/// </summary>
	public static partial class UtilFunctions
	{
		/// <summary>
		/// To return a substring where Nullable.ToString() return "NULL".(for writing a nullable field into a string)
		/// </summary>
		/// <typeparam name="T"> This parameter is only for using this fanction for both value and Referring Type.
		/// for meaning of T see in https://learn.microsoft.com/en-us/dotnet/csharp/programming-guide/generics/generic-type-parameters</typeparam>
		/// <param name="input">Nullable value.</param>
		/// <returns>A string including input value as a string (using ToString) or "NULL"</returns>
		public static string NullableStructToString<T>(this Nullable<T> input) where T : struct
		{
			if(input.HasValue)
			{
				return input.Value.ToString();
			}
			else
			{
				return "NULL";
			}
		}

		/// <summary>
		/// Be aware that in this case we cannot specify if ob is a nullable type, class type or not.
		/// For this reason, "NULL" is returned only when ob is null.
		/// </summary>
		/// <param name="ob">A referring object</param>
		/// <returns>"NULL" or ob's value.</returns>
		public static string NullableObjToString(object ob)
		{
			if (ob != null)
            {
				return ob.ToString();
			}
            else
            {
				return "NULL";
			}
		}

		/// <summary>
		/// Change a boolean value into enabled or disabled
		/// </summary>
		/// <param name="stat"> a boolean status </param>
		/// <returns>if stat is true "enabled" else "disabled"</returns>
		public static string StatusToString(this bool stat)
		{
			if(stat)
                return "enabled";
			else
				return "disabled";

		}

		/// <summary>
		/// Get the value of a field in relation to its description.
		/// </summary>
		/// <typeparam name="T">The enumeration type</typeparam>
		/// <param name="description">The description.</param>
		/// <returns>The enumeration element for the corresponding description</returns>
		public static T GetValueFromDescription<T>(this string description)
		{
			foreach( var field in typeof(T).GetFields())
			{
				// Fields with a Description match only on that text; fields without one match on
				// their name.
				if(Attribute.GetCustomAttribute(field, typeof(System.ComponentModel.DescriptionAttribute)) is System.ComponentModel.DescriptionAttribute attribute)
				{
					if( attribute.Description == description)
					{
						// Enum values are static fields, so no instance is passed.
						return (T)field.GetValue(null);
					}
				}
				else if (field.Name == description)
                {
					return (T)field.GetValue(null);
				}
			}
			// Thrown when no field matches, including a differing case.
			throw new UtilException("Description not found");
		}

		public static string GetDescription<T>(this T enumerationValue) where T : struct
		{
			// Falls back to ToString when the value has no named member or no Description.
			System.Reflection.MemberInfo[] memberInfo = enumerationValue.GetType().GetMember(enumerationValue.ToString());
			if (memberInfo.Length > 0)
			{
				object[] customAttributes = memberInfo[0].GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
				if (customAttributes.Length > 0)
				        return ((System.ComponentModel.DescriptionAttribute)customAttributes[0]).Description;
			}
			return enumerationValue.ToString();
		}

		/// <summary>
		/// Use ICMP to ping an ip address or hostname
		/// </summary>
		/// <param name="nameOrAddress"> Destination IP address or host name</param>
		/// <param name="timeoutMs"> Milliseconds to wait before timing out. Default is 5 seconds.</param>
		/// <returns>True if there is a device that responds to nameOrAddress </returns>
		public static bool PingHost(string nameOrAddress, int timeoutMs = 5000)
		{
			using System.Net.NetworkInformation.Ping pingSender = new System.Net.NetworkInformation.Ping();

			try
			{
				// Waits up to timeoutMs; replies other than Success, such as TimedOut, return
				// false.
				var reply = pingSender.Send(nameOrAddress, timeoutMs);
				return reply.Status == System.Net.NetworkInformation.IPStatus.Success;

			}
			catch (System.Net.NetworkInformation.PingException)
            {
				// Only PingException is caught; other exceptions still propagate.
				return false;
			}
		}

		/// <summary>
		/// Groups digits in threes with spaces, for example -1234567 gives "-1 234 567"; null gives
		/// "-".
		/// </summary>
		public static string IntFormatter(long? value)
        {
			if (!value.HasValue)
				return "-";
            string prefix = "";
			string output = "";
            if (value == 0)
				return "0";
			if(value < 0)
            {
				prefix = "-";
				// long.MinValue cannot be negated and stays negative, so the loop below is
				// skipped.
				value = -value;
			}
			while (value > 0)
            {
				string toAdd = ( value % 1000).ToString();
				value /= 1000;
				if (output.Length > 0)
					output = " " + output;		
				// Only inner groups are zero-padded, so 1005 becomes "1 005" while the leading
				// group stays unpadded.
				if(value > 0)
                {
					toAdd = toAdd.PadLeft(3, '0');
					output = toAdd + output;

				}
				else
                {
					output = toAdd + output;
				}
			}
			output = prefix + output;
			return output;

		}
		public static string FullPath(string path)
		{
			// Only paths starting with ".." are resolved against the entry assembly location;
			// paths shorter than two characters throw.
			if (path.Substring(0, 2) == "..")
			{
				Uri address = new Uri(
							   new Uri(System.Reflection.Assembly.GetEntryAssembly().Location),
							   path);
				path = address.LocalPath;
			}
			return path;
		}

	}
}