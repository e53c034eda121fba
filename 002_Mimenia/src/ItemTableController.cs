using Mimenia.SDK.Entities;
using UnityEngine;

// The table of a production building: the finished drops of its job queue lie on it as
// TableItems, and a tap on one claims that drop (one piece of it when SplitDrop).
public class ItemTableController : MonoBehaviour
{
	public bool SplitDrop;

	private EntityView view;

	public EntityView View
	{
		get
		{
			if (view == null)
			{
				view = GetComponentInParent<EntityView>();
			}
			return view;
		}
	}

	// The job queue whose drops lie on the table.
	public ComponentJobQueueData Data
	{
		get
		{
			return View != null && View.Entity != null ? View.Entity.GetData<ComponentJobQueueData>() : null;
		}
	}

	private TableItem[] items = new TableItem[0];

	private void OnEnable()
	{
		items = GetComponentsInChildren<TableItem>(true);
		foreach (TableItem item in items)
		{
			item.Owner = this;
		}
		ComponentJobQueueData.OnGlobalDropUpdate += OnDropUpdate;
		TableItem.OnClick += OnClick;
		if (Data != null)
		{
			OnDropUpdate(Data);
		}
	}

	private void OnDisable()
	{
		ComponentJobQueueData.OnGlobalDropUpdate -= OnDropUpdate;
		TableItem.OnClick -= OnClick;
	}

	// Each drop lies on a table item of its own, in order; the items left over are hidden.
	private void OnDropUpdate(ComponentJobQueueData _data)
	{
		if (_data != Data)
		{
			return;
		}
		EntityDrop[] drops = _data.GetDrop();
		for (int i = 0; i < items.Length; i++)
		{
			if (i < drops.Length)
			{
				items[i].Set(drops[i]);
			}
			else
			{
				items[i].Reset();
			}
		}
	}

	private void OnClick(TableItem _item)
	{
		if (_item.Owner == this)
		{
			_item.TryClaim();
		}
	}
}
