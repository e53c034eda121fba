using System;

namespace Mimenia.SDK.Quests
{
	// A formula set in the inspector, such as "60 + L * 5"; its arguments are named by
	// ExpressionArgument attributes on the field.
	[Serializable]
	public class Expression
	{
		public string Text;

		public Expression(string _text)
		{
			Text = _text;
		}
	}
}
