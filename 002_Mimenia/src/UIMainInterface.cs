/*
 * The main on-screen interface, reachable through the static MainInterface and wired up in Awake:
 * it registers button handlers, subscribes to player, population and experience events, and stores
 * the vote flags under the "vote" save key. After the current player loads, Init fills the
 * currency counters and subscribes to camera drags. OnDragStart records the dragged building and
 * shows the house-button panel, and OnDragEnd hides it unless a HousesButton is handling the drop.
 * Daily bonus, return award and vote prompts are chained through GUIManager's queue and gated by
 * level, experience and the saved flags.
 */
#define STATISTICS

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Extensions;
using Mimenia.SDK.Fences;

public class UIMainInterface : MonoBehaviour
{
    #region fields

	public UIItemCountSlider expSlider;
    [SerializeField]
    private Text peopleCount;
    [SerializeField]
    private PeopleIndicator tweenColor;
    [SerializeField]
    private Image peopleAttentionImage;
    [SerializeField]
    private Image peopleImage;
	[SerializeField]
	private Button peopleButton;
    [SerializeField]
    private Button settingsButton;
    [SerializeField]
    private Button shopButton;
	[SerializeField]
	private Button friendsButton;
	[SerializeField]
	private Button freeCrystallButton;
	[SerializeField]
	private Button addCrystalButton;
	[SerializeField]
	private Text crystalCountText;
	[SerializeField]
	private Text coinsCountText;
	[SerializeField]
	private Text itemsCountText;
	[SerializeField]
	private Text newItemsInShopCountText;
	[SerializeField]
	private Text cityNameText;
	[SerializeField]
	private Button renameCityButton;
	[SerializeField] private GameObject houseButtonPanel;
    [SerializeField]
    private Button specialOfferButton;
    [SerializeField]
    private Text specialOfferTime;
    [SerializeField]
    private Button fbButton;

    [SerializeField]
    private Animation hideAnimation;

    public UnityEngine.UI.Image ShopImage;

	[HideInInspector]
	public Transform draggedObject;
	[HideInInspector]
	public Vector3 startPosition;
	public bool DoShowVote = true;
	public bool DoShowDaily = true;

    #endregion

    #region Properties

    public Sprite[] sprites = new Sprite[2];

	public static UIMainInterface MainInterface = null;

    public Canvas myCanvas
    {
        // Looks up the parent Canvas on every access; HousesButton reads it once in Awake.
        get { return GetComponentInParent<Canvas>(); }
    }

    /// <summary>
    /// Static and saved as "v" and "l"; _isVote stops vote prompts for good, and _isLevelShow marks
    /// that the level and experience gate in ShowVote has been passed.
    /// </summary>
    private static bool _isVote = false;
    private static bool _isLevelShow = false;

    /// <summary>
    /// Для того чтобы скрыть на время открытия окон.
    /// </summary>
    private bool wait = false;

    #endregion

    #region Private Methods

    /// <summary>
    /// Runs from OnLoad only when the loaded player is the current one.
    /// </summary>
    private void Init()
    {
		expSlider.Init();
		Population_OnValuesGlobalChanged();

		crystalCountText.text = Player.Current.Items.Gems.Count.ToString();
		coinsCountText.text = Player.Current.Items.Coins.Count.ToString();
		itemsCountText.text = Player.Current.Items.Goods.Count.ToString();

	    GameCamera.instance.OnDragStart += OnDragStart; 
	    GameCamera.instance.onDragEnd += OnDragEnd;

        SetCountOfNewInShop();

	    // The FB button shows from level 6 until the quest is done; OpenLevelUpWindow applies the
	    // same rule again.
	    ShowFBButton(Player.Current.level >= 6 && !UISuperFriendly.QuestDone);

	    ShowDaily();
    }

	/// <summary>
	/// A negative count refreshes all three counters; a non-negative one only tries the first vote
	/// prompt while the level gate has not yet been passed.
	/// </summary>
	private void ItemUpdate(int pId, int pCount)
	{
	    if (pCount < 0)
	    {
	        crystalCountText.text = Player.Current.Items.Gems.Count.ToString();
	        coinsCountText.text = Player.Current.Items.Coins.Count.ToString();
	        itemsCountText.text = Player.Current.Items.Goods.Count.ToString();
	    }
	    else
	    {
			if (!_isLevelShow)
			{
				ShowVote();
			}
	    }
	}


	/// <summary>
	/// The shop button and the house panel swap visibility; the shop button is optional.
	/// </summary>
	public void ShowHouseButton(bool show = true)
	{
	    if (shopButton != null) shopButton.gameObject.SetActive(!show);
		houseButtonPanel.SetActive(show);
	}

    private void OnDragEnd()
	{
		// The HousesButton hides the panel itself once the mouse button is released.
		if (HousesButton.imWork) return;
		ShowHouseButton(false);
	}

	/// <summary>
	/// Waits one frame. With setStartPos it puts the object back, reapplies the nav area of map
	/// objects whose name matches, rebuilds fences and deselects; draggedObject is cleared in both
	/// cases.
	/// </summary>
	public IEnumerator ResetObject(bool setStartPos = false)
	{
		yield return null;
		if (setStartPos)
		{
			draggedObject.position = startPosition;

			foreach (var mapObject in MapObject.objectList)
			{
				if (mapObject.transform.name == draggedObject.name)
				{
					Map.ApplyNavArea(mapObject.BoundingBox, mapObject, true);
				}
			}


			HouseFenceBuilder.Instance.ReBuild();

			Map.instance.DeselectCurrentMapObject(draggedObject);
		}
		draggedObject = null;
	}

		
	private void OnDragStart(Transform draggedObject)
	{
	    // Null transforms, objects without an EntityView, EntityBuilder entities and the Other
	    // category are not tracked.
	    if (draggedObject == null)
	    {
	        return;
	    }

	    var ev = draggedObject.GetComponent<EntityView>();
        if (ev == null)
		{
			return;
		}

        if (ev.Entity as EntityBuilder)
        {
            return;
        }

        if (ev.Entity.EntityData.Category == EntityCategory.Other)
		{
			return;
		}

		this.draggedObject = draggedObject;
		startPosition = this.draggedObject.position;

		// Roads are tracked for ResetObject but never show the panel.
		if (ev.Entity.EntityData.Category != EntityCategory.Road)
        {
			ShowHouseButton(true);
		}
	}

    #endregion

    #region Public Methods

    private void PlayerOnOnActiveChanged(Player player)
    {
        SetCountOfNewInShop();
        // Sprite 0 while viewing your own city and sprite 1 while visiting another player.
        ShopImage.sprite = player.IsCurrent() ? sprites[0] : sprites[1];
    }

    public void RefreshOfferButton(bool enabled)
    {
        // The event is tracked only when the button goes from hidden to shown, not on every
        // refresh.
        if (!specialOfferButton.gameObject.activeSelf && enabled)
        {
            Statistics.TrackEvent("Special_offer", "show", SpecialOfferData.CurrentOffer.Name);
        }
        specialOfferButton.gameObject.SetActive(enabled);
    }

    public void UpdateOfferTime(long time)
    {
        specialOfferTime.text = time.SecToTimeWithoutLetters();
    }

    #region Fields

    private void OpenSettings()
    {
        UISettingsInterface.Show();
    }

    private void OpenShop()
    {
        // In your own city with no tutorial open the shop opens; otherwise the player is sent
        // home.
        if (Player.Active.IsCurrent() && !UITutorialInterface.IsOpen())
            ShopWindow.Show();
        else
            Players.ReturnHome();
    }

    private void OpenFriends()
    {
        UIFriendsInterface.Show();
    }

    private void BuyDiamonds()
    {
        UIBank.ShowGem(StatisticTag.BONUS_ADMIN);
    }

    public void ShowFBButton(bool active)
    {
        fbButton.gameObject.SetActive(active);
    }

    private void ShowFbQuest()
    {
        GUIManager.Instance.OpenWindow<UISuperFriendly>();
    }

    private void FreeCrystal()
    {
        TapjoyMimenia.ShowOffers();
    }

    #endregion

    #endregion

    #region Unity

    private void Awake()
    {
        UIEventManager.needShowMainUI += NeedShowMainUi;
        MainInterface = this;

        settingsButton.onClick.AddListener(OpenSettings);
        if (shopButton != null) shopButton.onClick.AddListener(OpenShop);
        friendsButton.onClick.AddListener(OpenFriends);
        addCrystalButton.onClick.AddListener(BuyDiamonds);
        fbButton.onClick.AddListener(ShowFbQuest);
		freeCrystallButton.onClick.AddListener(FreeCrystal);
	    // At or over the population limit the message opens with max set to true; otherwise the
	    // hint window opens.
	    peopleButton.onClick.AddListener(
	        () =>
	        {
                if (Player.Current.Population.Value >= Player.Current.Population.Limit)
                    NeedPeopleMessages.Instance.Show(true);
                else
                    GUIManager.Instance.OpenWindow<UIHintInterface>();
	        });
        specialOfferButton.onClick.AddListener(SpecialOfferData.ShowOffer);
        // Kept hidden until RefreshOfferButton enables it.
        specialOfferButton.gameObject.SetActive(false);
			
		Player.Current.Items.ItemsUpdatedEvent += ItemUpdate;

        PlayerExperience.LevelUpEvent += OpenLevelUpWindow;
        PlayerExperience.LevelUpEvent += TrackLevelUp;
        Player.NewBuildingListUpdate += SetCountOfNewInShop;
        Player.OnActiveChanged += PlayerOnOnActiveChanged;
        Population.OnValuesDown += SetPopulation;
        Population.OnValuesGlobalChanged += OnPopulationChanged;


        ShowHouseButton(false);

        CityBillboard.OnNameLoad += OnNameLoad;

        renameCityButton.onClick.AddListener(BillboardInterface.Show);

		PlayerData.SerializationSubscribe("vote", Serialize, Deserialize);
    }

    private void OnDestroy()
    {
        UIEventManager.needShowMainUI -= NeedShowMainUi;
        PlayerExperience.LevelUpEvent -= OpenLevelUpWindow;
        Player.NewBuildingListUpdate -= SetCountOfNewInShop;
        Player.OnActiveChanged -= PlayerOnOnActiveChanged;
        Population.OnValuesDown -= SetPopulation;
        PlayerExperience.LevelUpEvent -= TrackLevelUp;
        Population.OnValuesGlobalChanged -= OnPopulationChanged;
        CityBillboard.OnNameLoad -= OnNameLoad;
        PlayerData.SerializationUnsubscribe("vote");
    }

    private void TrackLevelUp()
    {
        Statistics.TrackEvent("Info", "levelup", string.Empty, "level", Player.Current.level);
    }

    private void OnPopulationChanged(Population _population)
    {
        Population_OnValuesGlobalChanged();
    }

    private void OnNameLoad(string newName)
    {
        cityNameText.text = newName;
    }

    private void SetPopulation(int i)
    {
        // A zero change is ignored; any other change flashes the indicator in the bad color.
        if (i == 0) return;

        tweenColor.StartTween(ItemPrefab.BadColor);
    }

    /// <summary>
    /// Over the limit shows the attention icon, the bad color and the MaxPeople sprite. Otherwise a
    /// house still being built counts too: population 90, limit 100 and a builder adding 15 give
    /// 105 &gt; 100, so the text turns bad without the attention icon.
    /// </summary>
    public void Population_OnValuesGlobalChanged()
    {
        peopleCount.text = Player.Current.Population.Value.ToString();

        int currentpop = Player.Current.Population.Value;
        var maxpop = Player.Current.Population.Limit;

        if (currentpop > maxpop)
        {
            peopleAttentionImage.enabled = true;
            peopleCount.color = ItemPrefab.BadColor;
            peopleImage.sprite = ShopWindow.GetPriceSprite(SpritesEnum.MaxPeople);
        }
        else
        {
            peopleAttentionImage.enabled = false;

            var builders = Player.Current.Entities.GetEntities<EntityBuilder>();
            int em = 0;

            foreach (var builder in builders)
            {
                if (builder.EntityData.Category == EntityCategory.House)
                {
                    var info = Population.GetPopulationInfo(builder.Entity);
                    // The value is assigned, not added, so em holds the last house builder's
                    // value, and it stays 0 when there is none.
                    em = (int)info.Value;
                }
            }

            peopleCount.color = currentpop + em > maxpop ? ItemPrefab.BadColor : Color.white;
            peopleImage.sprite = currentpop + em > maxpop ? ShopWindow.GetPriceSprite(SpritesEnum.MaxPeople) : ShopWindow.GetPriceSprite(SpritesEnum.People);
        }
    }

    private void SetCountOfNewInShop()
    {
        // While visiting another city the new-items badge is hidden.
        if (!Player.Active.IsCurrent())
        {
            newItemsInShopCountText.transform.parent.gameObject.SetActive(false);
            return;
        }
        var count = (int)ShopWindow.instance.GetCountOfNew();

        // The badge's parent is shown only for a positive count, and the number is written only
        // then.
        newItemsInShopCountText.transform.parent.gameObject.SetActive((count > 0));

        if (count > 0)
        {
            newItemsInShopCountText.text = count.ToString();
        }


    }

    private void OpenLevelUpWindow()
    {
        ShowFBButton(Player.Current.level >= 6 && !UISuperFriendly.QuestDone);
        // All windows are closed first so that the queued level-up window is the next one shown.
        GUIManager.Instance.CloseAllWindows(true);
        GUIManager.Instance.OpenWindowQueued<UILevelUpInterface>();
    }

    public void WaitCloseWindows(Action action, float waitTime = 0)
    {
        StartCoroutine(WaitCloseAllWindows(action, waitTime));
    }

    /// <summary>
    /// After the optional delay it polls every frame until no window is open, the tutorial is
    /// closed and bit 1 of the camera restrictions is clear, then runs the action.
    /// </summary>
    public IEnumerator WaitCloseAllWindows(Action action, float waitTime = 0)
    {
        wait = true;

        if (waitTime > 0)
        {
            yield return new WaitForSeconds(waitTime);
        }

        while (GUIManager.Instance.AnyWindowsOpened(true) || UITutorialInterface.IsOpen() || ((int)GameCamera.GetRestrictions() & 1) > 0)
        {
            yield return null;
        }

        wait = false;
        action.Execute();
    }

    /// <summary>
    /// Чтение параметров после загрузки
    /// </summary>
    private void Deserialize(Player p, JsonObject _jsonObject)
    {
        // Keys missing from the saved object fall back to false.
        _isVote = JSONHelper.Get(_jsonObject, "v", false);
        _isLevelShow = JSONHelper.Get(_jsonObject, "l", false);
    }

    /// <summary>
    /// Запись параметров для сохранения
    /// </summary>
    private JsonObject Serialize(Player p)
    {
        JsonObject jo = new JsonObject();
        jo["v"] = _isVote;
        jo["l"] = _isLevelShow;
        return jo;
    }

	public void ShowVoteInterface()
	{
        // While a wait is running the call is dropped. Otherwise, after a CallTimeout of 5, the
        // vote window is queued, and its callback sets _isVote so that it is not offered again.
        if (!wait) this.CallTimeout(() =>
        {
            GUIManager.Instance.CallInQueue(() =>
            {
                UIVoteInterface.Show(() => {_isVote = true; });
            });
        }, 5);
	}

	public void ShowDaily()
	{
	    // The return award comes first; the daily bonus or the vote prompt is used only above
	    // level 4.
	    if (!DoShowDaily) return;
		if (UIAwardForTheReturn.Instance != null && UIAwardForTheReturn.Instance.IsCollected == false)
		{
            this.CallTimeout(() => GUIManager.Instance.OpenWindowQueued<UIAwardForTheReturn>(), 2);
		}
		else
		{
            if (Player.Current.level <= 4) return;

            if (UIDailyBonus.Instance.IsCollected)
			{
				GUIManager.Instance.CallInQueue(ShowVote);
			}
			else
			{
                this.CallTimeout(() => GUIManager.Instance.OpenWindowQueued<UIDailyBonus>(), 2);
			}
		}
	}

	/// <summary>
	/// Static, but it reads MainInterface, which is set in Awake. The first time it needs level 8
	/// and at least 10 experience; level 8 with 12 experience passes, sets _isLevelShow and skips
	/// this gate from then on.
	/// </summary>
	public static void ShowVote()
	{
	    if (_isVote || !MainInterface.DoShowVote) return;

	    if (!_isLevelShow)
	    {
	        if (Player.Current.level < 8)
	        {
                return;
	        }

	        if (Player.Current.Items.Experience.Count < 10)
	        {
	            return;
	        }

            _isLevelShow = true;
	    }

        MainInterface.ShowVoteInterface();
	}

    private void NeedShowMainUi(bool show)
    {
        // Plays the "showMain" or "hideMain" clip on hideAnimation.
        hideAnimation.Play(show ? "showMain" : "hideMain");
    }

    #endregion

    /// <summary>
    /// Each load updates the shop sprite and badge, but only the current player's load runs Init.
    /// </summary>
    private void OnLoad(Player _player, bool _isFirstLoad)
    {
        PlayerOnOnActiveChanged(_player);

        if (_player.IsCurrent())
            Init();
    }

    private void OnEnable()
    {
        Player.OnAfterLoaded += OnLoad;

    }

    private void OnDisable()
    {
        Player.OnAfterLoaded -= OnLoad;
    }
}
