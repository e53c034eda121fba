using System;
using Mimenia.SDK.Quests;
using UnityEngine;

// The tile of an item to load for an order (a carriage, a festival slot): it shows the task's
// item, dimmed until the item is loaded; Refresh asks the owner to redraw.
public class LoadItemPrefab : ItemPrefab
{
	public OtherQuestTask Task { get; private set; }

	private Action refresh;

	private bool loaded;

	public virtual bool LoadedItem
	{
		set
		{
			loaded = value;
			if (image != null)
			{
				Color c = image.color;
				c.a = value ? 1f : 0.5f;
				image.color = c;
			}
		}
	}

	public bool IsLoaded
	{
		get { return loaded; }
	}

	public virtual void Init(OtherQuestTask _task, Action _refresh)
	{
		Task = _task;
		refresh = _refresh;
		if (_task != null && _task.Item != null)
		{
			Init(_task.Item);
		}
		LoadedItem = false;
	}

	public void Refresh()
	{
		refresh.Execute();
	}
}
