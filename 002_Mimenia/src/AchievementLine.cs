/*
 * Fills one row of the achievement list from an Achievement: title, description, a progress bar or
 * a claim button, the next reward placed over its medal, and medal sprites for earned levels. Init
 * runs whenever the row is shown. The claim button calls TakeRewards, which grants the reward,
 * redraws the row and then runs the callback passed to Init so the owning list can rebuild.
 * HideObj switches the row's panel on or off by its world height while the list scrolls.
 */
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using System;
using UnityEngine;
using UnityEngine.UI;

public class AchievementLine : GUIItem {
    [SerializeField]
    GameObject ActivePanel;
    [SerializeField]
    Text achievementTitle;
    [SerializeField]
    Image achievementIcon;
    [SerializeField]
    Sprite achievementIconDefault;
    [SerializeField]
    Text achievementDescription;
    [SerializeField]
    Button takeRewardButton;
    /// <summary>
    /// One image per level; Init indexes it by the achievement's level.
    /// </summary>
    [SerializeField]
    Image[] medals = new Image[3];
    /// <summary>
    /// Entry 3 is given to every medal first; entries 0 to 2 then replace it on earned levels.
    /// </summary>
    [SerializeField]
    Sprite[] medalsSprite = new Sprite[4];
    [SerializeField]
    ExpSlider progressSlider;
    [SerializeField]
    ItemPrefab rewardItem;
    [SerializeField]
    Text scoreCount;

    /// <summary>
    /// World position saved by Init and HideObj; nothing in this class reads it.
    /// </summary>
    public Vector3 myPos;
    Achievement myAchieve;
    Action checkDone;
    
    public bool Active {
        get { return ActivePanel.activeSelf; }
        set { ActivePanel.SetActive(value); }
    }

    public void Init(Achievement achieve, Action checkDone) {
        myPos = transform.position;
        this.checkDone = checkDone;
        myAchieve = achieve;
        achievementTitle.text = achieve.name.Localize();
        // Format puts maxProgress into the localized text's placeholder; if the text's
        // placeholders don't fit, Format throws and the plain localized text is shown instead.
        try
        {
            achievementDescription.text = string.Format(Language.Get(achieve.name + "_info"), achieve.maxProgress);
        }
        catch
        {
            achievementDescription.text = Language.Get(achieve.name + "_info");
        }

        int level = achieve.level;
        float progress = achieve.progress;
        float maxValue = achieve.maxProgress;

        // All levels claimed: full bar reading "Max", with no reward icon and no claim button.
        if (achieve.RewardDone)
        {
            rewardItem.gameObject.SetActive(false);
            progressSlider.transform.parent.gameObject.SetActive(true);
            scoreCount.text = "Max";
            progressSlider.value = 1;
            takeRewardButton.gameObject.SetActive(false);
        }
        else
        {
            // The current level indexes the next unclaimed level, whose reward is shown.
            Item reward = myAchieve.levels[achieve.level].reward;
            rewardItem.gameObject.SetActive(true);
            rewardItem.Init(reward.id, reward.Count.ToString());
            // The reward icon sits above the medal of that level, at a fixed local y of 19.5.
            rewardItem.transform.localPosition = new Vector3(medals[level].transform.localPosition.x, 19.5f);
            // Once progress reaches the goal, the bar is swapped for the claim button.
            if (progress >= maxValue)
            {
                progressSlider.transform.parent.gameObject.SetActive(false);
                takeRewardButton.gameObject.SetActive(true);
            }
            else
            {
                progressSlider.transform.parent.gameObject.SetActive(true);
                scoreCount.text = progress + "/" + maxValue;
                // Example: progress 3 of 10 shows "3/10" and a bar at 0.3.
                progressSlider.value = Mathf.Clamp01(progress / maxValue);
                takeRewardButton.gameObject.SetActive(false);
            }
        }

        foreach(Image item in medals)
        {
            item.sprite = medalsSprite[3];
        }
        // Earned count is all levels when claimed, else the current level. Example: level 2, not
        // done, gives medals 0 and 1 sprites 0 and 1, and medal 2 keeps sprite 3.
        for (int i = 0; i < (achieve.RewardDone ? achieve.levels.Count : achieve.level); i++)
        {
            medals[i].sprite = medalsSprite[i];
        }
    }

    void TakeRewards()
    {
        // The reward is taken first so the redraw below reads the new level; the callback runs
        // last.
        myAchieve.GetReward();
        Init(myAchieve, checkDone);
        checkDone.Invoke();
    }
    public void HideObj() {
        myPos = transform.position;
        // Visible only while world y is strictly between -4 and 4.
        Active = transform.position.y > -4 & transform.position.y < 4;
    }
    void OnEnable()
    {
        // The listener is added on enable and all are removed on disable, so re-enabling never
        // stacks clicks.
        takeRewardButton.onClick.AddListener(TakeRewards);
    }
    void OnDisable()
    {
        takeRewardButton.onClick.RemoveAllListeners();
    }
}
