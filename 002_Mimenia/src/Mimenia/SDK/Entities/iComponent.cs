/*
 * The contract of a component type owned by a Database. It makes, copies and removes settings per
 * database entry and category key, and keeps defaults by key. It makes per-entity data through
 * MakeData, and Subscribe and Unsubscribe add and drop such data.
 */
using System.Collections.Generic;

namespace Mimenia.SDK.Entities
{
	public interface iComponent
	{
		Database Owner { get; set; }

		string NameShort();

		string NameFull();

		iComponentSettings GetDefaults(string _key);

		iComponentSettings GetDefaults();

		void ClearDefaults(string _key);

		List<iComponentSettings> GetSettings();

		List<iComponentSettings> GetSettings(string _categoryKey);

		void OnCreate();

		void Init();

		void Update();

		void ForceUpdate();

		void Subscribe(iComponentData _data);

		void Unsubscribe(iComponentData _data);

		iComponentSettings MakeSettings(DatabaseEntry _data, Database _db, string _categoryKey);

		iComponentSettings DuplicateSettings(iComponentSettings _settings, DatabaseEntry _entry);

		void RemoveSettings(iComponentSettings _settings);

		iComponentData MakeData(EntityBase _entity);
	}
}
