/*
 * Festival trading window with four export slots the player fills with items to sell and a
 * restocked list of items to buy. The slots live in exportItemArray: AddItem sets them, ItemUpdate
 * trims them when the inventory loses items, and Refresh checks them against the inventory while
 * also showing pending coins and the import list. TryOpen gates opening on level, festival repair
 * and availability. OnOpen wires the buttons, the inventory event and a once-a-second countdown
 * coroutine to the next restock hour, and OnClose undoes all of that. SendOrder sells the filled
 * slots; TryReRoll pays gems to regenerate the stock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine.UI;
using UnityEngine;

public class UINewFestivalInterface : WindowBase
{
    [SerializeField] private Button closeButton;
    [SerializeField] private GUIList itemsExport;
    [SerializeField] private Text timeExport;
    [SerializeField] private GameObject textExport;
    [SerializeField] private GUIList itemsImport;
    [SerializeField] private Text timeImport;
    [SerializeField] private Button sendOrder;
    [SerializeField] private Button ResetItemsButton;
    [SerializeField] private Text SpeedPrice;
    /// <summary>
    /// Set in Awake, so the most recently awakened window is the one reachable statically.
    /// </summary>
    public static UINewFestivalInterface Instance;
    private Item[] exportItemArray = new Item[4];

    /// <summary>
    /// Builds a new list on every read holding only non-null slots in slot order; slots {A, null,
    /// B, null} give [A, B].
    /// </summary>
    private List<Item> exportItemList
    {
        get
        {
            List<Item> tmp = new List<Item>();
            foreach (var item in exportItemArray)
            {
                if (item != null)
                {
                    tmp.Add(item);
                }
            }
            return tmp;
        }
    }

    /// <summary>
    /// Продать
    /// </summary>
    private void SendOrder()
    {
        var sellItems = exportItemList;
        // Close and the slot reset happen only when Sell reports success; on failure the chosen
        // items stay in their slots.
        if (FestivalManager.Instance.Sell(sellItems))
        {
            Statistics.OrderDone("festival");
            Close();
            // Reset after Close, so the next opening starts with four empty slots.
            exportItemArray = new Item[4];
        }
    }

    /// <summary>
    /// переоткрытие фестиваля со скидкой
    /// </summary>
    private void TryReRoll()
    {
        // Charges SpeedPrice gems through Payment, with DoReRoll passed as the callback instead of
        // being called directly.
        Payment.Pay(new Item(Player.Current.Items.Gems.id, FestivalManager.Instance.SpeedPrice), StatisticTag.Festival, DoReRoll);
    }

    private void DoReRoll()
    {
        FestivalManager.Instance.GenerateItems();
        Refresh();
    }

    /// <summary>
    /// Добавить предмет для продажи
    /// </summary>
    /// <param name="item"></param>
    public void AddItem(Item item, int index)
    {
        // index must be 0 to 3; the slot is overwritten, then the window is opened.
        exportItemArray[index] = item;
        Open();
    }

    /// <summary>
    /// Сколько таких предметов уже продаётся
    /// </summary>
    /// <param name="pItem"></param>
    /// <returns></returns>
    public int ItemInListCount (Item pItem)
    {
        // Sums Count over every slot holding the same id; slots of 3 and 2 of one item give 5.
        int itemCount = 0;
        foreach (var item in exportItemArray)
        {
            if (item != null && pItem.id == item.id)
            {
                itemCount += (int)item.Count;
            }
        }
        return itemCount;
    }

    /// <summary>
    /// Checks run in order and each refusal returns false: a level below the festival level shows a
    /// notice, an unrepaired festival opens the repair dialog, and an unavailable festival opens
    /// the progress window instead.
    /// </summary>
    protected override bool TryOpen()
    {
        if (Player.Current.level < FestivalManager.Instance.Level)
        {
            SoaringText.instance.Init(FestivalManager.Instance.Level, 1);
            return false;
        }

        if (!Player.Current.Quests.FestivalIsRepaired)
        {
            UIRepairFestival.Show(Player.Current.Quests.FestivalRepairItems, () => { Player.Current.Quests.TryRepairFestival(); });
            return false;
        }


        if (FestivalManager.Instance.IsAvailable)
        {
            // Only this path refreshes the contents before the window opens.
            Refresh();
            return true;
        }

        Open<UIProgressInterface>(Festival.Instance.FestivalEntityBase);
        return false;
    }

    //Корутина обновления фестиваля
    public IEnumerator RefreshImport(int closestHour)
    {
        // One WaitForSeconds object is reused for every wait in the loop.
        var sec = new WaitForSeconds(1f);
        var tTime = TimeSpan.Zero;

        while (true)
        {
            int nextHour = Clocks.GetClosestHour(FestivalManager.Instance.RestockHours);
            // The target is today at nextHour, or tomorrow if that hour is the current one or
            // already past; at 14:30 with nextHour 9 the target is 09:00 next day, 18.5 hours
            // away.
            var nextTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, nextHour, 0, 0);
            if (nextHour <= DateTime.Now.Hour)
            {
                nextTime += new TimeSpan(1, 0, 0, 0);
            }
            tTime = nextTime - DateTime.Now;
            timeImport.text = ((float)tTime.TotalSeconds).SecToTime();

            // When the hour passed in at start is reached, Refresh runs after an extra second, so
            // that pass waits two seconds in total.
            if (Player.Current.IsTimeReachedNow(closestHour))
            {
                yield return sec;
                Refresh();
            }
            yield return sec;
        }
    }

    //обновление списка продаж
    void Refresh()
    {
        // Works in three stages: reconcile export slots with the inventory, rebuild the import
        // list after Restock, then update wait time, labels and reroll price.
        int i = 0;
        var coins = FestivalManager.Instance.PendingCoins;
        //выставляем что хотим продать
        for (int j = i; j < exportItemArray.Length; j++)
        {
            var item = exportItemArray[j];
            // An empty slot gets id -1 and only positive ids are looked up, so its count is 0 and
            // it is shown empty.
            var id = item == null ? -1 : item.id;
            var count = id > 0 ? Player.Current.Items.ItemCount(id) : 0;
            var zzz = itemsExport.getElement(j, true) as FestivalBoxItem;

            if (exportItemArray[j] == null || count <= 0)
            {
                zzz.ShowEmpty();
                // Slots with nothing left in the inventory are cleared, so later exportItemList
                // reads skip them.
                exportItemArray[j] = null;
                // The coins of the last sale wait in the first empty box.
                if (coins != null)
                {
                    zzz.ShowCoin(coins);
                    coins = null;
                }
            }
            else
            {
                // A slot asking for more than the player owns is cut to the owned amount; 5
                // requested with 3 owned becomes 3.
                if (exportItemArray[j].Count > count)
                    exportItemArray[j] = new Item(id, count);
                zzz.ShowItem(exportItemArray[j]);
            }
        }

        //очищаем список покупок
        itemsImport.Clear();

        //заполняем покупки
        FestivalManager.Instance.Restock();
        int k = 0;
        foreach (var item in FestivalManager.Instance.Items)
        {
            var zzz = itemsImport.getElement(k, true) as FestivalSellBoxItem;
            zzz.ShowItem(item);
            k++;
        }

        // Computed from the trimmed slot list; the time and its label show only when at least one
        // slot is filled.
        float time = FestivalManager.Instance.GetWaitTime(exportItemList);

        timeExport.text = time.SecToTime();
        textExport.SetActive(exportItemList.Count > 0);
        timeExport.enabled = exportItemList.Count > 0;
        SpeedPrice.text = FestivalManager.Instance.SpeedPrice.ToString();
    }

    public override void OnOpen()
    {
        // Listeners are added on every open and removed in OnClose, so they do not pile up across
        // openings.
        closeButton.onClick.AddListener(() => { Close(); });
        sendOrder.onClick.AddListener(SendOrder);
        ResetItemsButton.onClick.AddListener(TryReRoll);
        Player.Current.Items.ItemsUpdatedEvent += ItemUpdate;

        //запуск корутины фестиваля
        int closestHour = Clocks.GetClosestHour(FestivalManager.Instance.RestockHours);
        if (FestivalManager.Instance.IsAvailable)
            StartCoroutine(RefreshImport(closestHour));
    }

    private void ItemUpdate(int pId, int removedCount)
    {
        
        // Only a negative removedCount is handled; its magnitude, e.g. 4 for -4, is taken off
        // matching slots from the first slot onward.
        if (removedCount < 0)
        {
            int count = -1 * removedCount;
            for (int i = 0; i < exportItemArray.Length; i++)
            {
                var item = exportItemArray[i];
                if (item != null && item.id == pId && count > 0)
                {
                    if (item.Count > count)
                    {
                        int currentCountValue = (int)item.Count;
                        Item exportTemp = new Item(item.id, currentCountValue - count);
                        exportItemArray[i] = exportTemp;
                        count -= currentCountValue;
                    }
                    else
                    {
                        // A slot holding no more than the remaining amount is emptied and
                        // subtracted; removing 4 from slots of 3 and 5 empties the first, leaving
                        // 1 for the second.
                        count -= (int)item.Count;
                        exportItemArray[i] = null;
                    }
                }
            }
        }
    }

    public override void OnClose()
    {
        // Stops the countdown coroutine and detaches everything OnOpen attached.
        StopAllCoroutines();
        sendOrder.onClick.RemoveAllListeners();
        closeButton.onClick.RemoveAllListeners();
        ResetItemsButton.onClick.RemoveAllListeners();
        Player.Current.Items.ItemsUpdatedEvent -= ItemUpdate;
    }

    protected override void Awake()
    {
        // Instance is assigned before base.Awake runs.
        Instance = this;
        base.Awake();
    }
}
