/*
 * Switches the shown map between the home player and a visited friend. A switch saves the current
 * player, queues the shown one for unloading and starts the new load. A one-shot OnBeforeLoad
 * handler then disables the queued players and destroys any that are not the current player.
 * isLoading blocks overlapping switches, and a failed load shows an error and falls back to
 * ReturnHome.
 */
using Mimenia.SDK;
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.SocialPlatforms;
using UnityEngine;

public class Players : MonoBehaviour
{
	private static Players Instance;

	private static List<Player> playersToUnload = new List<Player>();

	private static Player player;
	public static Player ActiveOrLoading { get { return player; } }
	private static bool isLoading;

	private void Awake()
	{
		Instance = this;
	}

	// The Player, a child of this object, wakes after it.
	private void Start()
	{
		player = Player.Current;
	}

	public static void LoadFriend(string _id, string name = null)
	{
		if (isLoading) return;
		Player.Current.Save();
		playersToUnload.Add(player);

		// Removing before adding keeps the handler subscribed only once, however often a load
		// starts.
		Player.OnBeforeLoad -= OnBeforeLoad;
		Player.OnBeforeLoad += OnBeforeLoad;

		player = Player.Create();
		player.name = name ?? _id;
		isLoading = true;
		Instance.StartCoroutine(WaitForLoad(player.Load(_id)));
	}
	public static void LoadFriend(SocialManager.SocialData pFriend) { LoadFriend(pFriend.id, pFriend.name); }

	private static void OnBeforeLoad(Player _player, bool _b)
	{
		Player.OnBeforeLoad -= OnBeforeLoad;
		Unload();
	}

	public static void ReturnHome()
	{
		if (isLoading || (player != null && player.IsCurrent())) return;
		Player.Current.Save();
		playersToUnload.Add(player);

		Player.OnBeforeLoad -= OnBeforeLoad;
		Player.OnBeforeLoad += OnBeforeLoad;

		player = Player.Current;
		player.SetEnabled();
		isLoading = true;
		Instance.StartCoroutine(WaitForLoad(player.Load()));
	}

	private static IEnumerator WaitForLoad(Coroutine _loadingRoutine)
	{
		yield return _loadingRoutine;
		// Cleared before the fallback so ReturnHome is not blocked; player is set to null so its
		// already-current guard passes.
		isLoading = false;
		if (!player.Loaded)
		{
			UIDialog.ShowQueued("Error".Localize(), "friendError".Localize(), new UIDialog.ButtonInfo("Home".Localize()));
			if (!player.IsCurrent()) playersToUnload.Add(player);
			player = null;
			ReturnHome();
		}
	}

	private static void Unload()
	{
		if (playersToUnload.Count == 0) return;
		foreach (var p in playersToUnload)
		{
			if (p == null) continue;

			p.SetEnabled(false);
			if (!p.IsCurrent()) Destroy(p.gameObject);
		}
		playersToUnload.Clear();

		Player.Current.CallTimeout(GC.Collect);
	}
}
