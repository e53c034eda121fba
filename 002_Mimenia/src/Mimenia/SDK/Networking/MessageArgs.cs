using System.Collections;
using System.Collections.Generic;

namespace Mimenia.SDK.Networking
{
	// The named arguments of a server request; adding a name twice keeps the last value.
	public class MessageArgs : IEnumerable<KeyValuePair<StoreParamName, string>>
	{
		private readonly Dictionary<StoreParamName, string> values = new Dictionary<StoreParamName, string>();

		public int Count
		{
			get { return values.Count; }
		}

		public void Add(StoreParamName _name, string _value)
		{
			values[_name] = _value;
		}

		public string Get(StoreParamName _name)
		{
			string value;
			return values.TryGetValue(_name, out value) ? value : null;
		}

		public IEnumerator<KeyValuePair<StoreParamName, string>> GetEnumerator()
		{
			return values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
