/*
 * Settings of a component for one database entry and category key.
 */
namespace Mimenia.SDK.Entities
{
	public interface iComponentSettings
	{
		void Init(iComponent _owner, DatabaseEntry _data, string _categoryKey);

		string GetCategory();

		void Destroy();

		void OnGUIChanged();
	}
}
