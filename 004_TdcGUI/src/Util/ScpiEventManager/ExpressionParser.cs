/*
 * Sprache parsers are built from the bottom up: numbers and parenthesised sums make factors, and
 * an optional minus makes operands. ChainOperator folds terms and sums left to right, so 8 - 2 - 1
 * gives 5. ParseExpression requires the whole text to match and returns a lambda computing the
 * result as a double.
 */
using System;
using System.Globalization;
using System.Linq.Expressions;
using Sprache;

namespace Util.ScpiEventManager
{
	/// <summary>
	/// Arithmetic on numbers: + - * / unary minus and parentheses, with the usual precedence.
	/// </summary>
	static class ExpressionParser
	{
		static readonly Parser<Expression> Constant = Parse.DecimalInvariant.Token().Select(d => (Expression)Expression.Constant(double.Parse(d, CultureInfo.InvariantCulture)));

		static Parser<ExpressionType> Operator(char c, ExpressionType type) => Parse.Char(c).Token().Return(type);

		/// <summary>
		/// Parse.Ref delays reading Sum, which is declared later and still null when Factor is
		/// built.
		/// </summary>
		static readonly Parser<Expression> Factor = (from open in Parse.Char('(').Token() from e in Parse.Ref(() => Sum) from close in Parse.Char(')').Token() select e).Or(Constant);

		static readonly Parser<Expression> Operand = (from minus in Parse.Char('-').Token() from f in Factor select (Expression)Expression.Negate(f)).Or(Factor);

		static readonly Parser<Expression> Term = Parse.ChainOperator(Operator('*', ExpressionType.Multiply).Or(Operator('/', ExpressionType.Divide)), Operand, Expression.MakeBinary);

		static readonly Parser<Expression> Sum = Parse.ChainOperator(Operator('+', ExpressionType.Add).Or(Operator('-', ExpressionType.Subtract)), Term, Expression.MakeBinary);

		public static Expression<Func<double>> ParseExpression(string text)
		{
			return Expression.Lambda<Func<double>>(Sum.End().Parse(text));
		}
	}
}
