/*
 * Quest tutorial step that puts the quest's reward out for the player to claim. It finishes the
 * step once the claim has happened and no window is in the way. With an auto-collect mode, it
 * claims on the player's behalf as soon as all objectives are done and the inventory can take the
 * reward. AutoOpen shows the quest window first. When experience is part of the reward, completion
 * waits for the experience counter animation, with a 5-second fallback. End removes every event
 * handler and coroutine, since the events are static.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tutorial;
using UnityEngine;
using UnityEngine.UI;

public class QuestActionPutReward : TutorialAction
{
    public const string Name = "Quests/PUT_REWARD";
    public const string Description = "Выкладывает награду за квест в меню где игрок вручную должен её забрать. После действия игрока квест продолжается с этого момента.";
    [Tooltip("Если FALSE, то окно квеста автоматически откроется при выполенни всех условий и заставит игрока забрать награду.")]
    public QuestActions.AutoCollectMode CollectMode;

    private QuestActions quest;


    /// <summary>
    /// True while the reward contains experience and its counter animation is still expected. It
    /// decides which wait CompleteTimout uses.
    /// </summary>
    private bool gotExp;

    protected override void Begin()
    {
        quest = Root as QuestActions;
        // Only valid inside QuestActions that have orders. Anywhere else the step logs a warning
        // and completes at once.
        if ((quest == null) || (quest.Orders == null))
        {
            Debug.LogWarning("Can be used in quests only!");
            Complete();
            return;
        }

        gotExp = quest.GetReward().Find(t => t.id == ItemDatabase.instance.expId) != null;

        Player.Current.Quests.PutReward(quest.Orders);
        CBQuestManager.OnQuestClaimed += Waiting;
        if (gotExp)
        {
            UIItemCountSlider.OnAnimationEnd += CheckAnim;
        }

        if (CollectMode != QuestActions.AutoCollectMode.NoAuto)
        {
            // When objectives are already met, completion is attempted immediately. Otherwise
            // progress updates for this quest retry it.
            if (TryComplete())
                return;
            CBQuestManager.OnQuestUpdateProgress += CheckProgress;
        }
    }

    private void CheckProgress(QuestActions _questActions, QuestLogic _questLogic)
    {
        if (_questActions == quest)
            TryComplete();
    }

    private bool TryComplete()
    {
        foreach (var objective in quest.GetObjectives())
            if (!objective.IsComplete)
                return false;

        // The reward is not claimed while the inventory would reject it under
        // ProcessMethod.Reject.
        if (!Player.Current.Items.CanAddItems(quest.GetReward(), ProcessMethod.Reject))
        {
            return false;
        }

        if (CollectMode == QuestActions.AutoCollectMode.AutoOpen)
        {
            // Completion continues once the quest window closes.
            GUIManager.Instance.GetWindow<QuestsInterface>().OnThisClosed += OnQuestClosed;
            QuestsInterface.Show(quest.Orders, isSkip: true);
        }
        else
        {
            OnQuestClosed();
        }
        return true;
    }

    private void OnQuestClosed()
    {
        GUIManager.Instance.GetWindow<QuestsInterface>().OnThisClosed -= OnQuestClosed;
        // A successful claim here returns early. A failed claim, or an order that is already
        // complete, goes straight to the completion timer.
        if (!quest.Orders.IsComplete && Player.Current.Quests.GetReward(quest.Orders))
            return;

        StartCoroutine(CompleteTimout()); // Если не в окне квестов, то рестартим игровой процесс
    }

    protected override void End()
    {
        StopAllCoroutines();
        GUIManager.OnWindowClosed -= GuiManagerOnOnWindowClosed;
        UIItemCountSlider.OnAnimationEnd -= CheckAnim;
        CBQuestManager.OnQuestClaimed -= Waiting;
        CBQuestManager.OnQuestUpdateProgress -= CheckProgress;
    }

    /// <summary>
    /// Reacts only to the claim of this step's own quest.
    /// </summary>
    private void Waiting(QuestData _quest, List<Item> _items)
    {
        if (quest.OwnerQuest != _quest)
            return;
        StartCoroutine(CompleteTimout());
    }

    private IEnumerator CompleteTimout()
    {
        // Experience case: gives the counter animation 5 seconds and then completes, unless the
        // step has already completed.
        if (gotExp)
        {
            yield return new WaitForSeconds(5f);
            gotExp = false;
            if (IsComplete)
                yield break;
            Complete();
            yield break;
        }
        // Otherwise waits briefly and completes only when no window is open. If one is, it waits
        // for that window to close and tries again.
        yield return new WaitForSeconds(0.1f);
        if (!GUIManager.Instance.AnyWindowsOpened())
            Complete();
        else
            GUIManager.OnWindowClosed += GuiManagerOnOnWindowClosed;
    }

    /// <summary>
    /// Ignores other items while experience is still expected, and ignores the animation while the
    /// order is still among the pending rewards. Once past that, it cancels the 5-second fallback
    /// and restarts the timer on the short path, because gotExp is now false.
    /// </summary>
    private void CheckAnim(Item _item)
    {
        if (gotExp && _item.id != ItemDatabase.instance.expId)
            return;
        if (Player.Current.Quests.GetRewardsPending().Contains(quest.Orders)) //are not gotten yet
            return;
        UIItemCountSlider.OnAnimationEnd -= CheckAnim;
        gotExp = false;
        StopAllCoroutines();
        StartCoroutine(CompleteTimout());
    }

    private void GuiManagerOnOnWindowClosed(WindowBase _windowBase)
    {
        // One-shot handler: it unsubscribes first, so each closing window starts at most one new
        // check.
        GUIManager.OnWindowClosed -= GuiManagerOnOnWindowClosed;
        StartCoroutine(CompleteTimout());
    }
}
