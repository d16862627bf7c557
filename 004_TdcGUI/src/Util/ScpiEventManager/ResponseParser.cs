using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Sprache;

namespace Util.ScpiEventManager
{
	/// <summary>
	/// Typed readings of the device's replies; ActionScpi picks one by its parser name. Each parser
	/// takes the whole reply (surrounding blanks allowed) and throws a ParseException otherwise.
	/// </summary>
	public static class ResponseParser
	{
		/// <summary>
		/// The device answers a command it refuses with "ERROR: reason".
		/// </summary>
		static readonly Parser<string> ErrorReply = Parse.IgnoreCase("ERROR").Then(_ => Parse.AnyChar.Many()).Token().Text();

		static readonly Parser<string> Sign = Parse.Chars("+-").Optional().Select(s => s.GetOrElse('+') == '-' ? "-" : "");

		static readonly Parser<long> Integer = from s in Sign from n in Parse.Number select long.Parse(s + n, CultureInfo.InvariantCulture);

		static readonly Parser<double> Real =
			from s in Sign
			from n in Parse.DecimalInvariant
			from e in Parse.Chars("eE").Then(_ => Integer).Optional()
			select double.Parse(s + n + "e" + e.GetOrElse(0), CultureInfo.InvariantCulture);

		static readonly Parser<double> TimeUnit =
			Parse.String("ps").Return(1d).Or(Parse.String("ns").Return(1e3)).Or(Parse.String("us").Return(1e6))
			.Or(Parse.String("ms").Return(1e9)).Or(Parse.String("s").Return(1e12)).Token();

		static Parser<T> Whole<T>(Parser<T> parser) => parser.Token().End();

		/// <summary>
		/// "[1, 2, 3]" or "1,2,3"; "[]" and "" give an empty list.
		/// </summary>
		static Parser<List<T>> Vector<T>(Parser<T> item) => Whole(
			from open in Parse.Char('[').Token().Optional()
			from items in item.Token().DelimitedBy(Parse.Char(',')).Optional()
			from close in Parse.Char(']').Token().Optional()
			select items.GetOrElse(Enumerable.Empty<T>()).ToList());

		/// <summary>
		/// Keeps an error reply whole and drops anything else (a setter's reply), so that only
		/// errors reach the event's results.
		/// </summary>
		public static string ErrorFilter(string message)
		{
			return ErrorReply.End().TryParse(message ?? "").WasSuccessful ? message : "";
		}

		public static readonly Parser<bool> BooleanParser = Whole(
			Parse.IgnoreCase("ON").Or(Parse.IgnoreCase("TRUE")).Or(Parse.String("1")).Return(true)
			.Or(Parse.IgnoreCase("OFF").Or(Parse.IgnoreCase("FALSE")).Or(Parse.String("0")).Return(false)));

		public static readonly Parser<long> IntParser = Whole(Integer);

		public static readonly Parser<double> DoubleParser = Whole(Real);

		/// <summary>
		/// A whole number gives a long, any other number a double.
		/// </summary>
		public static readonly Parser<object> NumberParser = IntParser.Select(n => (object)n).Or(DoubleParser.Select(d => (object)d));

		/// <summary>
		/// A time with an optional unit (ps, ns, us, ms, s; ps when none), read in picoseconds.
		/// </summary>
		public static readonly Parser<double> TimebaseParser = Whole(from value in Real from unit in TimeUnit.Optional() select value * unit.GetOrElse(1d));

		public static readonly Parser<List<long>> IntVectorParser = Vector(Integer);

		public static readonly Parser<List<double>> DoubleVectorParser = Vector(Real);

		public static readonly Parser<List<string>> StringVectorParser = Vector(Parse.CharExcept(",]").AtLeastOnce().Text().Select(s => s.Trim().Trim('\'', '"')));
	}
}
