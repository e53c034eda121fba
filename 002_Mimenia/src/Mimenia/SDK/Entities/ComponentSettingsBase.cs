/*
 * Base class for component settings assets. It stores the owning component, an optional database
 * entry and a category key. When the key is empty, GetCategory rebuilds it from the asset name. A
 * "def_<key>_<short>" name gives the key, any other "def" name gives "_global", and otherwise the
 * leading number is an entity id looked up in EntityDatabase. Destroy unregisters from the owner
 * before destroying the asset.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using JetBrains.Annotations;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	public class ComponentSettingsBase : ScriptableObject, iComponentSettings
	{
		[SerializeField]
		private ScriptableObject owner;
		public iComponent Owner
		{
			get { return owner as iComponent; }
			private set { owner = value as ScriptableObject; }
		}

		[CanBeNull]
		[SerializeField]
		private DatabaseEntry data;
		public DatabaseEntry Data
		{
			get { return data; }
		}


		private bool? gotDrawer;
		public bool GotDrawer
		{
			get
			{
				if (gotDrawer != null) return gotDrawer.Value;
				// The most-derived override of OnDatabaseGUI is what GetMethod returns, so any
				// override makes this true. The result is cached after the first read.
				return (gotDrawer = GetType().GetMethod("OnDatabaseGUI").DeclaringType != typeof (ComponentSettingsBase)).Value; //is drawn - is not equal to drawer declaring class
			}
		}

		public void Init(iComponent _owner, DatabaseEntry _data, [NotNull]string _categoryKey)
		{
			Owner = _owner;
			data = _data;
			// OnInit runs before categoryKey is stored, so categoryKey is still empty inside
			// OnInit.
			OnInit();
			categoryKey = _categoryKey;
			EditorTools.SetDirtySafe(this);
		}

		[SerializeField]
		private string categoryKey;

		public string GetCategory()
		{
			if (string.IsNullOrEmpty(categoryKey))
			{
				var nameSplit = name.Split('_');

				if (nameSplit[0] == "def")
				{
					// Only a three-part default name carries a category key.
					categoryKey = nameSplit.Length == 3 ? nameSplit[1] : "_global";
				}
				else
				{
					// int.Parse throws if the name does not start with a number.
					var entityID = int.Parse(nameSplit[0]);
					var data = EntityDatabase.instance[entityID];
					categoryKey = data.Category.ToString();
				}
			}
			return categoryKey;
		}

		private static readonly Dictionary<Type, FieldInfo[]> GlobalFields = new Dictionary<Type, FieldInfo[]>();

		public void OnGUIChanged()
		{
		}

		protected virtual void OnInit() { }

		public virtual void OnDatabaseGUI() { }

		public virtual void OnCategoryGUI() { }

		public void Destroy()
		{
			Debug.Log("Settings with name " + name + " destroyed.");
			// Owner must be set, as Init does.
			Owner.RemoveSettings(this);
			DestroyImmediate(this, true);
		}
	}
}
