/*
 * Keeps the component assets of one database. Create makes the manager itself a hidden sub-asset
 * of a Database. Each ComponentLink constructor creates its component as a hidden sub-asset of the
 * manager. Callers add, find, request or remove components by type or by instance. AddComponent
 * allows one link per exact type, and RequestComponent is its get-or-add form. Removal destroys
 * the component asset before it drops the link and marks the manager dirty.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

public class DBComponentManager : ScriptableObject
{
	[Serializable]
	public class ComponentLink
	{
		/// <summary>
		/// When null, the ComponentType getter fills this from the live component's runtime type.
		/// </summary>
		[SerializeField]
		private Type componentType;

		public ScriptableObject Component;

		/// <summary>
		/// _componentType must be a ScriptableObject type that implements iComponent, or the cast
		/// below yields null. OnCreate runs last, after the component has been named, hidden and
		/// attached to the owner asset.
		/// </summary>
		public ComponentLink(ScriptableObject _owner, Type _componentType)
		{
			ComponentType = _componentType;
			Component = CreateInstance(_componentType);
			Component.hideFlags = HideFlags.HideInHierarchy;

			var instance = Component as iComponent;
			Component.name = instance.NameShort();
			EditorTools.SetDirtySafe(Component);
			Debug.Log("Component " + instance.NameFull() + " created.");
			EditorTools.AddObjectToAsset(Component, _owner);

			instance.OnCreate();
		}

		public Type ComponentType
		{
			get
			{
				if (componentType == null)
				{
					componentType = Component.GetType();
				}
				return componentType;
			}
			set
			{
				componentType = value;
			}
		}

		public void Destroy()
		{
			Debug.Log("Component " + (Component as iComponent).NameFull() + " destroyed.");
			DestroyImmediate(Component, true);
		}
	}

	[SerializeField]
	private List<ComponentLink> _components = new List<ComponentLink>();

	/// <summary>
	/// Instances come only from Create, through CreateInstance.
	/// </summary>
	private DBComponentManager() { }

	public static DBComponentManager Create(Database _db)
	{
		var obj = CreateInstance<DBComponentManager>();
		obj.name = "components";
		obj.hideFlags = HideFlags.HideInHierarchy;
		EditorTools.AddObjectToAsset(obj, _db);

		return obj;
	}

	public iComponent AddComponent(Type _type)
	{
		// Duplicates are refused per exact type: the existing instance comes back with a warning,
		// and nothing new is created.
		var existing = _GetComponent(_type);
		if (existing != null)
		{
			Debug.LogWarning("Component " + existing.ComponentType.Name + " do already exist.");
			return existing.Component as iComponent;
		}

		var settings = new ComponentLink(this, _type);
		_components.Add(settings);
		EditorTools.SetDirtySafe(this);

		return settings.Component as iComponent;
	}

	public void RemoveComponent<TComp>() where TComp : iComponent
	{
		RemoveComponent(_GetComponent<TComp>());
	}

	public void RemoveComponent(iComponent _component)
	{
		RemoveComponent(_GetComponent(_component));
	}

	public void RemoveComponent(ComponentLink _component)
	{
		// The lookup overloads pass a missing component straight through, so removing something
		// absent does nothing.
		if (_component == null)
			return;

		_component.Destroy();
		_components.Remove(_component);

		EditorTools.SetDirtySafe(this);
	}

	private ComponentLink _GetComponent(iComponent _component)
	{
		return _components.Find(t => t.Component == _component);
	}

	private ComponentLink _GetComponent(Type _componentType)
	{
		return _components.Find(t => t.ComponentType == _componentType);
	}

	private ComponentLink _GetComponent<TComp>() where TComp : iComponent
	{
		// Matches the exact runtime type only, so a component that subclasses TComp is not found.
		return _components.Find(t => t.Component.GetType() == typeof(TComp));
	}

	public void CheckSelector(List<ScriptableObject> _selected)
	{
		for (int i = 0; i < _selected.Count; i++)
		{
			var comp = _selected[i];
			// After RemoveAt, i-- makes the loop check the item that shifted into the freed slot.
			// For example, in [a, x, b] with x unknown, x is removed at i=1, and the next pass
			// checks b at index 1.
			if (_components.Find(t => t.Component == comp) == null || comp == null)
			{
				_selected.RemoveAt(i--);
			}
		}
	}

	public List<iComponent> GetComponents()
	{
		var list = new List<iComponent>();
		foreach (var comp in _components)
		{
			list.Add(comp.Component as iComponent);
		}

		return list;
	}

	public TComp GetComponent<TComp>() where TComp : ScriptableObject, iComponent
	{
		var link = _GetComponent<TComp>();

		return link != null ? link.Component as TComp : null;
	}

	/// <summary>
	/// Unlike AddComponent, a component that already exists comes back without a warning.
	/// </summary>
	public iComponent RequestComponent(Type _type)
	{
		var existing = _GetComponent(_type);
		if (existing == null)
		{
			return AddComponent(_type);
		}

		return existing.Component as iComponent;
	}
}
