using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

// Loading goods into a box of the festival's sale: shows the goods meant for the box and how
// many the player holds; OK puts them in the box (at most what is held), which brings the
// festival window back.
public class UILoadGoods : WindowBase
{
	[SerializeField]
	private Image icon;

	[SerializeField]
	private Text countText;

	[SerializeField]
	private Button okButton;

	[SerializeField]
	private Button closeButton;

	private Item goods;

	private int boxIndex;

	public static void Show(Item _goods, int _boxIndex)
	{
		UILoadGoods window = GUIManager.Instance.GetWindow<UILoadGoods>();
		if (window == null)
		{
			return;
		}
		window.goods = _goods;
		window.boxIndex = _boxIndex;
		bool any = _goods != null;
		if (window.icon != null)
		{
			window.icon.enabled = any;
			if (any)
			{
				window.icon.sprite = _goods.Data.icon;
			}
		}
		if (window.countText != null)
		{
			window.countText.text = any ? Player.Current.Items.ItemCount(_goods.id).ToString() : string.Empty;
		}
		window.Open();
	}

	// The goods picked for the box being loaded.
	public static void Show(Item _goods)
	{
		Show(_goods, GUIManager.Instance.GetWindow<UILoadGoods>().boxIndex);
	}

	public override void OnOpen()
	{
		okButton.onClick.AddListener(Load);
		closeButton.onClick.AddListener(() => Close(false));
		base.OnOpen();
	}

	public override void OnClose()
	{
		okButton.onClick.RemoveAllListeners();
		closeButton.onClick.RemoveAllListeners();
		base.OnClose();
	}

	private void Load()
	{
		Close(false);
		if (goods == null || UINewFestivalInterface.Instance == null)
		{
			return;
		}
		int held = Player.Current.Items.ItemCount(goods.id);
		if (held <= 0)
		{
			return;
		}
		int count = Mathf.Min((int)goods.Count, held);
		UINewFestivalInterface.Instance.AddItem(new Item(goods.id, count), boxIndex);
	}
}
