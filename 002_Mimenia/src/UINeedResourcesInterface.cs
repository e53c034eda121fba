using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

// The shortage offer: lists what the player lacks and the gems that make up for it (the tag is
// the payment's; the confirm given by Payment already carries it). Buy runs the
// payment's confirm (which pays and closes the window); closing it any other way declines, but
// the game's quitting, which answers nothing.
public class UINeedResourcesInterface : WindowBase
{
	[SerializeField]
	private GUIList items;

	[SerializeField]
	private Text priceText;

	[SerializeField]
	private Button buyButton;

	[SerializeField]
	private Button closeButton;

	private Payment.EventHandler onConfirm;

	private Payment.EventHandler onDecline;

	private bool answered;

	public void Set(List<Item> _shortage, int _gemPrice, StatisticTag _tag, Payment.EventHandler _onConfirm, Payment.EventHandler _onDecline)
	{
		onConfirm = _onConfirm;
		onDecline = _onDecline;
		answered = false;
		if (priceText != null)
		{
			priceText.text = _gemPrice.ToString();
		}
		if (items != null)
		{
			items.Clear();
			for (int i = 0; i < _shortage.Count; i++)
			{
				ItemPrefab prefab = items.getElement(i) as ItemPrefab;
				if (prefab != null)
				{
					// A row shows what is missing (Init(Item) would set it against what is held).
					prefab.Init(_shortage[i].id, ((int)_shortage[i].Count).ToString());
				}
			}
		}
	}

	public override void OnOpen()
	{
		buyButton.onClick.AddListener(Buy);
		closeButton.onClick.AddListener(() => Close(false));
		base.OnOpen();
	}

	public override void OnClose()
	{
		buyButton.onClick.RemoveAllListeners();
		closeButton.onClick.RemoveAllListeners();
		if (!answered && !Player.IsQuitting)
		{
			answered = true;
			if (onDecline != null)
			{
				onDecline();
			}
		}
		onConfirm = null;
		onDecline = null;
		base.OnClose();
	}

	private void Buy()
	{
		if (answered)
		{
			return;
		}
		answered = true;
		Payment.EventHandler confirm = onConfirm;
		if (confirm != null)
		{
			confirm();
		}
		Close(false);
	}
}
