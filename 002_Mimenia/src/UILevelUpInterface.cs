/*
 * Level-up window. On opening it blocks closing, records the player's level and fills two pooled
 * panels: the level's basic rewards and everything the level newly brings. From level 6 it offers
 * a Facebook login or, once logged in, a ticked share box with an optional post bonus; below 6 it
 * shows only the take-reward button. Closing needs canClose, which the close and take-reward
 * buttons or SetClose set. On close it logs a statistics event, posts the level to Facebook if the
 * box is ticked, and empties the new-items panel.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;
using InitDelegate = Facebook.Unity.InitDelegate;
using Object = System.Object;

public class UILevelUpInterface : WindowBase
{
    [SerializeField]
    private Button closeButton, takeRewardButton, fbButton;
    [SerializeField]
    private CheckBoxButton checkBoxButton;
    [SerializeField]
    private GroupLayoutPool newItemPanel;
    [SerializeField]
    private Text levelText;
    [SerializeField]
    private GroupLayoutPool rewardItems;
    [SerializeField]
    private GameObject sharePanel;
    [SerializeField]
    private Animator topAnimator;
    [SerializeField]
    private Image fbPostBonusImg;
    [SerializeField]
    private Text fbPostBonusText;

    public Item FbPostBonus;

    /// <summary>
    /// Read by TryClose; OnOpen clears it, so the window stays up until a button or SetClose sets
    /// it again.
    /// </summary>
    private bool canClose = true;
    public void SetClose()
    {
        canClose = true;
        // Besides allowing closing, SetClose restarts topAnimator at its "start" state.
        topAnimator.Play("start");
        
    }
    protected override bool TryClose()
    {
        return canClose;
    }

    protected override void Awake()
    {
        base.Awake();
        fbButton.onClick.AddListener(() =>
        {
            // AdjustFacebookButton is passed as the callback, so the window updates once the login
            // call reports back.
            SocialManager.FacebookLogin(AdjustFacebookButton);
        });

        closeButton.onClick.AddListener(() =>
        {
            canClose = true;
            Close();
        });
        takeRewardButton.onClick.AddListener(() =>
        {
            canClose = true;
            Close();
        });
    }

    /// <summary>
    /// Logged in: hides the login button and shows the share box already ticked, with the bonus
    /// icon and "+count" only when FbPostBonus has a positive Count. Not logged in: shows the login
    /// button and unticks the hidden box. Either way takeRewardButton is hidden.
    /// </summary>
    private void AdjustFacebookButton()
    {
        var a = SocialManager.facebookLoggedIn;
        fbButton.gameObject.SetActive(!a);
        checkBoxButton.transform.parent.gameObject.SetActive(a);
        checkBoxButton.Active = a;
        if (a && FbPostBonus.Count > 0)
        {
            fbPostBonusImg.enabled = true;
            fbPostBonusText.enabled = true;
            fbPostBonusImg.sprite = FbPostBonus.Data.icon;
            fbPostBonusText.text = "+" + FbPostBonus.Count;
        }
        else
        {
            fbPostBonusImg.enabled = false;
            fbPostBonusText.enabled = false;
        }
        takeRewardButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Static, so it is shared by every instance; ShareWithFriend posts this stored level.
    /// </summary>
    private static int _currentLevel;

    private void OnEnable()
    {
        // While enabled the window registers itself with GameCamera, passing its own gameObject;
        // OnDisable removes the registration.
        GameCamera.Allow(this, GameCamera.Restrictions.None, null, new[] { gameObject });
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        GameCamera.Disallow(this);
    }

    private void Init()
    {
        _currentLevel = Player.Current.level;
        var temp = PlayerExperience.BasicReward(Player.Current.level);
        int i = 0;

        foreach (var elem in temp)
        {
            // Rewards fill pooled slots from 0 in the order BasicReward returns them.
            var reward = rewardItems.getElement(i, true, true).GetComponent<ItemPrefab>();
            reward.Init(elem.id, elem.Count.ToString());
            i++;
        }

        // Hidden first; AdjustFacebookButton may show it again for level 6 and above.
        checkBoxButton.transform.parent.gameObject.SetActive(false);

        if (_currentLevel >= 6)
        {
            AdjustFacebookButton();
        }
        else
        {
            fbButton.gameObject.SetActive(false);
            checkBoxButton.transform.parent.gameObject.SetActive(false);
            takeRewardButton.gameObject.SetActive(true);
        }

        //Получение информации для заполнения окна
        var news = EntityDatabase.GetNews(_currentLevel);

        var newEntities = news.NewEntities; //list<EntityData>
        var newReceipes = news.NewReceipes; //list<ItemData>
        var increasedCapacity = news.IncreasedCapacity; //list<NewsReport.EntityCapacity>
        // One running index places new entities, unlocked entities, recipes and capacity increases
        // one after another; e.g. 2 new entities put the first unlocked one in slot 2.
        i = 0;

        foreach (var entityData in newEntities)
        {
            NewItemsPrefab item = newItemPanel.getElement(i, true, true).GetComponent<NewItemsPrefab>();
            item.InitEntity(entityData.id);

            i++;
        }

        foreach (var entity in news.Unlocked)
        {
            NewItemsPrefab item = newItemPanel.getElement(i, true, true).GetComponent<NewItemsPrefab>();
            item.InitEntity(entity.EntityData.id);

            i++;
        }


        foreach (var itemData in newReceipes)
        {
            // Currency and None recipes are skipped without taking a slot, so the next shown item
            // gets the same index.
            if (itemData.Category == ItemCategory.Currency || itemData.Category == ItemCategory.None)
                continue;
            else
            {
                NewItemsPrefab item = newItemPanel.getElement(i, true, true).GetComponent<NewItemsPrefab>();
                item.InitItem(itemData.id);
                i++;
            }
        }

        foreach (var entityCapacity in increasedCapacity)
        {
            NewItemsPrefab item = newItemPanel.getElement(i, true, true).GetComponent<NewItemsPrefab>();
            // Capacity increases use the count form, showing "+Count" instead of the new badge.
            item.Init(entityCapacity.Entity.id, entityCapacity.Count);

            i++;
        }
        levelText.text = _currentLevel.ToString();
    }

    public void ShareWithFriend()
    {
        // Nothing is posted below level 6 or while the share box is unticked.
        if (Player.Current.level < 6)
            return;
        if (checkBoxButton.Active)
        {
            SocialManager.FacebookPostLevelUp(_currentLevel);
        }
    }
    //Заполнение окна
    public override void OnOpen()
    {
        canClose = false;
        Init();
    }

    //Закрытие окна
    public override void OnClose()
    {
        // The event is tracked and the share runs before the new-items panel is cleared.
        Statistics.TrackEvent("Info", "close", "levelupUI", "level", Player.Current.level);
        ShareWithFriend();
        newItemPanel.Clear();
    }
}
