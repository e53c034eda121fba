/*
 * Runs a delivery station that owns a helicopter view, a present used as the reward, and order
 * markers for car quests. When the helicopter view loads, the vehicle is sped up with OnReturn as
 * its callback. Tapping the station does one of three things: it claims a pending reward, reports
 * that the car is on its way, or opens the car-quest window. StartQuest queues a job and sends the
 * vehicle. When the vehicle returns during an active car quest, the present appears, and coins and
 * experience are paid once, guarded by canTakeReward. CheckQuestReady mirrors which car quests are
 * ready onto the markers and toggles the station animation.
 */
using UnityEngine;
using Mimenia.SDK;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.GUI;
using System;

[RequireComponent(typeof(ComponentJobQueueData))]
public class EntityDelivery : EntityStatic
{
	private Animator animator;
	public Helicopter Vehicle { get; private set; }
	private Present reward;
	/// <summary>
	/// This is true only between a return with an active car quest and the first claim. Both OnTap
	/// and the present handler clear it, so the reward is paid once.
	/// </summary>
	private bool canTakeReward = false;
	private ComponentJobQueueData jobs;

	protected override void Init()
	{
		base.Init();
		// This subscribes to a static event, which OnDisable removes.
		Helicopter.OnLoaded += OnLoaded;
		jobs = GetData<ComponentJobQueueData>();

		// bind click events
		ComponentMapObjectData mapData = GetData<ComponentMapObjectData>();
		mapData.OnSelectFirst += OnTap;

		reward = GetViewComponentInChildren<Present>();

		Player.Quests.OnQuestEnabled += delegate(CarQuestInfo quest)
        {
            CheckQuestReady();
        };
	}

    void OnLoaded()
    {
        Vehicle = GetViewComponentInChildren<Helicopter>();
        SpeedUp(OnReturn);
        // Replaces the initial array of six empty slots with the markers found in the loaded view.
        orders = GetViewComponentsInChildren<OrderPrefab>();
        animator = GetViewComponentInChildren<Animator>();
    }

    void OnReturn()
	{
		canTakeReward = Player.Current.Quests.ActiveCarQuest != null;

		if (canTakeReward)
		{
			reward = GetViewComponentInChildren<Present>();
			reward.gameObject.SetActive(true);
			// The handler checks the flag so that a reward already claimed by tapping the station
			// is not paid again through the present.
			reward.OnTakeReward += delegate () { if (canTakeReward) { TakeCarReward(); canTakeReward = false; } };		

			// isFirstQuest is set only by ForceStart and is consumed by the first return that has
			// an active car quest.
			if (isFirstQuest)
			{
				GameCamera.instance.ShowObject(Vehicle.transform);
				isFirstQuest = false;
			}
        }
    }

    private bool isFirstQuest;

    public void OnEnable()
    {
        Player.Current.Items.ItemsUpdatedEvent += OnItemsUpdated;
        Player.OnLevelUp += OnLevelUp;

        // Rebuilt on every enable. For example, DeliveryQuestNamesCount 3 gives quest_name1 to
        // quest_name3. TakeCarReward appends the name of each finished quest.
        Player.Current.Quests.EnabledNames = new List<string>();
        for (int i = 1; i <= Player.Current.Quests.DeliveryQuestNamesCount; i++)
            Player.Current.Quests.EnabledNames.Add("quest_name" + i);
    }

    private void OnDisable()
    {
        Player.Current.Items.ItemsUpdatedEvent -= OnItemsUpdated;
        Player.OnLevelUp -= OnLevelUp;
        Helicopter.OnLoaded -= OnLoaded;
    }

    private void OnLevelUp(Player obj)
    {
        UpdateQuestCount();
    }

    private void OnItemsUpdated(int pId, int pCount)
    {
        if (Player.Active.IsCurrent())
            CheckQuestReady();
    }

    public List<CarQuestInfo> CarQuests
	{
		get
		{
			// Creates and fills the list lazily when it is empty, so callers always get the
			// refreshed list.
			if(Player.Current.Quests.CarQuests.Count < 1)
			{
				Player.Current.Quests.CarQuests = new List<CarQuestInfo>();
				Player.Current.Quests.RefreshCarQuests();
			}

			return Player.Current.Quests.CarQuests;
		}
	}

	public void SpeedUp(Vehicle.EventHandler onReturn = null)
	{
		canTakeReward = false;

		if (Vehicle != null)
			Vehicle.SpeedUp(onReturn);
	}

	public bool OnTap(bool isCurrent)
	{
		if (isCurrent && Vehicle != null)
		{
			if (canTakeReward)
			{
				TakeCarReward();
				canTakeReward = false;
				return false;
			}
			else if(Player.Current.Quests.ActiveCarQuest != null || Vehicle.ReturnTime > 0 || Vehicle.available == false)
			{
				SoaringText.instance.Init(Language.Get("car_onway"));
				if (jobs.GetCurrentJob() != null)
					WindowBase.Open<UIProgressDelivery>().Open(this);
				return false;
			}
			GUIManager.Instance.GetWindow<UICarQuests>().Open();
			// Returns true only when the quest window opens; every other path returns false.
			return true;
		}

		return false;
	}

	private void UpdateQuestCount()
	{
		// Tops the list up to the count returned for the player's current level. For example, a
		// count of 4 with 2 existing quests generates two more.
		if (Player.Current.Quests.GetCarQuestsCount() > CarQuests.Count)
		{
			for (int i = CarQuests.Count; i < Player.Current.Quests.GetCarQuestsCount(); i++)
				CarQuests.Add(Player.Current.Quests.GenerateCarQuestInfo());
		}

		CheckQuestReady();
	}

	private OrderPrefab[] orders = new OrderPrefab[6];
	private bool anyQuestReady;

	public void CheckQuestReady()
	{
		if (orders == null)
			return;

		// i advances for every entry, including null ones, so quest k always maps to marker k.
		// Quests beyond the last marker are ignored.
		int i = 0;

		for (int j = 0; j < orders.Length; j++)
		{
			if (orders[j] != null)
				orders[j].Active = false;
		}

		foreach (var carQuest in CarQuests)
		{
			if (carQuest != null && i < orders.Length)
			{
				if (orders[i] != null)
				{
                    orders[i].Active = true;
					// A quest is marked ready only if IsReady holds and no key in the
					// deleted-quest manager has the same Number.
					bool ready = carQuest.IsReady() && !Player.Current.Quests.DeletedCarQuestsManager.Keys.ToList().Contains(x => x.Number == carQuest.Number);
                        orders[i].Ready = ready;
				}
			}
			i++;
		}

		int count = 0;
		foreach (var order in orders)
			if (order != null && order.Ready)
				count++;

		// The animator is touched only when the any-ready state flips, so repeated checks do not
		// restart "start" or "end".
		if (animator != null && anyQuestReady != (count != 0))
		{
			anyQuestReady = count != 0;

			if (anyQuestReady)
				animator.CrossFade("start", 0);
			else
				animator.CrossFadeInFixedTime("end", 0);
		}
	}

	public void TakeCarReward()
	{
		if (Player.Current.Quests.ActiveCarQuest != null)
		{
			Player.Current.Quests.EndCarQuest(true);

			var coins = Player.Current.Quests.ActiveCarQuest.GetCoinReward();
			var exp = Player.Current.Quests.ActiveCarQuest.GetExpReward();

			ViewObject.StartCoroutine(PlayCollectAnimation());

			Player.Current.Items.AddItems(new List<Item>() { new Item(Player.Current.Items.Coins.id, coins) },
				obj: reward != null ? reward.gameObject : null,
				pStatisticTag: Mimenia.SDK.Plugins.StatisticTag.QUEST_STATION,
				pMethod: ProcessMethod.NoCheck,
				_type: DisplayType.Drop);

			Player.Current.Items.AddItems(new List<Item>() { new Item(Player.Current.Items.Experience.id, exp) },
				obj: reward != null ? reward.gameObject : null,
				pStatisticTag: Mimenia.SDK.Plugins.StatisticTag.QUEST_STATION,
				pMethod: ProcessMethod.NoCheck,
				_type: DisplayType.Normal);

            // The finished quest's name is returned to EnabledNames before the active quest is
            // cleared.
            Player.Current.Quests.EnabledNames.Add(Player.Current.Quests.ActiveCarQuest.Name);

			Player.Current.Quests.ActiveCarQuest = null;
		}
	}

	private IEnumerator PlayCollectAnimation()
	{
		// A single effect stack is used, at index 0, and it is handed to TakePresent.
		var customStacks = new PlayerItems.EffectStack[1];


		for (var i = customStacks.Length - 1; i >= 0; --i)
			customStacks[i] = new PlayerItems.EffectStack();

		var stackIndex = 0;
		yield return new WaitForSeconds(0.4f);

		ClickerObjectBase.PlayPuff(reward.transform.position, "Confetti");

		yield return new WaitForSeconds(0.3f);

		ViewObject.StartCoroutine(TakePresent(reward, customStacks[stackIndex]));

		yield return new WaitForSeconds(0.2f);

		yield break;
	}

	private IEnumerator TakePresent(Present _present, PlayerItems.EffectStack _stack)
	{
		yield return _present.OpenUp();

		// Releases the effect stack only after the present has finished opening.
		Player.Current.Items.EffectDelayExecute(_stack);

		yield return new WaitForSeconds(1);

		// Squashes and stretches the present, then scales it to zero over 0.5 s, matching the wait
		// before it is hidden.
		TweenScaleMulti.Begin(_present.gameObject, 0.5F, _present.transform.localScale, new Vector3[]
		{
				Vector3.one,
				new Vector3(1.2F, 0.9F, 1.2F),
				new Vector3(1.15F, 0.95F, 1.15F),
				new Vector3(1.1F, 1.1F, 1.1F),
				Vector3.one,
				Vector3.zero
		});

		yield return new WaitForSeconds(0.5F);

		ClickerObjectBase.PlayPuff(_present.transform.position, "Puff");

		_present.gameObject.SetActive(false);

		yield break;
	}

	public void StartQuest()
	{
		// The queued job is what OnTap checks to decide whether to open the progress window.
		jobs.AddJob(25);
		Vehicle.Send(OnReturn);
	}

	public void ForceStart(Vehicle.EventHandler onComplete)
	{
		isFirstQuest = true;
		SpeedUp(onComplete);
	}
}

public class OrderPrefab : MonoBehaviour
{
	[SerializeField] private SpriteRenderer active;
	[SerializeField] public SpriteRenderer ready;

	/// <summary>
	/// Both flags map directly to whether their sprite renderer is enabled.
	/// </summary>
	public bool Active { get { return active.enabled; } set { active.enabled = value; } }
	public bool Ready { get { return ready.enabled; } set { ready.enabled = value; } }
}
