/*
 * Drives one car of the train: its Animator state, a gold marker, and an icon with a have/need
 * counter. Train puts each car into one of three states: NeedItem for a task waiting for an item,
 * HaveReward when rewards are ready, or Clear when it is empty. Go and Close also empty it.
 * NeedItem keeps the counter current by subscribing to the player's item updates, until Clear or a
 * handler call with no task removes the subscription. A tap pays for the task's item, which takes
 * it from the drop container, reports it to the quests and closes the car. When the car holds
 * rewards, a tap takes the train reward instead.
 */
using System;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Вагон поезда
/// </summary>
public class Carriage: MonoBehaviour, IClickable {

    #region Constants

    private const string CloseAnimName = "Vagon_closed_all";

    private const string OpenAnimName = "Vagon_open_all";

    private const string GoAnimName = "Vagon_on";

	private const string GoAnimName2 = "Vagon_on2";

    private const string StopAnimName = "Vagon_open_baze";

    private const string GotovAnimName = "vagon_gotov";

    #endregion


    #region Fields

	/// <summary>
	/// Position of the car in the train. Its parity picks the departure animation, and it is passed
	/// along when rewards are given.
	/// </summary>
	public int Index;

    public Animator MyAnimatror;

    public GameObject ImageGold;

    public Collider MyCollider;

    public Text Text;

	public Image Icon;

    private OtherQuestTask _myTask;

    private Item[] _myRewards;

    #endregion




    #region Functions

    public void Go(bool isGoing) {
        if (!isGoing) return;
        Clear();
		// Even indices play the first departure animation and odd ones the second; for example,
		// index 3 plays GoAnimName2.
		MyAnimatror.CrossFade(Index%2==0 ? GoAnimName : GoAnimName2, 0.0f);
    }

    public void Close() {
        MyAnimatror.CrossFade(CloseAnimName, 0.0f);
        Clear();
    }

    public void Open() {
        ImageGold.SetActive(false);
        MyAnimatror.CrossFade(OpenAnimName, 0.0f);
        Player.Current.Quests.GiveReward(_myRewards,Index);
        Clear();
        // If CheckTrainReward returns true after this reward, every car of the train is set up
        // again from the quest state.
        if (Player.Current.Quests.CheckTrainReward())
            Train.instance.InitCarriages();
    }

    public void Stop(bool haveRewards = false) {
        MyAnimatror.CrossFade(haveRewards ? GotovAnimName : StopAnimName, 0.0f);
        ImageGold.SetActive(haveRewards);
    }

    public void NeedItem(OtherQuestTask task) {
        Stop();
        // A null task leaves the car stopped with nothing shown, and a finished task closes the
        // car.
        if (task == null) return;
        if (task.State == QuestState.Done) {
            Close();
            return;
        }
        _myTask = task;
        InitTask();
        Player.Current.Items.ItemsUpdatedEvent += ItemUpdate;
    }

    private void InitTask() {
        var item = _myTask.Item;
        var needCount = (int) item.Count;
        var count = Player.Current.Items.ItemCount(item.id);
        Icon.transform.parent.gameObject.SetActive(true);
        Icon.sprite = item.Data.icon;

        // The counter reads have/need; for example, holding 3 of 5 shows "3/5" in the bad color,
        // which turns to the good color at 5 or more.
        Text.text = count + "/" + needCount;
        Text.color = count >= needCount ? ItemPrefab.GoodColor : ItemPrefab.BadColor;
    }

    private void ItemUpdate(int pid, int pcount) {
        // A call that finds no task removes this handler, so a car emptied elsewhere stops
        // listening.
        if (_myTask == null) {
            Player.Current.Items.ItemsUpdatedEvent -= ItemUpdate;
            return;
        }
        InitTask();
    }

	public void HaveReward(Item[] rewards) {
        Stop(true);
        _myRewards = rewards;
        Icon.transform.parent.gameObject.SetActive(false);
    }

    public void Clear() {
        _myRewards = null;
        _myTask = null;
        Player.Current.Items.ItemsUpdatedEvent -= ItemUpdate;
        Icon.transform.parent.gameObject.SetActive(false);
    }

    #endregion

    #region IClickable implementation
    public void OnTap() {
        if(!Player.Active.IsCurrent()) return;
        if (!Train.instance.available) return;
        // A car with a task pays for its item, and LoadItemClick runs only after the payment to
        // take the item and close the car.
        if (_myTask != null) {
            Payment.Pay(_myTask.Item, StatisticTag.Train, LoadItemClick);	
        }
        if (_myRewards != null)
            Player.Current.Quests.TakeTrainReward();
    }

    public void TakeReward() {
        MyAnimatror.CrossFade(OpenAnimName, 0.0f);
    }

    #endregion

    void LoadItemClick(){
		// The count is passed negated, so the task's amount is taken out of the drop container.
		DropContainer.Instance.Use(_myTask.Item.id, -(int)_myTask.Item.Count);
		Player.Current.Quests.CheckCarriegesTasks(_myTask);
		Close();
    }
}
