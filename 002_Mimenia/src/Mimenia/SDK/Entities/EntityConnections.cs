/*
 * Collects the component assets a category uses from EntityDatabase: the parents' assets come
 * first, then the category's own, each asset once. At each level it checks required components
 * against that level's behaviour type. It returns null when there is no database or no settings
 * for the category.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	public static class EntityConnections
	{
		public static List<ScriptableObject> CategoryComponentList(EntityCategory _category)
		{
			EntityDatabase database = EntityDatabase.instance;
			if (database == null)
				return null;

			EntityDatabase.CategorySettings settings = database.GetSettings(_category);
			if (settings == null)
				return null;

			List<ScriptableObject> result = new List<ScriptableObject>();
			AddCategory(database, settings, result, new List<EntityCategory>());
			return result;
		}

		private static void AddCategory(EntityDatabase _database, EntityDatabase.CategorySettings _settings, List<ScriptableObject> _result, List<EntityCategory> _visited)
		{
			// The visited list stops parent loops, e.g. A whose parent is B whose parent is A.
			if (_settings == null || _visited.Contains(_settings.category))
				return;
			_visited.Add(_settings.category);

			if (_settings.parentCategory != EntityCategory.None && _settings.parentCategory != _settings.category)
				AddCategory(_database, _database.GetSettings(_settings.parentCategory), _result, _visited);

			foreach (ScriptableObject component in _settings.Components)
			{
				if (component != null && !_result.Contains(component))
					_result.Add(component);
			}

			Type behaviour = _settings.CustomBehaviour != null ? _settings.CustomBehaviour : _database.DefaultBehaviour;
			// This runs once per level, so the check sees the parents' assets plus this level's.
			EntityDatabase.CategorySettings.CheckRequiredComponents(behaviour, _result);
		}
	}
}
