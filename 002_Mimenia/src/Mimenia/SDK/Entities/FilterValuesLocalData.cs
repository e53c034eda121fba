using UnityEngine;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// One entry's filter values: its own, then the global ones. Numbers, strings, bools and enums
	/// convert to the type asked for; an asset (a skeleton, a sprite...) is given as its Resources
	/// path. A missing or unconvertible value gives the default.
	/// </summary>
	public class FilterValuesLocalData
	{
		private readonly FilterValuesGlobalData global;
		private readonly JsonObject values;

		public FilterValuesLocalData(FilterValuesGlobalData _global, JsonObject _values)
		{
			global = _global;
			values = _values ?? new JsonObject();
		}

		public T GetValue<T>(string _name, T _default)
		{
			object value;
			if (!values.TryGetValue(_name, out value) && (global == null || global.Values == null || !global.Values.TryGetValue(_name, out value)))
				return _default;

			if (typeof(Object).IsAssignableFrom(typeof(T)))
			{
				var path = value as string;
				var asset = string.IsNullOrEmpty(path) ? null : Resources.Load(path, typeof(T));
				return asset != null ? (T)(object)asset : _default;
			}

			return JSONHelper.ConvertTo(value, _default);
		}
	}
}
