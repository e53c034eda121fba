using System.Collections.Generic;

namespace Mimenia.SDK
{
	public class JsonObject : Dictionary<string, object>
	{
		// Null for null, empty or invalid text, and for text whose root is not an object.
		public static JsonObject FromJson(string _json)
		{
			return JSONHelper.Parse(_json) as JsonObject;
		}

		// Null when a value cannot be written.
		public string ToJson()
		{
			return JSONHelper.ToJson(this);
		}

		public override string ToString()
		{
			return ToJson() ?? base.ToString();
		}
	}
}
