/*
 * Runs the storage window. StorageSettings resets the tabs and item panel, rewires the buttons,
 * refreshes the capacity bar and rebuilds every category's subcategories, then opens on the third
 * category. Choosing a category goes through changeCategory, which restarts the ShowCurrent
 * coroutine. That coroutine redraws the tabs, waits one frame, and fills the scroll panel from the
 * category's first subcategory. Subcategories carry either entity ids or item ids, and ShowCurrent
 * picks its branch by whether entetys is null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIStorage : WindowBase
{
    /// <summary>
    /// A category's index here is its tab number, and OnTabClick looks categories up by that index.
    /// </summary>
    [SerializeField] StorageCategories[] Categories;
    [SerializeField] GameObject closeStorageButton;
    [SerializeField] Button closeButton;
    [SerializeField] Button shopButton;
    [SerializeField] GroupLayoutPool tabs;
    [SerializeField] PooledScrollPanel items;
    [SerializeField] Sprite[] tabImages;
    [SerializeField] Sprite[] priceImages;
    [SerializeField] Text titleText;
    [SerializeField] ScrollRect scroller;
    [SerializeField] StorageProgressBar storageProgress;
    [SerializeField] Button extendStorageButton;
    private StorageCategories currentCat;
    private StorageSubCategory currentSubCat;
    List<ShopItem> allItems = new List<ShopItem>();
    private int currentCatNo;
    public static UIStorage current;
    /// <summary>
    /// False until the tabs have been built with Init; after that, FillTabs only updates which tab
    /// is selected. StorageSettings clears it together with the tab pool.
    /// </summary>
    private bool loadTabs = false;
    public static bool IsLoadItems
    {
        get;
        set;
    }
    /// <summary>
    /// Rebuilds SubCategories for each category into at most two entries: first the stored entities
    /// of its EntityCategory list, then the item types of its ItemCategory list. A group that comes
    /// out empty adds no entry, so a category ends with zero, one or two subcategories.
    /// </summary>
    private void LoadEntAndItems()
    {
        foreach (StorageCategories current in this.Categories)
        {
            List<StorageSubCategory> list = new List<StorageSubCategory>();
            List<EntityData> list2 = new List<EntityData>();
            EntityCategory[] entityCategory = current.EntityCategory;
            for (int i = 0; i < entityCategory.Length; i++)
            {
                list2.AddRange(Player.Current.Entities.GetEntitiesInStorage(entityCategory[i]));
            }
            StorageSubCategory storageSubCategory = new StorageSubCategory();
            if (list2.Count > 0)
            {
                // The first entity found supplies the icon; items stays null so ShowCurrent treats
                // this as an entity subcategory.
                storageSubCategory.icon = list2[0].icon;
                storageSubCategory.items = null;
                List<int> list3 = new List<int>();
                // Walked from the last entity to the first and collected through AddOnce.
                for (int j = list2.Count - 1; j >= 0; j--)
                {
                    list3.AddOnce(list2[j].id);
                }
                storageSubCategory.entetys = list3.ToArray();
                list.Add(storageSubCategory);
            }
            List<Item> list4 = new List<Item>();
            ItemCategory[] itemCategory = current.ItemCategory;
            for (int j2 = 0; j2 < itemCategory.Length; j2++)
            {
                List<Item> itemTypesByCategory = Player.Current.Items.GetItemTypesByCategory(itemCategory[j2]);
                // Categories for which GetItemTypesByCategory returns null are skipped.
                if (itemTypesByCategory != null)
                {
                    list4.AddRange(itemTypesByCategory);
                }
            }
            StorageSubCategory storageSubCategory2 = new StorageSubCategory();
            if (list4.Count > 0)
            {
                storageSubCategory2.icon = list4[0].Data.icon;
                storageSubCategory2.items = new int[list4.Count];
                storageSubCategory2.entetys = null;
                // Each id keeps its own index, so despite the backward loop the item order matches
                // list4.
                for (int k = list4.Count - 1; k >= 0; k--)
                {
                    storageSubCategory2.items[k] = list4[k].id;
                }
                list.Add(storageSubCategory2);
            }
            current.SubCategories = list.ToArray();
        }
    }
    private void changeCategory(StorageCategories cat = null, StorageSubCategory subCat = null)
    {
        this.isLoading = true;
        // A null category falls back to the first one; currentCatNo then drives the tab highlight
        // in FillTabs.
        this.currentCat = (cat ?? this.Categories[0]);
        this.currentCatNo = this.Categories.IndexOf(this.currentCat);
        this.titleText.text = this.currentCat.name.Localize();
        // Stopping running coroutines keeps an earlier ShowCurrent from filling the panel after a
        // new category was chosen.
        base.StopAllCoroutines();
        base.StartCoroutine(this.ShowCurrent());
    }
    public IEnumerator ShowCurrent()
    {
        this.allItems.Clear();
        this.FillTabs(this.currentCatNo);
        yield return null;
        if (this.currentCat.SubCategories.Length > 0)
        {
            this.currentSubCat = this.currentCat.SubCategories[0];
        }
        else
        {
            this.currentSubCat = null;
        }
        // Only the first subcategory is shown; when a category has none, the panel is emptied.
        if (this.currentSubCat != null)
        {
            if (this.currentSubCat.entetys != null)
            {
                // Entity ids go through ShopWindow.FillItems; a null or empty result clears the
                // panel instead of leaving old entries.
                List<int> list = ShopWindow.FillItems(this.currentSubCat.entetys);
                if (list != null && list.Count > 0)
                {
                    List<object> list2 = new List<object>(list.Count);
                    List<int>.Enumerator enumerator = list.GetEnumerator();
                    try
                    {
                        while (enumerator.MoveNext())
                        {
                            int current = enumerator.Current;
                            ShopItem.Info item = new ShopItem.Info(EntityDatabase.instance[current])
                            {
                                FromStorage = true
                            };
                            list2.Add(item);
                        }
                    }
                    finally
                    {
                        enumerator.Dispose();
                    }
                    this.items.Set(list2, true);
                }
                else
                {
                    this.items.Clear();
                }
            }
            else
            {
                int[] items = this.currentSubCat.items;
                if (items != null)
                {
                    List<object> list3 = new List<object>(items.Length);
                    int[] array = items;
                    for (int i = 0; i < array.Length; i++)
                    {
                        int num = array[i];
                        int num2 = Player.Current.Items.ItemCount(num);
                        // Only item types the player holds are listed, each with its count. For
                        // ids [a, b] held 3 and 0 times, only a appears, with Count 3.
                        if (num2 > 0)
                        {
                            ShopItem.Info item2 = new ShopItem.Info(ItemDatabase.instance[num])
                            {
                                FromStorage = true,
                                Count = num2
                            };
                            list3.Add(item2);
                        }
                    }
                    this.items.Set(list3, true);
                }
            }
        }
        else
        {
            this.items.Clear();
        }
        // Clears isLoading, which changeCategory set.
        this.LoadAllItems();
    }
    private void FillTabs(int pTabNo = 0)
    {
        int num = this.Categories.Length;
        int num2 = 0;
        if (this.loadTabs)
        {
            while (num2 < this.Categories.Length)  
            {
                TabItem component = this.tabs.getElement(num2, true, true).GetComponent<TabItem>();
                component.Reset(num2 == pTabNo, -1);
                num2++;        
            }
        }
        else
        {    
            int num3;

            foreach (StorageCategories current in this.Categories)
            {
                // The tab image index works like this: the first two tabs use 0 and 1, and the
                // last two of a longer row use 3 and 4 through 5 - num, where num counts the tabs
                // left including this one. Any tabs between use 2. Five categories give 0, 1, 2,
                // 3, 4, and three give 0, 1, 4, so with three or more categories tabImages needs
                // five entries.
                if (num2 < 2)
                {
                    num3 = num2;
                }
                else if (num <= 2)
                {
                    num3 = 5 - num;
                }
                else
                {
                    num3 = 2;
                }
                TabItem component2 = this.tabs.getElement(num2, true, true).GetComponent<TabItem>();
                // Each tab receives its index, which comes back to OnTabClick as the category
                // number.
                component2.Init(current.icon, current.name, this.tabImages[num3], num2 == pTabNo, num2, new Action<int>(this.OnTabClick));
                num2++;
                num--;
                this.loadTabs = true;
            }
        }
    }
    private void LoadAllItems()
    {
        this.isLoading = false;
    }
    private void OpenShop()
    {
        // OnClose is called directly, which drops the shop and extend-storage listeners and clears
        // IsLoadItems before the shop opens.
        base.StopAllCoroutines();
        this.OnClose();
        ShopWindow.Show();
    }
    private void OnTabClick(int pCatNo)
    {
        this.changeCategory(this.Categories[pCatNo], null);
    }
    public void CheckShopItemsPos(Vector2 v)
    {
    }
    public void StorageSettings()
    {
        this.isLoading = false;
        this.loadTabs = false;
        this.allItems.Clear();
        this.items.Clear();
        this.tabs.Clear();
        this.closeStorageButton.SetActive(false);
        this.closeButton.gameObject.SetActive(true);
        // Listeners are removed before adding so repeated opens do not stack handlers; the close
        // handler also closes the shop window.
        this.closeButton.onClick.RemoveAllListeners();
        this.closeButton.onClick.AddListener(delegate
        {
            ShopWindow.Close<ShopWindow>();
            this.Close(false);
        });
        this.shopButton.onClick.RemoveAllListeners();
        this.shopButton.onClick.AddListener(new UnityAction(this.OpenShop));
        this.shopButton.GetComponent<SpriteToggle>().Active = false;
        // OnClose removes both of these extend-storage listeners along with the shop button's.
        this.extendStorageButton.onClick.AddListener(new UnityAction(UIExtendStorageInterface.Show));
        this.extendStorageButton.onClick.AddListener(delegate
        {
            this.Close(false);
        });
        this.storageProgress.gameObject.SetActive(true);
        // The bar is fed the stored item count against Player.Current.Items.Size.
        this.storageProgress.calcProgress(Player.Current.Items.StorageItemsCount(), Player.Current.Items.Size);
        // Subcategories are rebuilt on every open, so they reflect the player's storage at that
        // moment.
        this.LoadEntAndItems();
        // Opens on the third category, so Categories must hold at least three entries.
        this.currentCat = this.Categories[2];
        this.changeCategory(this.currentCat, null);
    }
    public override void OnClose()
    {
        UIStorage.IsLoadItems = false;
        this.shopButton.onClick.RemoveAllListeners();
        this.extendStorageButton.onClick.RemoveAllListeners();
    }
    protected override void Awake()
    {
        base.Awake();
        // Show relies on this static reference, so this window's Awake must have run before Show
        // is called.
        UIStorage.current = this;
    }
    // The storage opens as a window of its own, which its close button closes.
    private void Init()
    {
        Open();
        this.StorageSettings();
    }
    public static void Show()
    {
        UIStorage.current.Init();
    }
}
