/*
 * A JSON list whose ToString gives JSON text, or List's own text when ToJson returns null.
 */
using System.Collections.Generic;

namespace Mimenia.SDK
{
	public class JsonArray : List<object>
	{
		public JsonArray() { }

		public JsonArray(int _capacity) : base(_capacity) { }

		public override string ToString()
		{
			return JSONHelper.ToJson(this) ?? base.ToString();
		}
	}
}
