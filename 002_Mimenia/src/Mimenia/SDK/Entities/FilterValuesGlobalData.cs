using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// The filter values of the game, from Resources/FilterValues.json: "global" holds the values
	/// every entry starts from, and each database (by its name, "Entities", "Items"...) an object of
	/// entry ids, each with the entry's own values:
	/// {"global": {"population": 0}, "Entities": {"12": {"population": 4, "coins": 150}}}.
	/// A missing file gives no values.
	/// </summary>
	public class FilterValuesGlobalData
	{
		public const string Path = "FilterValues";
		private const string GlobalKey = "global";

		private JsonObject data;
		private readonly Dictionary<DatabaseEntry, FilterValuesLocalData> locals = new Dictionary<DatabaseEntry, FilterValuesLocalData>();

		public JsonObject Values { get; private set; }

		public void Load()
		{
			locals.Clear();
			var asset = Resources.Load<TextAsset>(Path);
			data = asset != null ? JsonObject.FromJson(asset.text) : null;
			Values = data.Get<JsonObject>(GlobalKey, null) ?? new JsonObject();
		}

		public FilterValuesLocalData GetLocals(DatabaseEntry _entry)
		{
			if (_entry == null)
				return null;

			FilterValuesLocalData result;
			if (locals.TryGetValue(_entry, out result))
				return result;

			JsonObject own = null;
			if (_entry.Owner != null)
				own = data.Get<JsonObject>(_entry.Owner.name, null).Get<JsonObject>(_entry.id.ToString(), null);

			result = new FilterValuesLocalData(this, own);
			locals[_entry] = result;
			return result;
		}
	}
}
