/*
 * Abstract ScriptableObject base for a collection of entries. Each instance registers itself by
 * runtime type so that GetFirstInstance can find it. Entries are looked up by id, grouped by
 * category through the subclass's GetCategory, and the largest id is cached in a serialized field.
 */
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

[ExecuteInEditMode]
public abstract class Database : ScriptableObject 
{

	/// <summary>
	/// Keyed by exact runtime type, so GetFirstInstance&lt;T&gt; looks up only the instance
	/// registered under T itself, not under its subclasses.
	/// </summary>
	private static Dictionary<System.Type, Database> instances = new Dictionary<System.Type, Database>();
	public static T GetFirstInstance<T>() where T : Database
	{
		return instances.GetOrDefault <System.Type, Database> (typeof(T)) as T;
	}
	public Database()
	{
		instances.Replace (GetType(), this);
	}



	[SerializeField]protected DatabaseEntry[] sortedEntries  = new DatabaseEntry[0];
	[SerializeField]DBComponentManager _components;





	public DBComponentManager Components
	{
		get
		{
			if (_components == null)
			{
				_components = DBComponentManager.Create(this);
				EditorTools.SetDirtySafe(this);
			}

			return _components;
		}
	}



	public List<DatabaseEntry> entries = new List<DatabaseEntry>();

	public DatabaseEntry this[int id]
	{
		get
		{
			// An id that IsInRange accepts for sortedEntries is used directly as an array
			// position; otherwise entries is scanned for an entry with a matching id.
			if(sortedEntries.IsInRange(id)) return sortedEntries[id];
			return entries.Find((DatabaseEntry t)=> t.id == id);
		}
	}
	public DatabaseEntry First()
	{
		return entries.Count > 0? entries[0] : null ;
	}


	public int count
	{
		get
		{
			return entries.Count;
		}
	}

	[SerializeField]protected int _maxID = -1;
	public int maxID
	{
		get
		{
			if(_maxID >=0) return _maxID;
			_maxID = FindMaxID();
			return _maxID;
		}
	}

	protected int FindMaxID()
	{
		int maxID = 0;
		foreach (var entry in entries)
		{
			if(entry.id > maxID) maxID = entry.id;
		}
		return maxID;
	}

	public override int GetHashCode()
	{
		int x = base.GetHashCode ();
		x += maxID * count;
		return x;
	}

	public List<DatabaseEntry> GetByCategory(byte _categoryIndex)
	{
		string cat = GetCategory (_categoryIndex);
		return entries.FindAll((DatabaseEntry e)=>e.GetCategoryKey() == cat);
	}
	public abstract string GetCategory(byte _index);
}
