/*
 * Init fills in the picture, the name and the goods list and keeps the tame callback. Opening
 * wires the buttons; closing unwires them and drops the callback.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

// Taming a pet: its picture and name, the goods it asks for, and the button that tames it (the
// pet takes the goods itself).
public class UITamePets : WindowBase
{
	[SerializeField]
	private Image image;

	[SerializeField]
	private Text nameText;

	[SerializeField]
	private GUIList items;

	[SerializeField]
	private Button tameButton;

	[SerializeField]
	private Button closeButton;

	private Action onTame;

	public void Init(Sprite _image, string _name, List<Item> _components, Action _onTame)
	{
		onTame = _onTame;
		if (image != null)
		{
			image.sprite = _image;
		}
		if (nameText != null)
		{
			nameText.text = _name;
		}
		if (items != null)
		{
			items.Clear();
			// One list element per component; an element that isn't an ItemPrefab stays blank.
			for (int i = 0; i < _components.Count; i++)
			{
				ItemPrefab prefab = items.getElement(i) as ItemPrefab;
				if (prefab != null)
				{
					prefab.Init(_components[i]);
				}
			}
		}
	}

	public override void OnOpen()
	{
		tameButton.onClick.AddListener(Tame);
		closeButton.onClick.AddListener(() => Close(false));
		base.OnOpen();
	}

	public override void OnClose()
	{
		tameButton.onClick.RemoveAllListeners();
		closeButton.onClick.RemoveAllListeners();
		onTame = null;
		base.OnClose();
	}

	private void Tame()
	{
		// Copied to a local first, because OnClose clears onTame and Close comes before the call.
		Action tame = onTame;
		Close(false);
		tame.Execute();
	}
}
