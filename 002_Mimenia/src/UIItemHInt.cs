using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

// The hint about an item, opened from an item's button: its icon, its name and how many of it
// the player holds.
public class UIItemHInt : WindowBase
{
	[SerializeField]
	private Image icon;

	[SerializeField]
	private Text nameText;

	[SerializeField]
	private Text countText;

	[SerializeField]
	private Button closeButton;

	public void Init(Item _item)
	{
		if (_item == null)
		{
			return;
		}
		if (icon != null)
		{
			icon.sprite = _item.Data.icon;
		}
		if (nameText != null)
		{
			nameText.text = _item.name;
		}
		if (countText != null)
		{
			countText.text = Player.Current.Items.ItemCount(_item.id).ToString();
		}
		Open();
	}

	public override void OnOpen()
	{
		closeButton.onClick.AddListener(() => Close(false));
		base.OnOpen();
	}

	public override void OnClose()
	{
		closeButton.onClick.RemoveAllListeners();
		base.OnClose();
	}
}
