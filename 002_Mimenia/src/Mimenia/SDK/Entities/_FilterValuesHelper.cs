namespace Mimenia.SDK.Entities
{
	public static class _FilterValuesHelper
	{
		// An entry's filter value, or the default.
		public static T GetValue<T>(this DatabaseEntry _entry, string _name, T _default)
		{
			var locals = Filter<FilterValuesGlobalData, FilterValuesLocalData>.GetLocals(_entry);
			return locals != null ? locals.GetValue(_name, _default) : _default;
		}
	}
}
