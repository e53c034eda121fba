/*
 * One slot in the car quest list. It shows a quest's name, number, coin and experience rewards and
 * a ready mark, or a clock while the quest sits in the deleted-quests manager. Refresh sets every
 * visual from QuestInfo, and Delete and EnableQuest change the player's quest state and then call
 * Refresh. Clicking selects the slot through UICarQuests. Number is 1-based: slot Number writes to
 * CarQuests index Number - 1.
 */
using Mimenia.SDK;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

public class CarQuestItem : GUIItem
{
    public GameObject Mark;
    public GameObject Item;
    public Text CoinsText;
    public Text ExpText;
    public Text NumberText;
    public Text QuestName;
    public GameObject Clock;

    public int Number;

    [HideInInspector]
    public CarQuestInfo QuestInfo;

    public void OnClick()
    {
        UICarQuests.Instance.Select(this);
    }

    /// <summary>
    /// A number of -1 keeps the current Number; any other value replaces it and is copied into the
    /// quest info.
    /// </summary>
    public void Refresh(CarQuestInfo questInfo, int number = -1)
    {
        QuestInfo = questInfo;

        if (questInfo != null && questInfo.Name != null)
        {
            QuestName.text = Language.Get(questInfo.Name);
        }

        if (number != -1)
        {
            Number = number;
            if (QuestInfo != null)
            {
                QuestInfo.Number = Number;
            }
        }
        // The deleted check comes first, so a deleted quest shows only the clock. IsDeleted is
        // false when QuestInfo is null.
        if (IsDeleted())
        {
            Item.SetActive(false);
            Clock.SetActive(true);
        }
        else
        {
            Clock.SetActive(false);
            if (questInfo == null)
            {
                // A null quest marks an empty slot; disabling both button components keeps it from
                // being selected.
                DisableItem();
            }
            else
            {
                Item.SetActive(true);
                GetComponent<Button>().enabled = true;
                GetComponent<EnhancedButton>().enabled = true;

                NumberText.text = Number.ToString();
                CoinsText.text = questInfo.GetCoinReward().ToString();
                ExpText.text = questInfo.GetExpReward().ToString();

                Mark.SetActive(QuestInfo.IsReady());
            }
        }
    }
    private void DisableItem()
    {
        Item.SetActive(false);
        GetComponent<Button>().enabled = false;
        GetComponent<EnhancedButton>().enabled = false;
    }

    public void EnableQuest()
    {
        // The old quest is saved because QuestInfo is overwritten before the deleted-quests entry
        // is removed.
        var deleted = QuestInfo;
        QuestInfo = Player.Current.Quests.GenerateCarQuestInfo(true);
        Player.Current.Quests.DeletedCarQuestsManager.Remove(deleted);
        // Slot 3 writes the new quest to CarQuests[2], so the delivery list and this slot hold the
        // same object.
        UICarQuests.Instance.Delivery.CarQuests[Number - 1] = QuestInfo;
        Refresh(QuestInfo);

        Item.SetActive(true);
        Clock.SetActive(false);
        UICarQuests.Instance.Select(this);
    }

    public void Delete()
    {
        // The quest is recorded in the deleted-quests manager with the current Clocks.time.
        // UpdateDeletedQuest is started on this component, and the final Refresh shows the clock
        // because IsDeleted is now true.
        Player.Current.Quests.EnabledNames.Add(QuestInfo.Name);
        Player.Current.Quests.DeletedCarQuestsManager.Add(QuestInfo, Clocks.time);
        StopCoroutine(Player.Current.Quests.UpdateDeletedQuest());
        StartCoroutine(Player.Current.Quests.UpdateDeletedQuest());

        Refresh(QuestInfo);
    }

    public bool IsDeleted()
    {
        return QuestInfo != null && Player.Current.Quests.DeletedCarQuestsManager.ContainsKey(QuestInfo);
    }
}
