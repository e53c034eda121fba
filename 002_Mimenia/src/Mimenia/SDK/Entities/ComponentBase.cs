/*
 * Generic base for a component asset. It owns the settings assets of type TSettings and tracks the
 * runtime data objects of type TData made for entities. MakeSettings and InitSettings create
 * settings, name them, register them in ExistingSettings and add them as sub-assets of the
 * Database. Default settings exist once globally and once per category key, each made on first
 * request. At runtime Init must run before Subscribe, because Subscribe and Unsubscribe call
 * delegates that Init builds from the ComponentUpdate attribute. Update then drives the per-frame
 * and per-second calls on the subscribed data.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	public abstract class ComponentBase<TSettings, TData> : ScriptableObject, iComponent
		where TSettings : ScriptableObject, iComponentSettings
		where TData : iComponentData, new()
	{
		private Action<TData> subscriptor;
		private Action<TData> unsubscriptor;
		public abstract string NameShort();

		public abstract string NameFull();

		[SerializeField]
		private Database owner;

		public Database Owner
		{
			get
			{
				if (owner == null)
				{
					// Found lazily through EditorTools when the serialized reference is empty.
					owner = EditorTools.FindOfType<Database>(this);
				}
				return owner;
			}
			set
			{
				owner = value;
			}
		}

		[SerializeField]
		private List<iComponentSettings> _existingSettings;

		public List<iComponentSettings> ExistingSettings
		{
			get
			{
				// Filled once from every TSettings that EditorTools finds. After that,
				// InitSettings and RemoveSettings keep the list current.
				if (_existingSettings == null)
				{
					_existingSettings = new List<iComponentSettings>();

					var existing = EditorTools.FindOfTypeAll<TSettings>(this);

					foreach (var setting in existing)
					{
						_existingSettings.Add(setting as TSettings);
					}
				}

				return _existingSettings;
			}
		}

		/// <summary>
		/// Used by child
		/// </summary>
		protected readonly List<TData> Objects = new List<TData>();

		private readonly List<TData> listUpdateSecond = new List<TData>();
		private readonly List<TData> listUpdateFrame = new List<TData>();

		/// <summary>
		/// Global settings for all entityes.
		/// </summary>
		[SerializeField]
		private ScriptableObject DefaultSettings;

		[SerializeField]
		List<ScriptableObject> DefaultSettings_values = new List<ScriptableObject>();

		[SerializeField]
		List<string> DefaultSettings_keys = new List<string>();

		protected virtual void OnInit() { }

		protected virtual void OnUpdate() { }

		public iComponentSettings GetDefaults(string _key)
		{
			// DefaultSettings_keys and DefaultSettings_values are parallel lists that share
			// indexes. A missing key such as "Decoration" creates settings named "def_Decoration_"
			// plus NameShort(). GetCategory can split that three-part name back into its key.
			var index = DefaultSettings_keys.IndexOf(_key);
			ScriptableObject result;

			if (index < 0)
			{
				// The null entry keeps MakeSettings from calling GetDefaults again.
				result = (TSettings)MakeSettings(null, Owner, "def_" + _key, _key);

				DefaultSettings_values.Add(result);
				DefaultSettings_keys.Add(_key);

				EditorTools.SetDirtySafe(this);
			}
			else
			{
				result = DefaultSettings_values[index];
			}

			return (iComponentSettings)result;
		}

		public iComponentSettings GetDefaults()
		{
			if (DefaultSettings == null)
			{
				// The global default gets the name "def_" plus NameShort(). GetCategory maps that
				// two-part name to "_global".
				DefaultSettings = (TSettings)MakeSettings(null, Owner, "def", "_global");
				EditorTools.SetDirtySafe(this);
			}

			return (iComponentSettings)DefaultSettings;
		}

		public void ClearDefaults(string _key)
		{
			int index = DefaultSettings_keys.IndexOf(_key);
			if (index >= 0)
			{
				// Settings Destroy also removes the asset from ExistingSettings through
				// RemoveSettings. Both parallel lists then lose the same index, which keeps them
				// aligned.
				GetDefaults(_key).Destroy();

				DefaultSettings_values.RemoveAt(index);
				DefaultSettings_keys.RemoveAt(index);
			}
		}

		public List<iComponentSettings> GetSettings()
		{
			return ExistingSettings;
		}

		public List<iComponentSettings> GetSettings(string _categoryKey)
		{
			var list = new List<iComponentSettings>();

			foreach (var perk in ExistingSettings)
			{
				// Filters by plain string equality against each settings asset's GetCategory().
				if (perk.GetCategory() == _categoryKey)
					list.Add(perk);
			}

			return list;
		}

		public virtual void OnCreate()
		{
			Debug.Log("Component is beeing created.");
		}

		protected virtual void OnDestroy()
		{
			Debug.Log("Component is beeings destroyed.");
			// Uses index 0 each time, because each Destroy removes that entry from
			// ExistingSettings through RemoveSettings. The loop runs once per entry counted at the
			// start.
			for (var i = ExistingSettings.Count - 1; i >= 0; i--)
			{
				ExistingSettings[0].Destroy();
			}
		}

		public void Init()
		{
			// Every call appends handlers again. Calling Init once keeps each data object in each
			// list once.
			subscriptor += i => Objects.Add(i);
			unsubscriptor += i => Objects.Remove(i);

			// ComponentUpdate is declared with Inherited = false, so only the concrete class's own
			// attribute is found.
			var attributes = GetType().GetCustomAttributes(typeof(ComponentUpdate), true);
			var upd = attributes.Length > 0 ? attributes[0] as ComponentUpdate : null;
			// The flags are tested bitwise, so a class can join both the per-frame and the
			// per-second lists.
			if (upd != null && (upd.events & UpdateEvent.PerFrame) > 0)
			{
				subscriptor += listUpdateFrame.Add;
				unsubscriptor += i => listUpdateFrame.Remove(i);
			}
			if (upd != null && (upd.events & UpdateEvent.PerSecond) > 0)
			{
				subscriptor += listUpdateSecond.Add;
				unsubscriptor += i => listUpdateSecond.Remove(i);
			}

			OnInit();
		}

		public void Update()
		{
			// Walks backwards so that a data object that removes itself during its call does not
			// make the loop skip another.
			for (var i = listUpdateFrame.Count - 1; i >= 0; i--)
			{
				listUpdateFrame[i].UpdateFrame();
			}

			// The per-second call gets the accumulated time, not exactly 1. For example, frames of
			// 0.4, 0.4 and 0.3 reach 1.1, so UpdateSecond(1.1) runs and the timer resets to 0.
			timer += Time.deltaTime;
			if (timer >= 1f)
			{
				for (var i = listUpdateSecond.Count - 1; i >= 0; i--)
				{
					listUpdateSecond[i].UpdateSecond(timer);
				}
				timer = 0f;
			}

			OnUpdate();
		}

		private float timer;

		public void ForceUpdate()
		{
			// Setting the timer to 1 makes the per-second pass fire on this call, whatever
			// deltaTime is.
			timer = 1f;
			Update();
		}

		public void Subscribe(iComponentData _data)
		{
			// Before Init the delegates are null, so this does nothing. Data that is not a TData
			// fails the cast.
			if (subscriptor != null)
				subscriptor((TData) _data);
		}

		public void Unsubscribe(iComponentData _data)
		{
			if (unsubscriptor != null)
				unsubscriptor((TData) _data);
		}

		private iComponentSettings InitSettings(TSettings _settings, [CanBeNull]DatabaseEntry _data, [NotNull]Database _db, string _name, [NotNull]string _categoryKey)
		{
			_settings.Init(this, _data, _categoryKey);
			// For example, a name of "42" becomes "42_" plus NameShort().
			_settings.name = _name + "_" + NameShort();
			_settings.hideFlags = HideFlags.HideInHierarchy;
			Debug.Log("Settings with name " + _settings.name + " created.");


			ExistingSettings.Add(_settings);
			EditorTools.SetDirtySafe(this);

			EditorTools.AddObjectToAsset(_settings, _db);

			return _settings;
		}

		private iComponentSettings MakeSettings([CanBeNull]DatabaseEntry _data, [NotNull]Database _db, string _name, [NotNull]string _categoryKey)
		{
			// With an entry given, this also fetches (or creates) that category's default and
			// calls OnGUIChanged on it, with GUI.changed set.
			var instance = (TSettings)CreateInstance(typeof(TSettings));
			InitSettings(instance, _data, _db, _name, _categoryKey);

			if (_data != null)
			{
				// Forse reinit here
				var def = GetDefaults(_categoryKey);
				UnityEngine.GUI.changed = true;
				def.OnGUIChanged();
			}

			return instance;
		}

		public iComponentSettings MakeSettings([NotNull]DatabaseEntry _data, [NotNull]Database _db, [NotNull]string _categoryKey)
		{
			return MakeSettings(_data, _db, _data.id.ToString(), _categoryKey);
		}

		public iComponentSettings DuplicateSettings([NotNull]iComponentSettings _settings, [NotNull]DatabaseEntry _entry)
		{
			// Instantiate copies the source settings. The copy is then re-registered under the new
			// entry's id and category, and unlike MakeSettings it does not touch the category
			// default.
			return InitSettings(Instantiate((TSettings)_settings), _entry, _entry.Owner, _entry.id.ToString(), _entry.GetCategoryKey());
		}

		public void RemoveSettings(iComponentSettings _settings)
		{
			// Only unregisters the asset. Destroying it is left to the settings' own Destroy.
			ExistingSettings.Remove(_settings);
			EditorTools.SetDirtySafe(this);
		}

		public iComponentData MakeData(EntityBase _entity)
		{
			var result = new TData();
			// TData.Init subscribes the new data to this component, so it joins Objects and any
			// update lists.
			result.Init(_entity, this);

			return result;
		}
	}
}
