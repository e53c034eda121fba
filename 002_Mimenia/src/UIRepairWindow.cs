using System;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

// A repair window: the goods the repair takes and the button that starts it (the quest manager takes
// the goods and repairs). TWindow is the window itself, which Show finds among the windows.
public abstract class UIRepairWindow<TWindow> : WindowBase where TWindow : UIRepairWindow<TWindow>
{
	[SerializeField]
	private GUIList items;

	[SerializeField]
	private Button repairButton;

	[SerializeField]
	private Button closeButton;

	private Action onRepair;

	public static void Show(Item[] _items, Action _onRepair)
	{
		TWindow window = GUIManager.Instance.GetWindow<TWindow>();
		if (window == null)
		{
			return;
		}
		window.onRepair = _onRepair;
		if (window.items != null)
		{
			window.items.Clear();
			for (int i = 0; i < _items.Length; i++)
			{
				ItemPrefab prefab = window.items.getElement(i) as ItemPrefab;
				if (prefab != null)
				{
					prefab.Init(_items[i]);
				}
			}
		}
		window.Open();
	}

	public override void OnOpen()
	{
		repairButton.onClick.AddListener(Repair);
		closeButton.onClick.AddListener(() => Close(false));
		base.OnOpen();
	}

	public override void OnClose()
	{
		repairButton.onClick.RemoveAllListeners();
		closeButton.onClick.RemoveAllListeners();
		base.OnClose();
	}

	private void Repair()
	{
		Action repair = onRepair;
		onRepair = null;
		Close(false);
		repair.Execute();
	}
}
