// Stand-in for B83.ExpressionParser: Expression.Parse reads an arithmetic expression (+ - * / ^, brackets, System.Math
// functions such as abs, round, floor, min; the constants e and PI; any other name is a parameter) and Value
// evaluates it with the parameters' current values.
using System;
using System.Collections.Generic;

namespace B83.ExpressionParser
{
	public class Expression
	{
		readonly Dictionary<string, Parameter> parameters = new Dictionary<string, Parameter>();
		Func<double> root;

		public Dictionary<string, Parameter> Parameters
		{
			get { return parameters; }
		}

		public double Value
		{
			get { return root(); }
		}

		// Throws a FormatException on a text that is not an expression.
		public static Expression Parse(string text)
		{
			Expression expression = new Expression();
			expression.root = new ExpressionReader(text, expression.parameters).Read();
			return expression;
		}

		public override string ToString()
		{
			return "Expression (" + string.Join(", ", parameters.Keys) + ")";
		}
	}
}
