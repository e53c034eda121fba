/*
 * Abstract ScriptableObject for one database record that keeps one settings object per component
 * from ComponentList, matched by NameShort. SettingsList rebuilds that list lazily whenever
 * isChanged is set, and SetChanged forces a rebuild. Duplicate copies the record with freshly made
 * settings, and OnDestroy destroys the settings it holds.
 */
using System.Collections.Generic;
using Candlelight;
using Mimenia.SDK.Entities;
using UnityEngine;

public abstract class DatabaseEntry : ScriptableObject, IPropertyBackingFieldCompatible, System.ICloneable
{
	public Sprite icon;
	[SerializeField]Database owner;
	public Database Owner
	{get
		{
			if(owner == null) owner = EditorTools.FindOfType<Database>(this);
			return owner;}
		set{owner = value;}}

	public int id = -1;
	public abstract List<ScriptableObject> ComponentList();

	/// <summary>
	/// Starts true so that the first SettingsList call builds settings for every component.
	/// </summary>
	[SerializeField]protected bool isChanged = true;
	public bool IsChanged{get{return isChanged;}}

	[SerializeField]public List<ComponentSettingsBase>settingsList = new List<ComponentSettingsBase>();

	protected DatabaseEntry()
	{}

	public void SetChanged()
	{
		isChanged = true;
		SettingsList();
	}
    
    public virtual void Init()
    {
    }
	protected void SettingsFree()
	{
		foreach (var setting in settingsList)
		{
			setting.Destroy();
		}
		settingsList.Clear();
	}

	/// <summary>
	/// Instantiate clones this record, then the settings list is rebuilt so that each setting's
	/// Owner makes a new one for the duplicate; for example, an unnamespaced class Weapon given new
	/// id 12 gets the name Weapon12.
	/// </summary>
	public virtual DatabaseEntry Duplicate(int _newID)
	{
		DatabaseEntry duplicate = GameObject.Instantiate(this) as DatabaseEntry;
		duplicate.id = _newID;
		duplicate.name = this.GetType().ToString() + _newID;
		duplicate.settingsList = new List<ComponentSettingsBase>();
		foreach (var setting in settingsList)
		{
			var newSettings = setting.Owner.DuplicateSettings(setting, duplicate);
			duplicate.settingsList.Add((ComponentSettingsBase)newSettings);
		}
		
		return duplicate;
	}

	public abstract string GetCategoryKey();
	public abstract byte GetCategoryID();
	public abstract void SetCategory(byte _categoryID);
	
	
	public void ApplyGlobals()
	{
		
		GUI.changed = true;
		foreach (iComponent comp in ComponentList())
		{
			comp.GetDefaults(GetCategoryKey()).OnGUIChanged();
		}
	}
	public List<ComponentSettingsBase> SettingsList()
	{
		if(!isChanged)
		{
			return settingsList;
		}
		List<ScriptableObject> components = ComponentList();
		// Without a component list nothing is changed and isChanged stays true, so the next call
		// tries again.
		if (components == null) 
		{
			return settingsList;
		}
		// Walks backwards so that RemoveAt does not shift entries still to be checked; null
		// settings and settings whose Owner matches no component by NameShort are dropped, and the
		// non-null ones are destroyed first.
		for (int index = settingsList.Count-1; index >= 0; index--)
		{
			ComponentSettingsBase setting = settingsList[index];
			if(setting == null || components.Find(
					(ScriptableObject t)=> 
						{
							return ((iComponent)(t)).NameShort() == setting.Owner.NameShort();
						}
					) == null
				)
			{
				if(setting != null) setting.Destroy();
				settingsList.RemoveAt(index);
			}
		}

		// Adds settings only for components that lack one; two components with the same NameShort
		// share the first one's settings.
		foreach (iComponent comp in components)
		{
			ComponentSettingsBase setting = 
			settingsList.Find((ComponentSettingsBase t)=> {
				return t.Owner.NameShort() == comp.NameShort();});
			if(setting != null) continue;
			
			setting = (ComponentSettingsBase)comp.MakeSettings(this, Owner, GetCategoryKey());
			settingsList.Add(setting);
		}
		isChanged = false;
		EditorTools.SetDirtySafe(this);
		return settingsList;
	}

	protected virtual void OnDestroy()
	{
		SettingsFree();
	}
	

	public ComponentSettingsBase GetSettings(iComponent _component)
	{
		return settingsList.Find(
			(ComponentSettingsBase t)=> {return t.Owner.NameShort() == _component.NameShort();});
	}
	public TSettingsType GetSettings<TSettingsType>() where TSettingsType : ComponentSettingsBase
	{
		return settingsList.Find((ComponentSettingsBase t)=>t.GetType() == typeof(TSettingsType)) as TSettingsType;
	}

	public object Clone()
	{
		return this;
	}

	public override int GetHashCode()
	{
		return id.GetHashCode();
	}

	public int GetSerializedPropertiesHash()
	{
		return GetHashCode();
	}
}
