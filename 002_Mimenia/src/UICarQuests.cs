/*
 * Delivery order window for the car. OnOpen reads the player's EntityDelivery, refreshes one
 * pooled CarQuestItem per order, selects the first ready, non-deleted order or else row 0, wires
 * the buttons, subscribes to quest enabling and starts the deleted-order update and the idle
 * animation. Select slides a frame to the row and shows its rewards and required items, or hides
 * the details for a deleted order. Send pays the needed items and, on success, StartQuest makes
 * the order active, replaces its slot with a newly generated one, starts the delivery and closes.
 * Delete marks a non-active order as deleted and shows its timer.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UICarQuests : WindowBase
{
    [SerializeField]
    GUIList CarQuestItems;
    [SerializeField]
    GUIList QuestItems;

    public Button CloseButton;
    public Button SendButton;
    public Button DeleteButton;
    public GameObject Frame;
    public Text CoinsText;
    public Text ExpText;
    public Text QuestText;
    public Text QuestNumber;
    public GameObject QuestInfo;
    public DeliveryTimer deliveryTimer;

    public Action<CarQuestInfo> OnQuestFinished;

    [SerializeField]
    Animator deliveryGuy;

    /// <summary>
    /// Kept so OnClose can stop the endless UpdateAnimation loop.
    /// </summary>
    Coroutine animationCoroutine;

    public CarQuestItem SelectedQuest { get; private set; }

    public static UICarQuests Instance { get; set; }

    protected override void Awake()
    {
        Instance = this;
        base.Awake();
    }

    public EntityDelivery Delivery { get; set; }

    public override void OnOpen()
    {
        Delivery = Player.Current.Entities.GetEntity<EntityDelivery>();
        CarQuestItem firstSelected = null;
        for (int i = 0; i < Delivery.CarQuests.Count; i++)
        {
            CarQuestItem item = (CarQuestItem)CarQuestItems.getElement(i, true);
            // Rows are numbered from 1.
            item.Refresh(Delivery.CarQuests[i], i + 1);
            // Only the first row that is not deleted and whose order is ready becomes the default
            // selection.
            if (firstSelected == null && !item.IsDeleted() && item.QuestInfo != null && item.QuestInfo.IsReady())
            {
                firstSelected = item;
            }
        }
        if (firstSelected != null)
        {
            Select(firstSelected);
        }
        else
        {
            Select((CarQuestItem)CarQuestItems.getElement(0, true));
        }
        CloseButton.onClick.AddListener(delegate { this.Close(false); });
        DeleteButton.onClick.AddListener(delegate { DeleteQuest(SelectedQuest); });
        SendButton.onClick.AddListener(delegate { OkButtonClick(); });
        // When an order becomes enabled, the row holding that same order is switched back on.
        Player.Current.Quests.OnQuestEnabled += (carQuestInfo) =>
        {
            for (int i = 0; i < CarQuestItems.count; i++)
            {
                CarQuestItem item = (CarQuestItem)CarQuestItems.getElement(i, true);
                if (item.QuestInfo == carQuestInfo)
                {
                    item.EnableQuest();
                }
            }
        };
        StopCoroutine(Player.Current.Quests.UpdateDeletedQuest());
        StartCoroutine(Player.Current.Quests.UpdateDeletedQuest());
        animationCoroutine = StartCoroutine(UpdateAnimation());
    }

    public override void OnClose()
    {
        CloseButton.onClick.RemoveAllListeners();
        DeleteButton.onClick.RemoveAllListeners();
        SendButton.onClick.RemoveAllListeners();
        // The frame snaps to the first row so the next open starts there.
        Frame.transform.position = new Vector3(Frame.transform.position.x, ((CarQuestItem)CarQuestItems.getElement(0, true)).transform.position.y, Frame.transform.position.z);
        Delivery.CheckQuestReady();
        if (animationCoroutine != null) StopCoroutine(animationCoroutine);
    }

    public void Select(CarQuestItem selectedItem)
    {
        SelectedQuest = selectedItem;
        // The timer panel is shown only for orders held in the deleted-orders manager.
        if (SelectedQuest != null && Player.Current.Quests.DeletedCarQuestsManager.ContainsKey(SelectedQuest.QuestInfo))
        {
            deliveryTimer.ShowPanel(SelectedQuest.QuestInfo);
        }
        else
        {
            deliveryTimer.gameObject.SetActive(false);
        }
        StopCoroutine(MoveFrame());
        StartCoroutine(MoveFrame());
        QuestText.text = selectedItem.QuestName.text;
        QuestNumber.text = selectedItem.Number.ToString();
        // A missing or deleted order clears the item list and hides the reward details.
        if (SelectedQuest == null || SelectedQuest.IsDeleted())
        {
            QuestItems.Clear();
            QuestInfo.SetActive(false);
            return;
        }
        if (SelectedQuest.QuestInfo == Player.Current.Quests.ActiveCarQuest)
        {
            DeleteButton.enabled = false;
        }
        QuestInfo.SetActive(true);
        DeleteButton.enabled = true;
        CoinsText.text = SelectedQuest.QuestInfo.GetCoinReward().ToString();
        ExpText.text = SelectedQuest.QuestInfo.GetExpReward().ToString();
        SetItems();
    }

    IEnumerator MoveFrame()
    {
        float step = AnimationTime;
        int coef = 15;
        // Moves by AnimationTime per pass until within one step of the row, pausing for
        // AnimationTime after every 15 passes; e.g. a distance of 3 with step 0.1 takes about 30
        // passes and two pauses.
        while (Math.Abs(Frame.transform.position.y - SelectedQuest.transform.position.y) > step)
        {
            if (Frame.transform.position.y < SelectedQuest.transform.position.y)
            {
                Frame.transform.position = new Vector3(Frame.transform.position.x, Frame.transform.position.y + step, Frame.transform.position.z);
            }
            else
            {
                Frame.transform.position = new Vector3(Frame.transform.position.x, Frame.transform.position.y - step, Frame.transform.position.z);
            }
            if (--coef == 0)
            {
                coef = 15;
                yield return new WaitForSeconds(AnimationTime);
            }
        }
    }

    protected virtual void SetItems()
    {
        int index = 0;
        QuestItems.Clear();
        // One DeliveryItemPrefab per task, in task order.
        foreach (OtherQuestTask task in SelectedQuest.QuestInfo.tasks)
        {
            (QuestItems.getElement(index++, true) as DeliveryItemPrefab).Init(task.Item);
        }
    }
    private void DeleteQuest(CarQuestItem deletedQuest)
    {
        // The active order and orders already deleted are left as they are.
        if (Player.Current.Quests.ActiveCarQuest == deletedQuest.QuestInfo)
        {
            return;
        }
        if (deletedQuest.IsDeleted())
        {
            return;
        }
        Statistics.OrderCancel("car");
        deletedQuest.Delete();
        deliveryTimer.ShowPanel(deletedQuest.QuestInfo);
        QuestItems.Clear();
        QuestInfo.SetActive(false);
    }
    private void OkButtonClick()
    {
        if (QuestInfo == null || SelectedQuest.IsDeleted())
        {
            return;
        }
        GameObject needGO = Delivery.ViewGameObject;
        // StartQuest runs only from Payment's success callback; the delivery object is passed
        // along with the items.
        Payment.Pay(SelectedQuest.QuestInfo.NeededItemQuest(), StatisticTag.Order, () => { StartQuest(); }, null, needGO);
    }
    private void StartQuest()
    {
        // The order is made active first so the loop below can find its slot by reference and fill
        // it with a newly generated order.
        Player.Current.Quests.ActiveCarQuest = SelectedQuest.QuestInfo;
        for (int i = 0; i < Delivery.CarQuests.Count; i++)
        {
            if (Delivery.CarQuests[i] == Player.Current.Quests.ActiveCarQuest)
            {
                Delivery.CarQuests[i] = Player.Current.Quests.GenerateCarQuestInfo(true);
            }
        }
        Delivery.StartQuest();
        Statistics.OrderDone("car");
        this.Close(false);
    }

    IEnumerator UpdateAnimation()
    {
        while(true)
        {
            // Range with int bounds excludes 4, so one of desk1 to desk3 plays for 2.5 s, then
            // idle for 2 s.
            int randomIdle = UnityEngine.Random.Range(1, 4);
            deliveryGuy.CrossFade("desk" + randomIdle, 0.0f);
            yield return new WaitForSeconds(2.5f);
            deliveryGuy.CrossFade("idle", 0.0f);
            yield return new WaitForSeconds(2.0f);
        }
    }
}
