namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// Named values kept for database entries outside their own fields (population, the coin bonus
	/// of a fence, the skeleton of a view...): TGlobal holds the values every entry starts from and
	/// each entry's own values (TLocal), read once, on first use.
	/// </summary>
	public static class Filter<TGlobal, TLocal>
		where TGlobal : FilterValuesGlobalData, new()
		where TLocal : FilterValuesLocalData
	{
		private static TGlobal global;

		/// <summary>
		/// The entry's values; an entry with none of its own gets the global ones. Null only for no
		/// entry.
		/// </summary>
		public static TLocal GetLocals(DatabaseEntry _entry)
		{
			if (_entry == null)
				return null;

			if (global == null)
			{
				global = new TGlobal();
				global.Load();
			}

			return global.GetLocals(_entry) as TLocal;
		}
	}
}
