/*
 * Runs the single shop window, which shows entities grouped into category tabs and subcategories.
 * Awake turns each configured category into one subcategory that holds every entity of its entity
 * category. Show and Init open the window, store an optional entity to focus and call
 * ShopSettings, which resets the UI and calls changeCategory. changeCategory picks the current
 * category, stops earlier coroutines and runs LoadItems, which starts FillTabs, fills the pooled
 * item list in FillItems order and raises the static events. GetItemPath and the Get*Object
 * helpers let other code find the tab, subcategory button or item shown for an entity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Storage.UI;
using JetBrains.Annotations;
using NotNull = JetBrains.Annotations.NotNullAttribute;
using UnityEngine;
using UnityEngine.UI;

public class ShopWindow : WindowBase {

#region Editor
#pragma warning disable 649
	[SerializeField] private Button closeButton;          // закрыть окно
	[SerializeField] private GameObject closeStorageButton; // Закрыть Storage Layer
	[SerializeField] private Button storageButton;        // Кнопка "хранилище"
	[SerializeField] private GroupLayoutPool tabs;        // Все закладки
	public PooledScrollPanel items;                       // Все элементы
	/// <summary>
	/// FillTabs picks one of these for each tab by its position and uses indexes 0 to 4.
	/// </summary>
	[SerializeField] private Sprite[] tabImages;          // Иконки закладок
	/// <summary>
	/// GetPriceSprite indexes this array: 0 is the default, 1 is for the timer and 2 is for max
	/// people.
	/// </summary>
	[SerializeField] private Sprite[] priceImages;        // Иконки цен
	[SerializeField] private Text newInShopCountText;     // Количество нового в маганизе
	[SerializeField] private Text titleText;
	[SerializeField] private ScrollRect scroller;
	[SerializeField] private ShopCategory[] Categories;
	[SerializeField] private GameObject storageProgress;
#pragma warning restore 649
#endregion

	private ShopCategory currentCat;
	private ShopSubCategory currentSubCat;
	/// <summary>
	/// Index of currentCat in Categories; FillTabs marks the tab at this index as selected.
	/// </summary>
	private int currentCatNo;
	/// <summary>
	/// Entity to scroll to on the next LoadItems; it is cleared once scrolled to, and on close.
	/// </summary>
	private EntityData currentEntityData;
	public static ShopWindow instance;
	/// <summary>
	/// False until FillTabs has created every tab; after that, tabs are only reset. ShopSettings
	/// clears it along with the tab pool.
	/// </summary>
	private bool allTabsLoad;
	/// <summary>
	/// Number of new entities over all categories. changeCategory zeroes it and FillTabs adds it up
	/// again.
	/// </summary>
	private int countOfNew;
	/// <summary>
	/// ShopItems the pooled panel is currently showing, kept up to date by OnItemShow and
	/// OnItemHide.
	/// </summary>
	private List<ShopItem> allItems = new List<ShopItem>();

	public static event Action OnCategoryChanged;
	public static event Action OnSubcategoryChanged;
	public static event Action OnAllItemsLoad;

	/// <summary>
	/// Reads the instance set in Awake, so the window must have woken up first.
	/// </summary>
	public static Sprite GetPriceSprite(SpritesEnum name) {
		switch (name) {
			case SpritesEnum.Timer:
				return instance.priceImages[1];
			case SpritesEnum.MaxPeople:
				return instance.priceImages[2];
			default:
				return instance.priceImages[0];
		}
	}

	[CanBeNull]
	public ShopItemPath GetItemPath(EntityData _entity) {
		for (var i = Categories.Length - 1; i >= 0; i--) {
			ShopCategory lCategory = Categories[i];
			for (var j = lCategory.SubCategories.Length - 1; j >= 0; j--) {
				ShopSubCategory lSubCategory = lCategory.SubCategories[j];
				for (var k = lSubCategory.entetys.Length - 1; k >= 0; k--) {
					if (_entity.id != lSubCategory.entetys[k]) {
						continue;
					}
					var itemPath = new ShopItemPath() {Category = lCategory, CategoryIndex = (byte) i, Subcategory = lSubCategory, SubcategoryIndex = (byte) j, Item = _entity
					};
					return itemPath;
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Matches on the entity category of each subcategory's first entity, so every subcategory
	/// needs at least one entity. Item stays null in the returned path.
	/// </summary>
	public ShopItemPath GetItemPath(EntityCategory _entity) {
		for (var i = Categories.Length - 1; i >= 0; i--) {
			ShopCategory lCategory = Categories[i];
			for (var j = lCategory.SubCategories.Length - 1; j >= 0; j--) {
				ShopSubCategory lSubCategory = lCategory.SubCategories[j];
				if (EntityDatabase.instance[lSubCategory.entetys[0]].Category == _entity) {
					var itemPath = new ShopItemPath() {Category = lCategory, CategoryIndex = (byte) i, Subcategory = lSubCategory, SubcategoryIndex = (byte) j
					};
					return itemPath;
				}
			}
		}
		return null;
	}

	public bool IsCategorySelected(ShopItemPath _path) {
		return currentCat == _path.Category;
	}

	public bool IsSubcatSelected(ShopItemPath _path) {
		return _path.Subcategory == currentSubCat;
	}

	[NotNull]
	public Button GetCategoryObject(ShopItemPath _path) {
		LayoutElement lButtonObject = tabs.getElement(_path.CategoryIndex, false, true);
		if (lButtonObject == null) {
			Debug.LogError("GetCategoryObject returned null value!");
			return null;
		}
		return lButtonObject.GetComponent<Button>();
	}

	[CanBeNull]
	public Button GetSubcategoryObject(ShopItemPath _path) {
		if (!IsCategorySelected(_path) || IsSubcatSelected(_path)) {
			return null;
		}
		ShopSubCategoryItem lSubCategoryItem = GetComponentInChildren<ShopSubCategoryItem>();
		return lSubCategoryItem.Next;
	}

	/// <summary>
	/// Returns null unless the path's subcategory is the one shown. Otherwise it searches the
	/// pooled panel for the element whose info data is the path's entity.
	/// </summary>
	public GUIItem GetItemObject(ShopItemPath _path) {
		if (!IsSubcatSelected(_path)) {
			return null;
		}

		GUIItem lItemObject = (GUIItem)this.items.Find(
			(object _o) => {
				return _o != null && ((ShopItem.InfoBase) _o).Data == _path.Item;
			}, true);

		return lItemObject;
	}

	public void changeCategory(EntityData _entity) {
		ShopItemPath lattr = GetItemPath(_entity);
		// An entity found in no category falls back to the first category and its first
		// subcategory.
		if (lattr == null) {
			changeCategory(null, null);
			return;
		}

		changeCategory(lattr.Category, lattr.Subcategory);
	}

	public void changeCategory(EntityCategory category) {
		ShopItemPath lattr = GetItemPath(category);
		if (lattr == null) {
			changeCategory(null, null);
			return;
		}

		changeCategory(lattr.Category, lattr.Subcategory);
	}

	/// <summary>
	/// A null category picks Categories[0], and a null subcategory picks the first subcategory of
	/// the chosen category.
	/// </summary>
	private void changeCategory(ShopCategory cat = null, ShopSubCategory subCat = null) {
		isLoading = true;
		currentCat = cat ?? Categories[0];
		currentSubCat = subCat ?? currentCat.SubCategories[0];
		currentCatNo = Extensions.IndexOf(Categories, currentCat);
		titleText.text = currentCat.name.Localize();
		// countOfNew restarts at zero, and StopAllCoroutines ends any FillTabs still running from
		// a previous change, so an old run can't keep adding to the new total.
		countOfNew = 0;
		StopAllCoroutines();
		LoadItems();
	}

	private void LoadItems() {
		// Tabs fill over several frames, while the item list below is set at once.
		StartCoroutine(FillTabs(currentCatNo));
		List<int> shopEntityList = FillItems(currentSubCat.entetys);
		allItems.Clear();
		// If currentEntityData is among the sorted entities, its index is kept for scrolling. For
		// example, a focused entity at sorted position 3 scrolls the list to element 3.
		int currentItemNo = -1;
		var itemsInfo = new object[shopEntityList.Count];
		for (int i = shopEntityList.Count - 1; i >= 0; i--) {
			EntityData entity = EntityDatabase.instance[shopEntityList[i]];
			if (entity == currentEntityData) {
				currentItemNo = i;
			}
			itemsInfo[i] = new ShopItem.Info(entity);
		}
		items.Set(itemsInfo, true);
		if (currentItemNo >= 0) {
			items.ScrollTo(currentItemNo);
			// Cleared after scrolling so that later tab changes don't jump back to it.
			currentEntityData = null;
		}

		// This runs before FillTabs ends, so the badge shows a partial count until FillTabs sets
		// it again.
		LoadAllItems();
	}

	/// <summary>
	/// Yields one frame per category. The first run creates each tab with its icon, new count,
	/// background image and click handler. Later runs only reset the selected flag and new count of
	/// the existing tabs.
	/// </summary>
	private IEnumerator FillTabs(int pTabNo = 0) {
		int catCnt = Categories.Length;
		int catNo = 0;
		if (allTabsLoad) {
			foreach (ShopCategory sc in Categories) {
				int newItemCnt = Player.Current.NewsInList(ItemsInShopCategoryList(sc));
				countOfNew += newItemCnt;
				TabItem ti = tabs.getElement(catNo, false, true).GetComponent<TabItem>();
				ti.Reset((catNo == pTabNo), newItemCnt);
				catNo++;
				yield return null;
			}
			SetNewCountText();
		}
		else {
			foreach (ShopCategory sc in Categories) {
				int sNo;
				// The first two tabs use images 0 and 1. Of the rest, the second-to-last uses 3,
				// the last uses 4 and any other uses 2, because catCnt counts the tabs still left,
				// this one included. With five categories the images are 0,1,2,3,4; with six they
				// are 0,1,2,2,3,4.
				if (catNo < 2) {
					sNo = catNo;
				} else if (catCnt <= 2) {
					sNo = 5 - catCnt;
				} else {
					sNo = 2;
				}
				TabItem ti = tabs.getElement(catNo, true, true).GetComponent<TabItem>();
				int newItemCnt = Player.Current.NewsInList(ItemsInShopCategoryList(sc));
				countOfNew += newItemCnt;
				ti.Init(sc.icon, newItemCnt, tabImages[sNo], (catNo == pTabNo), catNo, OnTabClick);
				catNo++;
				catCnt--;
				yield return null;
			}
			allTabsLoad = true;
			SetNewCountText();
		}		
	}

	/// <summary>
	/// Returns shop entity ids sorted by shop level and skips entities that have no shop packs.
	/// </summary>
	public static List<int> FillItems(int[] entities) {
		var sortedList = new SortedList<float, int>();
		for (int i = 0; i < entities.Length; i++) {
			EntityData entity = EntityDatabase.instance[entities[i]];
			if (entity.shopPacks.Length == 0) {
				continue;
			}

			var buyResult = (EntityData.CanBuyResult) EntityHelper.Buyable(entity);
			float level = -1;
			// When the buy check reports the limit reached, the level used is that of the first
			// pack whose maxSelfCount is above the number the player owns.
			if (buyResult.CheckFlag(EntityData.CanBuyResult.FailLimitReached)) {
				for (int j = 0; j < entity.shopPacks.Length; j++) {
					EntityBuildData packInfo = entity.shopPacks[j];
					if (Player.Current.Entities.GetEntities(entity).Count < packInfo.maxSelfCount && level < 0) {
						level = packInfo.level;
					}
				}
			}

			// Otherwise the level of the first pack is used.
			if (level < 0) {
				level = entity.shopPacks[0].level;
			}

			// The id adds a fraction so that equal levels sort by id: level 3 with id 250 gives
			// key 3.25. An entity whose key is already present is left out; for example, level 2
			// with id 1000 collides with level 3 with id 0.
			level += entity.id / 1000F;
			if (!sortedList.ContainsKey(level)) {
				sortedList.Add(level, entity.id);
			}
		}

		return new List<int>(sortedList.Values);
		
	}

	/// <summary>
	/// Updates the badge, clears isLoading, then raises OnAllItemsLoad and OnCategoryChanged in
	/// that order.
	/// </summary>
	private void LoadAllItems() {
		SetNewCountText();
		isLoading = false;
		OnAllItemsLoad.Execute();
		OnCategoryChanged.Execute();
	}

	private void OnTabClick(int pCatNo) {
		// Marks the entities of the category being left as seen, then switches; the new category
		// opens on its first subcategory.
		Player.Current.RemoveFromNews(ItemsInShopCategoryList(currentCat));
		changeCategory(Categories[pCatNo]);
	}

	/// <summary>
	/// Stops tab loading and runs the close cleanup before showing the storage UI.
	/// </summary>
	private void OpenStorage() {
		StopAllCoroutines();
		OnClose();
		UIStorage.Show();
	}

	/// <summary>
	/// Collects the entity ids of all the category's subcategories; an id listed twice stays in the
	/// list twice.
	/// </summary>
	private List<int> ItemsInShopCategoryList(ShopCategory shopCategory) {
		var rList = new List<int>();
		foreach (ShopSubCategory sc in shopCategory.SubCategories) {
			foreach (int sci in sc.entetys) {
				rList.Add(sci);
			}
		}
		return rList;
	}

	/// <summary>
	/// Gives the same total that FillTabs builds, but computes it at once without touching the
	/// tabs.
	/// </summary>
	public int GetCountOfNew() {
		int cnt = 0;
		foreach (ShopCategory sc in Categories) {
			int newItemCnt = Player.Current.NewsInList(ItemsInShopCategoryList(sc));
			cnt += newItemCnt;
		}
		return cnt;
	}

	private void SetNewCountText() {
		// The badge's parent object is hidden when nothing is new.
		newInShopCountText.transform.parent.gameObject.SetActive(countOfNew > 0);
		if (countOfNew>0) {
			newInShopCountText.text = countOfNew.ToString();
		}
	}

	public static void ShowStorage() {
		instance.Open();
		instance.OpenStorage();
	}

	public void ForceShowStorage() {
		// Returns if the window is already open or TryOpen fails. Otherwise it shows the window
		// with a zero-length crossfade and the background that Settings chooses, marks it opened
		// and switches to storage without running ShopSettings.
		if (IsOpened || !TryOpen()) {
			return;
		}
		isClosing = false;
		gameObject.SetActive(true);
		if ((animator != null) && animator.isInitialized) {
			animator.CrossFade(SHOW_TRIGGER, 0);
		}
		if (!Settings.IsHideDarkBack())
		{
			if (Settings.IsTransparentBack())
			{
				WindowBackground.ShowTransparent(this);
			}
			else
			{
				WindowBackground.Show(true, this);
			}
		}
		OnOpen();
		MarkOpened();
		instance.OpenStorage();
		UIStorage.IsLoadItems = true;
		storageButton.onClick.RemoveAllListeners();
	}

	public static void Show() {
		instance.Init();
	}

	public static void Show(EntityData entity) {
		instance.Init(entity);
	}
	public static void Show(EntityCategory category) {
		// Focuses the first database entry with that category. If none is found, Init gets null
		// and reopens the last category.
		instance.Init(EntityDatabase.instance.entries.Find(t => ((EntityData) t).Category == category) as EntityData);
	}

    /// <summary>
    /// Clears news for the open category and removes the button listeners, which ShopSettings adds
    /// again on the next show.
    /// </summary>
    public override void OnClose() {
		if (currentCat != null)
		{
			Player.Current.RemoveFromNews(ItemsInShopCategoryList(currentCat));			
		}

		closeButton.onClick.RemoveAllListeners();
		storageButton.onClick.RemoveAllListeners();
		UIStorage.current.OnClose();
		currentEntityData = null;
	}

	public override void OnOpen(){
		base.OnOpen();
		ShopItem.lastBought = null;
	}

	/// <summary>
	/// Resets the pools, badge and buttons. It then loads the category of currentEntityData, or the
	/// last open category when that is null; on the first show that is the first category.
	/// </summary>
	public void ShopSettings() {
		isLoading = false;
        allTabsLoad = false;
		allItems.Clear();
		items.Clear();
		tabs.Clear();
		storageProgress.SetActive(false);
		countOfNew = GetCountOfNew();
        SetNewCountText();
        closeStorageButton.SetActive(false);
		closeButton.gameObject.SetActive(true);
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(() => {this.Close(false);});
        storageButton.onClick.RemoveAllListeners();
		storageButton.onClick.AddListener(OpenStorage);
		storageButton.GetComponent<SpriteToggle>().Active = true;

	    if (currentEntityData == null)
	    {
			changeCategory(instance.currentCat, instance.currentSubCat);
		}
		else
		{
			changeCategory(currentEntityData);
		}
    }

    /// <summary>
    /// currentEntityData is stored before ShopSettings runs, because ShopSettings reads it to pick
    /// the category.
    /// </summary>
    private void Init(EntityData entity = null)
    {
		Open();
	    currentEntityData = entity;
	    ShopSettings();
    }

    /// <summary>
    /// Registers the singleton and the pool callbacks. Each category with database entries then
    /// gets one subcategory that holds all of them and uses the first entity's icon. Categories
    /// with no entries keep their serialized subcategories.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

		scroller.onValueChanged.AddListener(CheckShopItemsPos);
		instance = this;
		items.OnItemShow += OnItemShow;
		items.OnItemHide += OnItemHide;
		EntityDatabase entities = EntityDatabase.instance;
		foreach (ShopCategory sc in Categories) {
			List<DatabaseEntry> lScl = entities.GetByCategory(sc.Category);
			if (lScl.Count == 0) {
				continue;
			}

			var entity = (EntityData) lScl[0];
			sc.name = sc.Category[0].ToString();  // Единственный подкатегорий хранит имя категории + первую иконку в категории
			var subCategory = new ShopSubCategory() {
				icon = entity.icon
			};
			
			sc.SubCategories = new[] {subCategory};

			subCategory.entetys = new int[lScl.Count];
			for (int i = lScl.Count - 1; i >= 0; i--) {
				subCategory.entetys[i] = lScl[i].id;  // Единственный подкатегорий хранит все сущности категории
			}
		}
	}

	private void OnItemHide(IPooledScrollPanelItem _pooledScrollPanelItem) {
		this.allItems.Remove((ShopItem)_pooledScrollPanelItem);
	}

	private void OnItemShow(IPooledScrollPanelItem _pooledScrollPanelItem) {
		this.allItems.Add((ShopItem) _pooledScrollPanelItem);
	}
	
	public void CheckShopItemsPos(Vector2 v) {
		// Every scroll change turns inertia back on.
		scroller.inertia = true;
	}

	/// <summary>
	/// Locates an entity or category in the shop tree. Item is null when the path comes from an
	/// EntityCategory.
	/// </summary>
	public class ShopItemPath {
		public byte CategoryIndex;
		public ShopCategory Category;
		public byte SubcategoryIndex;
		public ShopSubCategory Subcategory;
		public EntityData Item;
	}
}
