/*
 * Awake registers Serialize and Deserialize with PlayerData under the save key, and OnDestroy
 * removes them only while this is still Instance. Opening fills the list and hooks the button.
 * Collect grants the award once and closes the window, and closing drops the listener.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

// The award for coming back: a player whose profile loads after a day or more away (the daily
// run broken) has an award waiting until it is taken. The state is saved with the profile under
// "return".
public class UIAwardForTheReturn : WindowBase
{
	private const string SaveKey = "return";

	public static UIAwardForTheReturn Instance;

	[SerializeField]
	private List<Item> award = new List<Item>();

	[SerializeField]
	private GUIList items;

	[SerializeField]
	private Button collectButton;

	/// <summary>
	/// Starts true, so nothing is offered until a load says otherwise.
	/// </summary>
	private bool isCollected = true;

	public bool IsCollected
	{
		get { return isCollected; }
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

	public override void OnOpen()
	{
		collectButton.onClick.AddListener(Collect);
		if (items != null)
		{
			items.Clear();
			for (int i = 0; i < award.Count; i++)
			{
				ItemPrefab prefab = items.getElement(i) as ItemPrefab;
				if (prefab != null)
				{
					prefab.Init(award[i].id, award[i].Count.ToString());
				}
			}
		}
		base.OnOpen();
	}

	public override void OnClose()
	{
		collectButton.onClick.RemoveAllListeners();
		base.OnClose();
	}

	private void Collect()
	{
		// A second click can't grant the award twice; the window closes either way.
		if (!isCollected)
		{
			isCollected = true;
			if (award.Count > 0)
			{
				Player.Current.Items.AddItems(award, null, StatisticTag.NONE, ProcessMethod.NoCheck, DisplayType.Normal);
			}
		}
		Close(false);
	}

	private JsonObject Serialize(Player _player)
	{
		JsonObject data = new JsonObject();
		data["c"] = isCollected;
		return data;
	}

	private void Deserialize(Player _player, JsonObject _data)
	{
		// Loads for other players are ignored and leave the flag alone.
		if (_player != Player.Current)
		{
			return;
		}
		isCollected = JSONHelper.Get(_data, "c", true);
		// The saved flag is read first, so an award not yet taken stays pending. A changed date, a
		// daily run that was not kept and an old profile together make it pending even if it was
		// taken.
		if (_player.IsDateChanged && !_player.IsDaily && !_player.IsNewProfile)
		{
			isCollected = false;
		}
	}
}
