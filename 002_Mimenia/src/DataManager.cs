using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using UnityEngine;

// The game's data, loaded on first use from Resources (002_Mimenia/Resources/<name>.json):
// "Items", "Entities", "Generators" and "Tasks" hold a database, its settings as fields and its entries
// under "entries", each entry an object of its fields with "id" and "name"; "Levels" holds the
// fields of PlayerExperience ("levels"). A missing file gives an empty database. An entry's
// component settings (those of its category's components, made by the components as the editor
// makes them) are filled from its "settings": an object keyed by the settings' class name
// ("ComponentJobQueueSettings": {"RecipeList": [...]}).
public static class DataManager
{
	public const string ItemsPath = "Items";
	public const string EntitiesPath = "Entities";
	public const string GeneratorsPath = "Generators";
	public const string TasksPath = "Tasks";
	public const string LevelsPath = "Levels";
	public const string SettingsKey = "settings";

	private static ItemDatabase _items;
	private static EntityDatabase _entities;
	private static GeneratorDatabase _generators;
	private static TaskDatabase _tasks;
	private static PlayerExperience _levelData;

	public static ItemDatabase items
	{
		get
		{
			if (_items == null)
				_items = LoadDatabase<ItemDatabase, ItemData>(ItemsPath, (ItemDatabase db) => _items = db);
			return _items;
		}
	}

	public static EntityDatabase entities
	{
		get
		{
			if (_entities == null)
				_entities = LoadDatabase<EntityDatabase, EntityData>(EntitiesPath, (EntityDatabase db) => _entities = db);
			return _entities;
		}
	}

	public static GeneratorDatabase generators
	{
		get
		{
			if (_generators == null)
				_generators = LoadDatabase<GeneratorDatabase, GeneratorData>(GeneratorsPath, (GeneratorDatabase db) => _generators = db);
			return _generators;
		}
	}

	public static TaskDatabase tasks
	{
		get
		{
			if (_tasks == null)
				_tasks = LoadDatabase<TaskDatabase, TaskData>(TasksPath, (TaskDatabase db) => _tasks = db);
			return _tasks;
		}
	}

	public static PlayerExperience levelData
	{
		get
		{
			if (_levelData == null)
			{
				var holder = new GameObject("LevelData");
				UnityEngine.Object.DontDestroyOnLoad(holder);
				_levelData = holder.AddComponent<PlayerExperience>();
				SerializedFields.Fill(_levelData, LoadJson(LevelsPath));
				if (_levelData.levels == null)
					_levelData.levels = new SingleLevedData[0];
			}
			return _levelData;
		}
	}

	// The entry of the database that holds entries of _type (ItemData, EntityData, GeneratorData),
	// or null.
	public static DatabaseEntry FindEntry(Type _type, int _id)
	{
		if (_id < 0)
			return null;

		Database database = null;
		if (typeof(ItemData).IsAssignableFrom(_type))
			database = items;
		else if (typeof(EntityData).IsAssignableFrom(_type))
			database = entities;
		else if (typeof(GeneratorData).IsAssignableFrom(_type))
			database = generators;
		else if (typeof(TaskData).IsAssignableFrom(_type))
			database = tasks;

		if (database == null)
			return null;

		var entry = database[_id];
		return _type.IsInstanceOfType(entry) ? entry : null;
	}

	private static JsonObject LoadJson(string _path)
	{
		var asset = Resources.Load<TextAsset>(_path);
		if (asset == null)
			return null;

		var data = JsonObject.FromJson(asset.text);
		if (data == null)
			Debug.LogError("DataManager: " + _path + " is not a JSON object");
		return data;
	}

	// Makes the entry's settings for its category's components (DatabaseEntry.SettingsList) and fills
	// each from the data under its class name.
	private static void FillSettings(DatabaseEntry _entry, JsonObject _data)
	{
		var settings = _entry.SettingsList();
		if (_data == null)
			return;

		foreach (var pair in _data)
		{
			var setting = settings.Find((ComponentSettingsBase t) => t != null && t.GetType().Name == pair.Key);
			if (setting == null)
			{
				Debug.LogError("DataManager: " + _entry.name + " has no " + pair.Key + " (its category's components make no such settings)");
				continue;
			}
			SerializedFields.Fill(setting, pair.Value as JsonObject);
		}
	}

	// The database is handed to _store before its entries are filled, so entries that name other
	// entries of the same database (by id) find them.
	private static TDatabase LoadDatabase<TDatabase, TEntry>(string _path, Action<TDatabase> _store)
		where TDatabase : Database
		where TEntry : DatabaseEntry
	{
		var database = ScriptableObject.CreateInstance<TDatabase>();
		database.name = _path;
		_store(database);

		var data = LoadJson(_path);
		if (data == null)
			return database;

		var entriesData = data.Get<JsonArray>("entries", null);
		data.Remove("entries");
		SerializedFields.Fill(database, data);

		if (entriesData == null)
			return database;

		var created = new List<KeyValuePair<DatabaseEntry, JsonObject>>();
		foreach (var element in entriesData)
		{
			var entryData = element as JsonObject;
			if (entryData == null)
				continue;

			var entry = ScriptableObject.CreateInstance<TEntry>();
			entry.id = entryData.Get("id", database.entries.Count);
			entry.name = entryData.Get("name", typeof(TEntry).Name + entry.id);
			entry.Owner = database;
			database.entries.Add(entry);
			created.Add(new KeyValuePair<DatabaseEntry, JsonObject>(entry, entryData));
		}

		foreach (var pair in created)
		{
			SerializedFields.Fill(pair.Key, pair.Value);
			FillSettings(pair.Key, pair.Value.Get<JsonObject>(SettingsKey, null));
			if (pair.Key.icon == null)
				pair.Key.icon = Resources.Load<Sprite>("Icons/" + pair.Key.name);
			pair.Key.Init();
		}

		return database;
	}
}
