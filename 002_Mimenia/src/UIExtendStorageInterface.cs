/*
 * A window that offers a storage capacity upgrade. On open it fills the progress bar, the
 * next-size text and the list of price items. The extend button closes the window and tries the
 * upgrade; on failure, the purchase shortage flow can retry ExtendStorage or open the bank.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using System.Collections;

public class UIExtendStorageInterface : WindowBase
{
	private const string locale_key = "increase_space";
	[SerializeField]
	private Button closeButton;
	[SerializeField]
	private Button extendButton;
	[SerializeField]
	private StorageProgressBar progressBar;
	[SerializeField]
	private Text text;
	[SerializeField]
	private GUIList items;

	protected override void Awake()
	{
		closeButton.onClick.AddListener(CloseWindow);
		extendButton.onClick.AddListener(ExtendStorageButton);
		base.Awake();
	}

	private void CloseWindow()
	{
		this.Close(false);
	}

	private void ExtendStorageButton()
	{
		Close(false);
		ExtendStorage();
    }

    private void ExtendStorage()
    {
		if (Player.Current.Items.TryUpgrade()) 
		{
			Statistics.TrackEvent("Monetization", "extend", "storage", "rubyAmount", 0, "size", Player.Current.Items.Size);
		}
		else
			Payment.PurchaseShortage(Player.Current.Items.UpgradePrice(), StatisticTag.UPGRADE_STORAGE, ExtendStorage, ShowBank, null);
	}

	void ShowBank()
	{
		UIBank.ShowGem(StatisticTag.UPGRADE_STORAGE);
	}
    public static void Show()
	{
		GUIManager.Instance.GetWindow<UIExtendStorageInterface>().Open();
		Statistics.TrackEvent("Info", "open", "ExtendStorageInterface");
	}

	void CheckTick(System.Collections.IList needs)
	{
		bool isAvailable = true; 
		foreach (Mimenia.SDK.Items.Item item in needs)
		{
			int needCnt = (int) item.Count;
			int currentCnt = Player.Current.Items.ItemCount(item.id);
			isAvailable &= needCnt <= currentCnt;
		}
        extendButton.GetComponent<SpriteToggle>().Active = isAvailable;
	}
    void LoadItems(bool open = false){
		if (open)
		{
            this.Open();
		}
		progressBar.calcProgress(Player.Current.Items.StorageItemsCount(), Player.Current.Items.Size);
		text.text = Language.Get(locale_key) + " " + Player.Current.Items.NextSize;
		CheckTick(Player.Current.Items.UpgradePrice());
        int pos = 0;
        foreach (Mimenia.SDK.Items.Item item in Player.Current.Items.UpgradePrice())
		{
			(items.getElement(pos, true) as BuyItemPrefab).Init(item, () => {
				LoadItems(true);
            }, StatisticTag.UPGRADE_STORAGE);
            pos++;
		}
	}

    public override void OnOpen(){
		LoadItems();
	}
}
