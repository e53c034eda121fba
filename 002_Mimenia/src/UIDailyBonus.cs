using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

// The daily bonus: one bonus a day, larger the more days in a row the player has come back and
// taken it. InARow is the zero-based day of the run; a new day (the profile's date changed) opens
// a new bonus, and a day missed or not taken starts the run again. The state is saved with the
// profile under "daily". The day tiles (DayItemPrefab) between the two borders show the bonuses.
public class UIDailyBonus : WindowBase
{
	[Serializable]
	public class Bonus
	{
		public int Coins;
		public int Gems;
	}

	private const string SaveKey = "daily";

	public static UIDailyBonus Instance;

	// The world x between which the day tiles are shown.
	public static float LeftBorder;
	public static float RightBorder;

	[SerializeField]
	private List<Bonus> bonuses = new List<Bonus>();

	[SerializeField]
	private Transform leftBorder;

	[SerializeField]
	private Transform rightBorder;

	[SerializeField]
	private Button collectButton;

	[SerializeField]
	private Button closeButton;

	private bool isCollected;

	private int inARow;

	public bool IsCollected
	{
		get { return isCollected; }
	}

	public int InARow
	{
		get { return inARow; }
	}

	protected override void Awake()
	{
		Instance = this;
		PlayerData.SerializationSubscribe<JsonObject>(SaveKey, Serialize, Deserialize);
		base.Awake();
	}

	protected override void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
			PlayerData.SerializationUnsubscribe(SaveKey);
		}
		base.OnDestroy();
	}

	// The bonus of a day of the run; past the last one, the last one.
	public Bonus DailyBonusFind(int _day)
	{
		if (bonuses.Count == 0)
		{
			return new Bonus();
		}
		return bonuses[Mathf.Clamp(_day, 0, bonuses.Count - 1)];
	}

	public override void OnOpen()
	{
		collectButton.onClick.AddListener(Collect);
		closeButton.onClick.AddListener(() => Close(false));
		collectButton.interactable = !isCollected;
		if (leftBorder != null)
		{
			LeftBorder = leftBorder.position.x;
		}
		if (rightBorder != null)
		{
			RightBorder = rightBorder.position.x;
		}
		DayItemPrefab[] days = GetComponentsInChildren<DayItemPrefab>(true);
		for (int i = 0; i < days.Length; i++)
		{
			days[i].Show(i);
		}
		base.OnOpen();
	}

	public override void OnClose()
	{
		collectButton.onClick.RemoveAllListeners();
		closeButton.onClick.RemoveAllListeners();
		base.OnClose();
	}

	// Takes today's bonus: gems when the day gives gems, otherwise coins.
	private void Collect()
	{
		if (isCollected)
		{
			return;
		}
		isCollected = true;
		Bonus bonus = DailyBonusFind(inARow);
		PlayerItems items = Player.Current.Items;
		Item item = bonus.Gems > 0 ? new Item(items.Gems.id, bonus.Gems) : new Item(items.Coins.id, bonus.Coins);
		if (item.Count > 0)
		{
			items.AddItem(item, null, StatisticTag.NONE, ProcessMethod.NoCheck);
		}
		Close(false);
	}

	private JsonObject Serialize(Player _player)
	{
		JsonObject data = new JsonObject();
		data["r"] = inARow;
		data["c"] = isCollected;
		return data;
	}

	private void Deserialize(Player _player, JsonObject _data)
	{
		if (_player != Player.Current)
		{
			return;
		}
		inARow = JSONHelper.Get(_data, "r", 0);
		isCollected = JSONHelper.Get(_data, "c", false);
		if (_player.IsDateChanged)
		{
			// Back the next day after taking the bonus: the run goes on (round again after the
			// last bonus); otherwise it starts over.
			bool goesOn = _player.IsDaily && isCollected;
			inARow = goesOn ? inARow + 1 : 0;
			if (bonuses.Count > 0 && inARow >= bonuses.Count)
			{
				inARow = 0;
			}
			isCollected = false;
		}
	}
}
