/*
 * Achievement window: on open it copies and sorts the achievement list, then fills pooled
 * AchievementLine rows one at a time over AnimationTime while summing earned and total levels for
 * the counter. Each row gets ShowAll as its callback, so claiming any reward rebuilds the whole
 * list. The scroll listener is attached only after loading ends, and then each scroll change lets
 * every row hide itself by position. Opening is refused below the player level at which
 * achievements appear.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Quests;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIAchievementInterface : WindowBase
{
    /// <summary>
    /// Set in Awake; OnOpen works through it.
    /// </summary>
    static UIAchievementInterface instance;
   [SerializeField]
    Button closeButton;
    [SerializeField]
    Text farmCount;
    [SerializeField]
    Text doneCount;


    [SerializeField]
    GUIList achievementsPool;
    [SerializeField]
    ScrollRect scroller;

    /// <summary>
    /// Animation state for UpdateScroll: current and target y.
    /// </summary>
    float currentX, newval;
    List<AchievementLine> allAchievments = new List<AchievementLine>();

    public UIAchievementInterface() { }

    List<Achievement> achievmentsList {
        get { return AchievementManager.Instance.Achivements; }
    }

    void ShowAll() {
        // Listeners are removed and coroutines stopped before restarting, so a rebuild called from
        // a row never runs beside an earlier load.
        isLoading = true;
        scroller.onValueChanged.RemoveAllListeners();
        allAchievments.Clear();
        StopAllCoroutines();
        StartCoroutine(LoadItemCoroutine());
    }
    IEnumerator LoadItemCoroutine() {
        // A copy is sorted so the manager's own list keeps its order.
        List<Achievement> tempList = new List<Achievement>(achievmentsList);
        tempList.Sort(Achievement.compare);
        doneCount.text = string.Empty;
        int done = 0;
        int total = 0;
        for (int i = 0; i < tempList.Count; i++) {
            AchievementLine achieve = achievementsPool.getElement(i, true) as AchievementLine;
            allAchievments.Add(achieve);
            achieve.Init(tempList[i], ShowAll);
            // Example: a 3-level achievement at level 1, not done, adds 1 to done and 3 to total.
            done += (tempList[i].RewardDone ? tempList[i].levels.Count : tempList[i].level);
            total += tempList[i].levels.Count;

            // Each delay is AnimationTime divided by the count, so the whole list fills in about
            // AnimationTime; e.g. 0.5 over 10 achievements waits 0.05 s per row.
            yield return new WaitForSeconds(AnimationTime / achievmentsList.Count);
        }
        doneCount.text = done.ToString() + "/" + total.ToString();
        StopAllCoroutines();
        LoadAll();
    }
    void LoadAll() {
        scroller.onValueChanged.AddListener(CheckPosition);
        isLoading = false;
    }
    void CheckPosition(Vector2 scrollPos) {
        foreach (AchievementLine item in allAchievments) {
            item.HideObj();
        }
    }

    /// <summary>
    /// Returns indices of achievements that are done, not fully claimed and below their last level,
    /// and writes the summed levels over count times 3 into the counter.
    /// </summary>
    private List<int> FirstDone()
    {
        int level = 0;
        List<int> ints = new List<int>();
        foreach (Achievement _achievmentData in achievmentsList)
        {
            level += _achievmentData.level;
            if (_achievmentData.done && !_achievmentData.RewardDone && _achievmentData.level < _achievmentData.levels.Count)
            {
                ints.Add(achievmentsList.IndexOf(_achievmentData));
            }
        }
        doneCount.text = level + "/" + (achievmentsList.Count * 3);
        return ints;
    }

    IEnumerator UpdateScroll(RectTransform rect) {
        // Step per 0.05 s tick grows with distance: under 200 gives 42, under 800 gives 83, else
        // 124; e.g. 500 units moves 83 per tick.
        var durationUpdate = AnimationDurationByCount(Mathf.Abs(currentX - newval));
        Debug.Log(durationUpdate);
        while (currentX < newval) {
            currentX += durationUpdate;
            rect.localPosition = new Vector3(0, currentX, 0);
            if (currentX >= newval) {
                StopAllCoroutines();
            }
            yield return new WaitForSeconds(0.05f);
        }
    }
    float AnimationDurationByCount(float countToUpdate) {
        if (countToUpdate < 200)
            return 42;
        if (countToUpdate < 800)
            return 83;
        return 124;
    }

    private void CloseWindow()
    {
        Close(false);
    }

    protected override void Awake()
    {
        instance = this;
        base.Awake();
    }

    public override void OnOpen() {
        instance.gameObject.SetActive(true);
        instance.ShowAll();
        closeButton.onClick.AddListener(CloseWindow);
    }
    /// <summary>
    /// Rows are hidden, the pool returns to local y 165 and scrolling stops driving rows, ready for
    /// the next open.
    /// </summary>
    public override void OnClose() {
        foreach (AchievementLine item in allAchievments) {
            item.Active = false;
        }
        var rectTransform = achievementsPool.GetComponent<RectTransform>();
        rectTransform.localPosition = new Vector3(0, 165, 0);
        scroller.onValueChanged.RemoveAllListeners();
    }

    /// <summary>
    /// Below appearLevel a floating text shows that level and the window stays shut.
    /// </summary>
    protected override bool TryOpen()
    {
        if (Mimenia.SDK.Player.Current.level >= Mimenia.SDK.Player.Current.Achievements.appearLevel)
            return true;

        SoaringText.instance.Init(Mimenia.SDK.Player.Current.Achievements.appearLevel,1f);

        return false;
    }
}
