using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
	// A scrolled list of data entries shown through reused views: Set gives the entries, each one
	// gets a view from the pool (made from the item prefab), and views no longer needed go back
	// to the pool. OnItemShow and OnItemHide tell when a view starts and stops showing an entry.
	public class PooledScrollPanel : MonoBehaviour
	{
		public event Action<IPooledScrollPanelItem> OnItemShow;
		public event Action<IPooledScrollPanelItem> OnItemHide;

		// The view copied for the entries; it carries an IPooledScrollPanelItem component.
		[SerializeField]
		private GameObject itemPrefab;

		[SerializeField]
		private ScrollRect scroller;

		// The parent of the views; the scroller's content or this object.
		[SerializeField]
		private Transform content;

		private readonly List<object> infos = new List<object>();
		private readonly List<IPooledScrollPanelItem> shown = new List<IPooledScrollPanelItem>();
		private readonly Stack<IPooledScrollPanelItem> pool = new Stack<IPooledScrollPanelItem>();

		// The entry scrolled to last.
		public int ScrollIndex { get; private set; }

		public int Count
		{
			get { return infos.Count; }
		}

		public object this[int _index]
		{
			get { return infos[_index]; }
		}

		public void Set(object[] _infos, bool _resetScroll)
		{
			Set(new List<object>(_infos), _resetScroll);
		}

		public void Set(List<object> _infos, bool _resetScroll)
		{
			Clear();
			infos.AddRange(_infos);
			if (_resetScroll)
			{
				ScrollIndex = 0;
			}
			for (int i = 0; i < infos.Count; i++)
			{
				IPooledScrollPanelItem item = Take();
				if (item == null)
				{
					break;
				}
				item.Set(infos[i], i);
				shown.Add(item);
				OnItemShow.Execute(item);
			}
		}

		public void Clear()
		{
			for (int i = shown.Count - 1; i >= 0; i--)
			{
				IPooledScrollPanelItem item = shown[i];
				shown.RemoveAt(i);
				((Component)item).gameObject.SetActive(false);
				pool.Push(item);
				OnItemHide.Execute(item);
			}
			infos.Clear();
		}

		public void ScrollTo(int _index)
		{
			if (infos.Count == 0)
			{
				return;
			}
			ScrollIndex = Mathf.Clamp(_index, 0, infos.Count - 1);
		}

		// The view of the first entry that matches; with _scroll the list scrolls to it.
		public IPooledScrollPanelItem Find(Func<object, bool> _match, bool _scroll)
		{
			for (int i = 0; i < infos.Count; i++)
			{
				if (!_match(infos[i]))
				{
					continue;
				}
				if (_scroll)
				{
					ScrollTo(i);
				}
				foreach (IPooledScrollPanelItem item in shown)
				{
					if (item.Entry == infos[i])
					{
						return item;
					}
				}
				return null;
			}
			return null;
		}

		private IPooledScrollPanelItem Take()
		{
			IPooledScrollPanelItem item;
			if (pool.Count > 0)
			{
				item = pool.Pop();
			}
			else
			{
				if (itemPrefab == null)
				{
					return null;
				}
				Transform parent = content != null ? content : (scroller != null && scroller.content != null ? (Transform)scroller.content : transform);
				GameObject view = Instantiate(itemPrefab, parent);
				item = view.GetComponent<IPooledScrollPanelItem>();
				if (item == null)
				{
					Destroy(view);
					return null;
				}
			}
			((Component)item).gameObject.SetActive(true);
			return item;
		}
	}
}
