/*
 * Shows the train speed-up window. ShowWindow fills the title, description and reward list, then
 * starts a coroutine that refreshes the remaining time and the gem price once a second. The
 * coroutine and the pay button both read the quest manager through the manager property. The
 * window closes itself once currentTrainTimer turns positive, or after a paid speed-up.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UISpeedUpTrain : WindowBase
{
    const string title_locale = "train";
    const string description_locale = "train_speed_up";
    const string reward_locale = "train_reward {0}";

    #region UI
    [SerializeField]
    private Button closeButton;
    [SerializeField]
    private Button upgradeButton;
    [SerializeField]
    private Button couseNowButton;

    [SerializeField]
    private Text titleText;
    [SerializeField]
    private Text descriptionText;
    [SerializeField]
    private Text timeText;
    [SerializeField]
    private Text speedUpPriceText;
    [SerializeField]
    protected GUIList rewardItems;
    #endregion

    /// <summary>
    /// Looked up on every access, so it always follows Player.Current rather than the player seen
    /// when the window opened.
    /// </summary>
    CBQuestManager manager
    {
        get { return Player.Current.Quests; }
    }

    private IEnumerator UpdateTimer()
    {
        while (this.enabled)
        {
            this.timeText.text = this.manager.GetTrainTime();
            int price = GamePricing.SpeedUpPrice(this.manager.AbsTrainTimer);
            this.speedUpPriceText.text = price.ToString();

            // The window only serves while currentTrainTimer is not positive; once it is, the loop
            // closes the window.
            if (manager.currentTrainTimer > 0)
                this.Close(false);

            yield return new WaitForSeconds(1);
        }
    }

    public void ShowWindow()
    {
        this.upgradeButton.gameObject.SetActive(false);
        this.Open();
        this.titleText.text = Language.Get(title_locale);
        this.descriptionText.text = Language.Get(description_locale);

        int n = 0;

        List<Item> rewards = Player.Current.Quests.Rewards(Player.Current.Quests.TrainBonus);

        foreach (Item item in rewards)
        {
            // Reward slots are taken by index from 0, one ItemPrefab per reward item.
            ItemPrefab station = (ItemPrefab)rewardItems.getElement(n++, true);
            station.Init(item.id, item.Count.ToString());
        }


        // Stopping first keeps a single timer loop running when ShowWindow is called on a window
        // that is already open.
        this.StopAllCoroutines();
        base.StartCoroutine(this.UpdateTimer());
    }

    protected override void Awake()
    {
        this.closeButton.onClick.AddListener(() => this.Close(false));

        this.couseNowButton.onClick.AddListener(delegate
        {
            // The price is recomputed from AbsTrainTimer at click time, so it can differ from the
            // shown text if the timer moved since the last refresh. CouseBoatNow is handed to
            // Payment.Pay as its callback.
            Payment.Pay(new Item(Player.Current.Items.Gems.id, GamePricing.SpeedUpPrice(this.manager.AbsTrainTimer)), Mimenia.SDK.Plugins.StatisticTag.TrainPlus, this.CouseBoatNow, null, Train.instance.gameObject);
        });

        base.Awake();
    }

    public static void Show()
    {
        GUIManager.Instance.GetWindow<UISpeedUpTrain>().ShowWindow();
    }

    private void CouseBoatNow()
    {
        this.manager.SpeedUpTrain();
        this.Close(false);
    }

}
