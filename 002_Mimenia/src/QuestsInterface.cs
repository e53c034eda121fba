/*
 * Shows one quest stage in a window: the customer's model, objective rows for the stages reached
 * so far, the title, the description, the rewards and a claim button. Show gets the window from
 * GUIManager and opens it. Only if the window opened does LoadData stop running coroutines and
 * start IenumeratorLoad, which fills the window over several frames. The load, the claim button
 * and the model animation share allDone, _isSkip and _questActionsOrder. Customer models are
 * instantiated once, cached in allMobs and found again by name on later loads.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.GUI;
using System.Collections.Generic;
using Mimenia.SDK.Plugins;
using System;
using System.Linq;

public class QuestsInterface : WindowBase
{
    #region Private Fields
    /// <summary>
    /// Holds the window that Show last fetched, so the static Show can reach the instance.
    /// </summary>
    private static QuestsInterface _wnd;
    /// <summary>
    /// The stage last passed to LoadData; GetReward claims for it when the claim button runs.
    /// </summary>
    private QuestActionsOrder _questActionsOrder;

    [SerializeField]
    private Text titleText, descriptionText;
    [SerializeField]
    private GUIList rewardsItem;
    [SerializeField]
    private GUIList questItem;
    [SerializeField]
    private Button takeRewardButton;
    [SerializeField]
    private Button closeButton;
    #endregion

    public override void OnOpen()
    {
        // Added on each open and removed in OnClose, so repeated opens do not stack close
        // handlers.
        closeButton.onClick.AddListener(() => Close());
        base.OnOpen();
    }

    public override void OnClose()
    {
        closeButton.onClick.RemoveAllListeners();
        takeRewardButton.onClick.RemoveAllListeners();
        base.OnClose();
    }

    internal static void Show(QuestActionsOrder _questActionsOrder, bool isSkip = true)
    {
        // The load reads OwnerQuest's customer and ID, so a missing stage or owner opens nothing.
        if (_questActionsOrder == null || _questActionsOrder.OwnerQuest == null)
        {
            return;
        }
        _wnd = GUIManager.Instance.GetWindow<QuestsInterface>();
        _wnd.Open();
        // Open may leave the window closed; data is loaded only when IsOpened is true.
        if (_wnd.IsOpened)
        {
            _wnd.LoadData(_questActionsOrder, isSkip);
        }
    }

    /// <summary>
    /// Set on each load from Show's argument, which defaults to true; together with allDone it lets
    /// the claim button grant the reward.
    /// </summary>
    bool _isSkip = true;

    /// <summary>
    /// Starts true for each load and becomes false at the first incomplete objective shown.
    /// </summary>
    bool allDone = true;
    #region ALL MOBS
    public GameObject mobParent;
    private GameObject currentMob;
    /// <summary>
    /// Instantiated customer models under mobParent, reused when a later prefab's name matches.
    /// </summary>
    private List<GameObject> allMobs = new List<GameObject>();
    #endregion
    IEnumerator IenumeratorLoad(QuestActionsOrder questActionsOrder)
    {
        // The model is chosen before the objective loop runs, so StartClickerAnim sees the allDone
        // value that was in place before this load.
        currentMob = Miscellaneous.Utilities.EntityPrefab(questActionsOrder.OwnerQuest.customer);
        ShowMob(currentMob);
        yield return null;
        QuestData data = questActionsOrder.OwnerQuest;

        List<QuestActions> guiObjectives = new List<QuestActions>();
        // Takes stages 0 to CompleteObjectives minus 1; for example, CompleteObjectives 2 gives
        // Objectives[0] and Objectives[1]. When the count is zero, the first stage is used so the
        // window never shows an empty list.
        for (int i = 0; i < questActionsOrder.CompleteObjectives; i++)
        {
            guiObjectives.Add(questActionsOrder.Objectives[i]);
        }
        if (guiObjectives.Count < 1)
        {
            guiObjectives.Add(questActionsOrder.Objectives[0]);
        }

        List<QuestActions.Objective> currentObjectives = new List<QuestActions.Objective>();

        foreach (QuestActions actions in guiObjectives)
        {
            // Flattens the objectives of every chosen stage into one list, in stage order.
            foreach (QuestActions.Objective objective in actions.Objectives)
            {
                currentObjectives.Add(objective);               
            }
        }
        questItem.Clear(0);
        int k = 0;
        allDone = true;

        foreach (QuestActions.Objective objective in currentObjectives)
        {
            // Rows are fetched by increasing index k, one per objective, in the flattened order.
            QuestLine item = questItem.getElement(k++) as QuestLine;
            QuestActions.Objective inner = objective;
            item.Init(inner);
            // allDone is set back for each load, so one incomplete objective holds back only
            // this load's claim.
            if (!inner.IsComplete)
                allDone = false;
            // Yields once per row so a long objective list is built across frames.
            yield return null;
        }

        descriptionText.text = questActionsOrder.Description;
        titleText.text = questActionsOrder.Title;
        SetRewardItems(GamePricing.OneQuestReward(data.ID, questActionsOrder.ID));
        yield return null;
        // Hides the button and drops the previous load's handler before deciding whether this
        // quest gets one; it is shown only when the quest is inStack or _isSkip is set.
        takeRewardButton.gameObject.SetActive(false);
        takeRewardButton.onClick.RemoveAllListeners();
        if (data.inStack || _isSkip)
        {
            takeRewardButton.onClick.AddListener(() =>
            {
                // A click always closes the window, but it claims the reward only when _isSkip and
                // allDone are both true at the moment of the click.
                Close();
                if (_isSkip && allDone)
                {
                    GetReward();
                    return;
                }
            });
            takeRewardButton.gameObject.SetActive(true);
        }
    }

    private void LoadData(QuestActionsOrder questActionsOrder, bool isSkip)
    {
        // This also stops the model animation coroutines; the new load restarts them through
        // ShowMob.
        StopAllCoroutines();
        _questActionsOrder = questActionsOrder;
        _isSkip = isSkip;
        StartCoroutine(IenumeratorLoad(questActionsOrder));

    }

    private void SetRewardItems(IList<Item> items)
    {
        int i = 0;
        rewardsItem.Clear(0);
        foreach (Item item in items)
        {
            (rewardsItem.getElement(i++) as ItemPrefab).Init(item.id, item.Count.ToString());
        }
    }

    private void GetReward()
    {       
        Player.Current.Quests.GetReward(_questActionsOrder);
    }

    #region SHOW MOB
    public void ShowMob(GameObject entityCustomer)
    {
        mobParent.SetActive(true);
        ShowMobsPrefab(entityCustomer);
    }

    private void HideMobsPrefabs()
    {
        foreach (GameObject icon in allMobs)
        {
            icon.SetActive(false);
        }
    }

    private void ShowMobsPrefab(GameObject prefab)
    {
        // Hides every cached model, then reactivates the first one whose name contains the
        // prefab's name or is contained in it. Only when none matches is a new copy made.
        HideMobsPrefabs();
        foreach (GameObject icon in allMobs)
        {
            if (prefab.name.Contains(icon.name) || icon.name.Contains(prefab.name))
            {
                currentMob = icon;
                icon.gameObject.SetActive(true);
                StartClickerAnim(icon);
                return;
            }
        }
        SetMobsPrefab(prefab);
    }

    private void SetMobsPrefab(GameObject prefab)
    {
        GameObject mob = Instantiate(prefab);
        // Unity appends "(Clone)" to instantiated names; stripping it lets the name match in
        // ShowMobsPrefab work on later loads.
        mob.name = mob.name.Replace("(Clone)", string.Empty);
        allMobs.Add(mob);
        // Turns off the map behaviours, collider and click handling where they exist, so the copy
        // only displays.
        UnitAppearance mob_1 = mob.GetComponent<UnitAppearance>();
        if (mob_1 != null)
        {
            mob_1.enabled = false;
        }
        Billboard billboard = mob.GetComponent<Billboard>();
        if (billboard != null)
        {
            billboard.enabled = false;
        }
        YardUnit yardUnit = mob.GetComponent<YardUnit>();
        if (yardUnit != null)
        {
            yardUnit.enabled = false;
        }
        BoxCollider bc = mob.GetComponent<BoxCollider>();
        if (bc != null)
        {
            bc.enabled = false;
        }
        ClickerObject cb = mob.GetComponent<ClickerObject>();
        if (cb != null)
        {
            cb.enabled = false;
        }
        mob.gameObject.layer = 5;

        mob.transform.SetParent(mobParent.transform);
        // Layer 5 is Unity's built-in UI layer; the true argument includes inactive children, so
        // the whole hierarchy moves to it.
        Transform[] transforms = mob.GetComponentsInChildren<Transform>(true);
        mob.layer = 5;
        foreach (Transform child in transforms)
        {
            child.gameObject.layer = 5;
        }

        mob.SetActive(false);
        mob.transform.SetParent(mobParent.transform);
        mob.transform.localPosition = Vector3.zero;
        mob.transform.localScale = Vector3.one*100f;
        mob.transform.rotation = new Quaternion(0, 0, 0, 0);
        mob.SetActive(true);
        allMobs.Add(mob);
        currentMob = mob;
        StartClickerAnim(mob);
    }

    private void StartClickerAnim(GameObject clicker)
    {
        // Builds the state list: "stay_joy" first when allDone is true, then the appearance's idle
        // states. It drives the Animator on the root or, failing that, on a child, and any
        // SkeletonAnimation.
        List<string> _animationStates = new List<string>();
        UnitAppearance _unitAppearance = clicker.GetComponent<UnitAppearance>();

        TweenScaleMulti.Begin(clicker, 0.4f, Vector3.one * 100, new[] { Vector3.one * 0.1f, Vector3.one * 1.1f, Vector3.one });

        if (allDone)
            _animationStates.Add("stay_joy");

        if (_unitAppearance != null)
        {
            _animationStates.AddRange(_unitAppearance.IdleAnimationStates);
        }
        Animator mobAnimator = clicker.GetComponent<Animator>();
        if (mobAnimator == null) mobAnimator = clicker.GetComponentInChildren<Animator>();
        if (mobAnimator != null)
        {
            StartAnim(mobAnimator, _animationStates);
        }
        SkeletonAnimation spine = clicker.GetComponent<SkeletonAnimation>();
        if (spine != null)
        {
            StartCoroutine(UpdateClickerAnimation(spine, _animationStates));
        }
    }


    private void StartAnim(Animator anim, List<string> _animations)
    {
        // UpdateAnimation reads the first entry, so the coroutine starts only when the list has at
        // least one state.
        if (_animations.Count > 0)
        {
            StartCoroutine(UpdateAnimation(anim, _animations));
        }
    }

    private IEnumerator UpdateAnimation(Animator mobAnimator, List<string> _animations)
    {
        // Plays the first state once, then loops random picks. The null yield lets the Animator
        // enter the new state before its length is read, and subtracting deltaTime starts the next
        // state about a frame early.
        mobAnimator.Play(_animations[0]);

        yield return new WaitForSeconds(mobAnimator.GetCurrentAnimatorStateInfo(0).length - Time.deltaTime);
        while (true)
        {
            mobAnimator.Play(_animations.GetRandom());

            yield return null;
            yield return new WaitForSeconds(mobAnimator.GetCurrentAnimatorStateInfo(0).length - Time.deltaTime);
        }
    }

    private IEnumerator UpdateClickerAnimation(SkeletonAnimation spine, List<string> idleAnimationStates)
    {
        // Loops until stopped: a random listed state for 1.5 seconds, then "stay_wait" for 8
        // seconds.
        while (true)
        {
            spine.AnimationName = idleAnimationStates[UnityEngine.Random.Range(0, idleAnimationStates.Count)];
            yield return new WaitForSeconds(1.5f);
            spine.AnimationName = "stay_wait";
            yield return new WaitForSeconds(8f);
        }
    }
    #endregion
}
