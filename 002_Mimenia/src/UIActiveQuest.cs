/*
 * Keeps the on-screen list of active quest buttons in step with player, window and quest events.
 * Awake registers handlers on static Player, GUIManager and CBQuestManager events. Window handlers
 * hide the list while a non-cut-scene window is open, and show it again once no window is open and
 * the active player is current. Quest handlers rebuild the list through Reset. _newtList remembers
 * the quests whose buttons are marked as new.
 */
using UnityEngine;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.GUI;
using Mimenia.SDK;
using System.Collections.Generic;

public class UIActiveQuest : MonoBehaviour
{
    [SerializeField]
    private GUIList questGuiList;

    public static UIActiveQuest instance;

    /// <summary>
    /// Grows on pending and begin events, is cleared when the current player loads, and shrinks
    /// through RemoveFromNew.
    /// </summary>
    private List<QuestData> _newtList = new List<QuestData>();

    void Awake()
    {
        // Only the last awakened instance is kept; the handlers come off the static events in OnDestroy.
        instance = this;
        Player.OnAfterLoaded += Player_OnAfterLoaded;
        Player.OnActiveChanged += PlayerOnOnAfterLoaded;
        GUIManager.OnWindowOpened += GUIManager_OnWindowOpened;
        GUIManager.OnWindowClosed += GUIManager_OnWindowClosed;
        CBQuestManager.OnQuestPending += CBQuestManager_OnQuestPending;
        CBQuestManager.OnQuestBegin += CbQuestManagerOnOnQuestBegin;
        CBQuestManager.OnQuestComplete += CBQuestManager_OnQuestComplete;
        CBQuestManager.OnQuestStage += CBQuestManager_OnQuestStage;
    }

    void OnDestroy()
    {
        Player.OnAfterLoaded -= Player_OnAfterLoaded;
        Player.OnActiveChanged -= PlayerOnOnAfterLoaded;
        GUIManager.OnWindowOpened -= GUIManager_OnWindowOpened;
        GUIManager.OnWindowClosed -= GUIManager_OnWindowClosed;
        CBQuestManager.OnQuestPending -= CBQuestManager_OnQuestPending;
        CBQuestManager.OnQuestBegin -= CbQuestManagerOnOnQuestBegin;
        CBQuestManager.OnQuestComplete -= CBQuestManager_OnQuestComplete;
        CBQuestManager.OnQuestStage -= CBQuestManager_OnQuestStage;
    }

    private void GUIManager_OnWindowClosed(WindowBase obj = null)
    {
        // The list comes back only after the last open window closes, and only for the current
        // player.
        if (GUIManager.Instance.AnyWindowsOpened())
        {
            return;
        }
        if (Player.Active.IsCurrent())
        {
            questGuiList.gameObject.SetActive(true);
        }
    }

    private void GUIManager_OnWindowOpened(WindowBase obj = null)
    {
        // Cut-scene windows leave the list visible; any other window, or a call with no window,
        // hides it.
        if (obj != null && (obj.Settings & WindowBase.WindowSettings.CutScene) > 0)
        {
            return;
        }
        questGuiList.gameObject.SetActive(false);        
    }

    /// <summary>
    /// On a change of active player, the list is shown for the current player (if no window is
    /// open) and hidden otherwise.
    /// </summary>
    private void PlayerOnOnAfterLoaded(Player player)
    {
        if (player.IsCurrent())
        {
            GUIManager_OnWindowClosed();
        }
        else
        {
            GUIManager_OnWindowOpened();
        }
    }

    private void Player_OnAfterLoaded(Player arg1, bool arg2)
    {
        if (arg1.IsCurrent())
        {
            // A fresh load of the current player drops all new marks before the list is rebuilt.
            _newtList.Clear();
            Reset();
        }
        else
        {
            questGuiList.gameObject.SetActive(false);
        }
    }

    void CBQuestManager_OnQuestStage(QuestActionsOrder questActionsOrder, QuestActions arg2)
    {
        Reset(); 
    }

    void CBQuestManager_OnQuestComplete(QuestActionsOrder questActionsOrder)
    {
        Reset();
    }

    void CBQuestManager_OnQuestPending(QuestData obj)
    {
        _newtList.AddOnce(obj);
        Reset(obj.Order);
    }

    void CbQuestManagerOnOnQuestBegin(QuestActionsOrder questActionsOrder)
    {
        // Begin events in the first 5 seconds after a level loads are ignored, so quests started
        // during loading are not marked new.
        if (Time.timeSinceLevelLoad < 5)
        {
            return;
        }
        _newtList.AddOnce(questActionsOrder.OwnerQuest);
        Reset();
    }

    private void Reset(QuestActionsOrder current = null)
    {
        questGuiList.Clear(0);

        List<QuestActionsOrder> allQuests = new List<QuestActionsOrder>();
        // Gathers the current stages of every quest list, then gives a button only to stages whose
        // active step is conditional. The index k advances only for those stages, so with three
        // stages where the second is not conditional, buttons 0 and 1 are used.
        foreach (CBQuestManager.QuestList quest in Player.Current.Quests.AllQuests)
        {
            allQuests.AddRange(quest.GetCurrents());
        }
        int k = 0;
        foreach (QuestActionsOrder order in allQuests)
        {
            if (order.Active != null && order.Active.IsConditionalStage)
            {
                bool isNew = false;

                if(_newtList != null)
                {
                    isNew = _newtList.Contains(order.OwnerQuest);
                }

                ((questGuiList.getElement(k++)) as UiActiveQuestButton).Init(order, isNew);                
            }
        }
    }

    public void RemoveFromNew(QuestData order)
    {
        _newtList.Remove(order);
    }
}
