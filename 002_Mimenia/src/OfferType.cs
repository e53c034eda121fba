/*
 * Describes one special offer: its store bundle, the level that unlocks it, how long it runs, its
 * cooldown, and the currency and experience conditions CheckOffer tests before it may start.
 * Update fills only the name, level and duration from JSON; the other fields keep their defaults
 * or serialized values.
 */
using System;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Web;
using Random = System.Random;

[Serializable]
public class OfferType
{
	/// <summary>
	/// Appended to Name to form the key passed to BankAssets.getBundle.
	/// </summary>
	private const string bundleIdentifier = ".com.mimenia.citybuilder";
	public string Name;
	public int LevelStart;
	public bool OnlyOnce;
	public bool CheckCurrency;
	public int CurrencyMinValue;
	public int CurrencyMaxValue;
	public bool CheckExp;
	public int ExpValue;
	public int offerTime = 3600;
	public long Cooldown = 12 * 60 * 60;

	public OfferType()
	{

	}

	public OfferType(JsonObject data)
	{
		Update(data);
	}

	public string Tag
	{
		get
		{
			var go = GetBundle();
			// Returns the literal text "null" when no bundle matches.
			if (go == null) return "null";
			return go.tag;
		}
	}

	public bool isShown
	{
		get;
		set;
	}

	public bool CheckOffer()
	{
		if (CheckCurrency)
		{
			// Expects the bundle to exist whenever CheckCurrency is set.
			var bundle = GetBundle();
			if (bundle.id == Player.Current.Items.Coins.id)
			{
				// Coins must lie strictly between the bounds, so min 100 and max 500 rejects both
				// 100 and 500; the gem check below accepts values equal to either bound.
				if (Player.Current.Items.Coins.Count <= CurrencyMinValue || Player.Current.Items.Coins.Count >= CurrencyMaxValue)
					return false;
			}
			if (bundle.id == Player.Current.Items.Gems.id)
			{
				if (Player.Current.Items.Gems.Count < CurrencyMinValue || Player.Current.Items.Gems.Count > CurrencyMaxValue)
					return false;
			}
		}

		if (CheckExp && Player.Current.Items.Experience.Count < ExpValue)
			return false;

		// OnlyOnce offers are refused once isShown is set, which SpecialOfferData.StopOffer does.
		if (OnlyOnce && isShown)
			return false;

		return true;
	}

	public virtualGood GetBundle()
	{
		return BankAssets.getBundle(Name + bundleIdentifier);
	}

	public void Update(JsonObject data)
	{
		Name = data.Get<string>("name");
		// A missing "level" gives 7 and a missing "time" gives 3600.
		if (data.ContainsKey("level"))
			LevelStart = data.Get<int>("level");
		else
			LevelStart = 7;

		if (data.ContainsKey("time"))
			offerTime = data.Get<int>("time");
		else
			offerTime = 3600;
	}
}
