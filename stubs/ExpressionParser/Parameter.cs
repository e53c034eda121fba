// Stand-in for B83.ExpressionParser's Parameter: a named value an expression reads each time it is evaluated.
namespace B83.ExpressionParser
{
	public class Parameter
	{
		public Parameter(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
		public double Value { get; set; }
	}
}
