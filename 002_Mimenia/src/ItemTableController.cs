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
}
