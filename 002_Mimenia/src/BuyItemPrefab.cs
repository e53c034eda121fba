/*
 * Shows one required item as owned/needed and, when the player is short, offers to buy the missing
 * amount for hard currency. Init stores the item, a refresh callback and a statistic tag, sets the
 * icon and calls CheckEnough, which colors the count, toggles the ok mark and the buy button, and
 * prices the shortfall. The buy button runs BuyItem, which passes the item to
 * Payment.PurchaseShortage with a callback that runs the stored refresh action. Tapping the image
 * opens the item hint window for whatever item Init stored last.
 */
using Mimenia.SDK.Plugins;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;
using System;
using Mimenia.SDK.GUI;
using Mimenia.SDK;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Items;

public class BuyItemPrefab : ItemPrefab
{
    [SerializeField]
    protected Text price;

    [SerializeField]
    protected Button buyItemButton;

    [SerializeField]
    protected Image okImage;

    protected Item myItem;
    protected int gemPrice;
    protected Action refreshParent;
    [SerializeField]
    protected Button ImageButton;

    protected StatisticTag myStatisticTag;

    private void Awake()
    {
        // Without an image button the hint listener is never attached; the warning names the
        // object so the prefab can be found.
        if (ImageButton == null)
        {
            Debug.LogWarning("нет кнопки " + gameObject.name);
            return;
        }
        ImageButton.onClick.AddListener(() =>
        {
            GUIManager.Instance.GetWindow<UIItemHInt>().Init(myItem);
        });
    }

    protected void BuyItem()
    {
        Payment.PurchaseShortage(new List<Item>() { myItem }, myStatisticTag,
            () =>
            {
                refreshParent.Execute();
            }, null, gameObject);
    }

    protected virtual void CheckEnough()
    {
        int count = (int)myItem.Count;
        int playerCount = Player.Current.Items.ItemCount(myItem.id);
        bool enough = count <= playerCount;

        countText.color = enough ? GoodColor : BadColor;
        countText.text = playerCount + "/" + count;
        okImage.enabled = enough;
        // The buy button's parent is shown only while the player is short, and the ok image only
        // when they have enough.
        buyItemButton.transform.parent.gameObject.SetActive(!enough);

        if (!enough)
        {
            // Clearing listeners first keeps repeated CheckEnough calls from stacking several
            // BuyItem handlers on one button.
            buyItemButton.onClick.RemoveAllListeners();
            buyItemButton.onClick.AddListener(BuyItem);
            // Only the shortfall is priced: needing 5 and owning 2 prices an item of count 3.
            gemPrice = Payment.GetHardPrice(new Item(myItem.id, count - playerCount));
            price.text = gemPrice.ToString();
        }
    }

    public virtual void Init(Item item, Action refresh, Mimenia.SDK.Plugins.StatisticTag pStatisticTag)
    {
        myStatisticTag = pStatisticTag;
        refreshParent = refresh;
        myItem = item;

        image.sprite = ItemDatabase.instance[item.id].icon;

        CheckEnough();
    }



    public virtual void Init(QuestInfo quest, Item item, Action<QuestInfo> refresh)
    {

    }
}
