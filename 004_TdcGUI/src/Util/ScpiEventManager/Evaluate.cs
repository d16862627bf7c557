/*
 * Computes a double by compiling and running the parsed expression string.
 */
using System.Linq.Expressions;

namespace Util.ScpiEventManager
{
	static class Evaluate
	{
		public static double FromString(string text)
		{
			return ExpressionParser.ParseExpression(text).Compile()();
		}
	}
}
