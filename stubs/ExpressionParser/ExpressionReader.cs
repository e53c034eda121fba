// Stand-in for B83.ExpressionParser's parser: a recursive-descent reader that turns the text into a function.
// expression := term (("+" | "-") term)*
// term       := unary (("*" | "/") unary)*
// unary      := ("-" | "+") unary | power
// power      := primary ("^" unary)?
// primary    := number | name "(" arguments ")" | name | "(" expression ")"
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace B83.ExpressionParser
{
	internal sealed class ExpressionReader
	{
		readonly string text;
		readonly Dictionary<string, Parameter> parameters;
		int pos;

		internal ExpressionReader(string text, Dictionary<string, Parameter> parameters)
		{
			this.text = text ?? "";
			this.parameters = parameters;
		}

		internal Func<double> Read()
		{
			Func<double> result = ReadSum();
			SkipSpaces();
			if (pos < text.Length)
				throw Error("unexpected '" + text[pos] + "'");
			return result;
		}

		FormatException Error(string message)
		{
			return new FormatException("Expression \"" + text + "\" at " + pos + ": " + message);
		}

		void SkipSpaces()
		{
			while (pos < text.Length && char.IsWhiteSpace(text[pos]))
				pos++;
		}

		bool Accept(char c)
		{
			SkipSpaces();
			if (pos < text.Length && text[pos] == c)
			{
				pos++;
				return true;
			}
			return false;
		}

		void Expect(char c)
		{
			if (!Accept(c))
				throw Error("'" + c + "' expected");
		}

		Func<double> ReadSum()
		{
			Func<double> left = ReadProduct();
			while (true)
			{
				if (Accept('+'))
				{
					Func<double> a = left, b = ReadProduct();
					left = () => a() + b();
				}
				else if (Accept('-'))
				{
					Func<double> a = left, b = ReadProduct();
					left = () => a() - b();
				}
				else
					return left;
			}
		}

		Func<double> ReadProduct()
		{
			Func<double> left = ReadUnary();
			while (true)
			{
				if (Accept('*'))
				{
					Func<double> a = left, b = ReadUnary();
					left = () => a() * b();
				}
				else if (Accept('/'))
				{
					Func<double> a = left, b = ReadUnary();
					left = () => a() / b();
				}
				else
					return left;
			}
		}

		Func<double> ReadUnary()
		{
			if (Accept('-'))
			{
				Func<double> a = ReadUnary();
				return () => -a();
			}
			if (Accept('+'))
				return ReadUnary();
			return ReadPower();
		}

		Func<double> ReadPower()
		{
			Func<double> left = ReadPrimary();
			if (Accept('^'))
			{
				Func<double> a = left, b = ReadUnary();
				return () => Math.Pow(a(), b());
			}
			return left;
		}

		Func<double> ReadPrimary()
		{
			SkipSpaces();
			if (pos >= text.Length)
				throw Error("unexpected end");
			char c = text[pos];
			if (Accept('('))
			{
				Func<double> inner = ReadSum();
				Expect(')');
				return inner;
			}
			if (char.IsDigit(c) || c == '.')
				return ReadNumber();
			if (char.IsLetter(c) || c == '_')
			{
				string name = ReadName();
				if (Accept('('))
					return ReadCall(name);
				if (string.Equals(name, "pi", StringComparison.OrdinalIgnoreCase))
					return () => Math.PI;
				if (string.Equals(name, "e", StringComparison.OrdinalIgnoreCase))
					return () => Math.E;
				Parameter parameter;
				if (!parameters.TryGetValue(name, out parameter))
					parameters[name] = parameter = new Parameter(name);
				return () => parameter.Value;
			}
			throw Error("unexpected '" + c + "'");
		}

		Func<double> ReadNumber()
		{
			int start = pos;
			while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
				pos++;
			if (pos < text.Length && (text[pos] == 'e' || text[pos] == 'E'))
			{
				int mark = pos++;
				if (pos < text.Length && (text[pos] == '+' || text[pos] == '-'))
					pos++;
				if (pos < text.Length && char.IsDigit(text[pos]))
					while (pos < text.Length && char.IsDigit(text[pos]))
						pos++;
				else
					pos = mark;
			}
			double value;
			if (!double.TryParse(text.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				throw Error("bad number");
			return () => value;
		}

		string ReadName()
		{
			int start = pos;
			while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_'))
				pos++;
			return text.Substring(start, pos - start);
		}

		// A System.Math function of that name (any case) taking that many numbers.
		Func<double> ReadCall(string name)
		{
			List<Func<double>> args = new List<Func<double>>();
			if (!Accept(')'))
			{
				do
					args.Add(ReadSum());
				while (Accept(','));
				Expect(')');
			}
			MethodInfo method = typeof(Math).GetMethods(BindingFlags.Public | BindingFlags.Static)
				.Where(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == args.Count)
				.Where(m => m.GetParameters().All(p => p.ParameterType == typeof(double) || p.ParameterType == typeof(int)))
				.Where(m => m.ReturnType == typeof(double) || m.ReturnType == typeof(int))
				.OrderBy(m => m.GetParameters().Count(p => p.ParameterType != typeof(double)) + (m.ReturnType == typeof(double) ? 0 : 1))
				.FirstOrDefault();
			if (method == null)
				throw Error("unknown function " + name + " with " + args.Count + " argument(s)");
			ParameterInfo[] info = method.GetParameters();
			Func<double>[] argArray = args.ToArray();
			return () =>
			{
				object[] values = new object[argArray.Length];
				for (int i = 0; i < argArray.Length; i++)
					values[i] = info[i].ParameterType == typeof(int) ? (object)(int)argArray[i]() : argArray[i]();
				return Convert.ToDouble(method.Invoke(null, values), CultureInfo.InvariantCulture);
			};
		}
	}
}
