/*
 * Chooses, times and saves the special offer the player sees. Level-ups and loading pick the
 * current offer by unlock level. An UpdateTime coroutine ticks each second: it runs the offer for
 * offerTime, waits out its Cooldown, then starts it again once CurrentOffer.CheckOffer passes,
 * listening to item updates while currency conditions block it. Serialize and Deserialize save the
 * deadline, the active flag and which offers were shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Web;
using UnityEngine;

public class SpecialOfferData : PlayerStored
{
	public const string NameShort = "sp_o";
	public const string NameFull = "SpecialOfferData";

	int exExp = 0;

	float dt = 0f;

	/// <summary>
	/// Static and restored from saved data; while it is true, LevelUp leaves the running offer
	/// alone.
	/// </summary>
	private static bool active;

	public List<OfferType> offers = new List<OfferType>();

	public static SpecialOfferData instance = null;

	/// <summary>
	/// Deadline of the active offer or the end of its cooldown; at zero or below, UpdateTime does
	/// nothing. It is saved through Serialize rather than by the serializer.
	/// </summary>
	[NonSerialized]
	public long NextTime = -1;

	public OfferType Offer
	{
		get;
		set;
	}

	private double lastNetLoad;

	public override string GetNameShort()
	{
		return NameShort;
	}

	public override string GetNameFull()
	{
		return NameFull;
	}

	void Awake()
	{
		instance = this;
		Player.OnLevelUp += LevelUp;
	}

	void OnDestroy()
	{
		Player.OnLevelUp -= LevelUp;
	}

	void Start()
	{
		LoadNetOffers();
		UIMainInterface.MainInterface.RefreshOfferButton(false);
	}

	void LoadNetOffers()
	{
		if(Clocks.time == 0 || Clocks.time - lastNetLoad > 100)
		{
			lastNetLoad = Clocks.time;
		}
	}

	public static OfferType GetOffer(string pName)
	{
		if (instance != null)
		{
		    Debug.Log("Get offer for " + pName + ": " + instance.offers);    
			foreach(var o in instance.offers)
			{
		        Debug.Log("Current offer for " + pName + ": " + o.Name);    
				if(o.Name == pName)
					return o;
			}
		    Debug.Log("Can't find offer for " + pName);
		}
        else
        {
            Debug.Log("Can't find special offer instance");
	    }

	    return null;
	}

	public void LevelUp(Player player)
	{
		if(active) return;
		var newOffer = CheckGroup();
		if(newOffer != null)
		{
		    // Replaces the offer when none is set, the deadline has passed, or the new offer
		    // unlocks at a higher level.
		    if(Offer == null || NextTime < Clocks.time || Offer.LevelStart < newOffer.LevelStart)
		    {
		        Offer = newOffer;
		        StartOffer();
		        StopAllCoroutines();
		        StartCoroutine(UpdateTime());
		    }
		}
	}

	IEnumerator UpdateTime()
	{
		while(true)
	    {
	        yield return new WaitForSeconds(1);
			if(NextTime > 0)
			{
				if(NextTime < Clocks.time)
				{
					if(active)
					{
						StopOffer();
						Offer = CheckGroup();
					}
					else
					{
						// If the conditions fail, the coroutine ends and Items_ItemUpdatedEventEnd
						// restarts it after an item change satisfies them.
						if (CurrentOffer.CheckOffer())
							StartOffer();
						else
						{
							// waiting for currency income
							Player.Current.Items.ItemUpdatedEventEnd += Items_ItemUpdatedEventEnd;
							yield break;

						}
					}
				}
				else if(active)
				{
					// Time left is clamped at zero before it goes to the UI.
					var dt = instance.NextTime - Clocks.time;
					if (dt < 0) dt = 0;
					UIMainInterface.MainInterface.UpdateOfferTime(dt);
				}
			}
		}
	}

	void Items_ItemUpdatedEventEnd(int pId, int pCount, GameObject _object, DisplayType _type, bool _isFirstTime)
	{
		if(NextTime > 0 && NextTime < Clocks.time && !active && CurrentOffer.CheckOffer())
		{
			// Unsubscribes first so the restart happens only once.
			Player.Current.Items.ItemUpdatedEventEnd -= Items_ItemUpdatedEventEnd;
			StartOffer();
			StartCoroutine(UpdateTime());
		}
	}

	public static void StopOffer()
	{
		active = false;
		// active is cleared even when there is no instance.
		if (instance == null) return;
		CurrentOffer.isShown = true;
		// With the default Cooldown of 43200, the offer can return 43200 Clocks.time units later.
		instance.NextTime = Clocks.time + CurrentOffer.Cooldown;
		UIMainInterface.MainInterface.RefreshOfferButton(false);
		GUIManager.Instance.GetWindow<UISuperOfferInterface>().Close(false);
	}

	void StartOffer(long thru = 0)
	{
		// A positive thru resumes a saved deadline; otherwise the offer runs for offerTime from
		// now.
		active = true;
		if (thru > 0)
			NextTime = thru;
		else
			NextTime = Clocks.time + CurrentOffer.offerTime;
		UIMainInterface.MainInterface.RefreshOfferButton(true);
	}

	OfferType CheckGroup()
	{
		OfferType result = null;

		if(result == null)
		for(int i = 0; i < offers.Count; i++)
		{
			// Expects offers sorted by LevelStart and stops at the first one above the player's
			// level, so with levels 5, 7 and 10 a level-8 player gets the level-7 offer.
			if(Player.Current.level >= offers[i].LevelStart)
			{
				result = offers[i];
			}
			else
				break;
		}

		if(result != null)
		{
			var bundle = result.GetBundle();
			// An offer whose bundle is not in the bank is dropped.
			if(bundle == null)
				result = null;
		}

		return result;
	}

	public void OnLoaded()
	{
		if (!Player.IsCurrent()) return;
		Offer = CheckGroup();

		if(active && NextTime > Clocks.time && Offer != null)
		{
			instance.StartOffer(NextTime);
		}

		StartCoroutine(UpdateTime());
	}

	public static OfferType CurrentOffer
	{
		get 
		{
			// Falls back to the first offer when none is chosen; needs instance set and offers not
			// empty.
			if (instance.Offer != null)
				return instance.Offer;
		    else
		        return instance.offers[0];
		}
	}

	public static void ShowOffer()
	{
		if(Player.Active.IsCurrent() && instance.NextTime > Clocks.time && instance.Offer != null)
		{
			UISuperOfferInterface.Instance.Show(instance.Offer.GetBundle());
		}
	}

	public override JsonObject Serialize()
	{
		var _data = new JsonObject();

		_data.Add("NextTime", NextTime);
		_data.Add("isActive", active);

	    foreach(var o in offers)
	    {
	        if(o.isShown)
	        {
	            // Only shown offers get a key, named by the offer's Name.
	            _data.Add(o.Name, true);
	        }
	    }

		return _data;
	}

	public override void Deserialize(JsonObject _data)
	{
		// Saved state is applied only for the current player; OnLoaded then picks the offer again
		// and resumes the timer.
		if (!Player.Active.IsCurrent()) return;

		active = _data.Get<bool>("isActive");

		NextTime = _data.Get<long>("NextTime");
	        foreach(var o in offers)
		{
			o.isShown = _data.Get<bool>(o.Name);
		}
		OnLoaded();
	}
}
