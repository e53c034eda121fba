/*
 * Shows one day of the daily bonus. Show activates the tile only when its x position lies between
 * the bonus window's borders. Only then does it fill the tile from that day's bonus and the
 * player's current streak.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

public class DayItemPrefab : ItemPrefab
{
	[SerializeField] private Image currentDayImage;
	[SerializeField] private Image currentBG;
	[SerializeField] private Image nextBG;
	[SerializeField] private Text dayText;
	[SerializeField] private GameObject activePanel;
	private Vector3 myPos;
	public Int32 myDay;

	/// <summary>
	/// Days are zero-based, so day 0 is labelled 1. Past and current days get currentBG and later
	/// days get nextBG.
	/// </summary>
	private void Init(Item bonus, Int32 day, Int32 currentDay)
	{
		countText.text = bonus.Count.ToString();
		image.sprite = bonus.Data.icon;
		dayText.text = string.Format(Language.Get("daily_day"), day + 1);
		currentDayImage.enabled = day == currentDay;
		currentBG.enabled = day <= currentDay;
		nextBG.enabled = day > currentDay;
	}

	public Boolean Active
	{
		get
		{
			return activePanel.activeSelf;
		}
		set
		{
			activePanel.SetActive(value);
		}
	}

	/// <summary>
	/// When the bonus has gems the tile shows gems, otherwise its coins.
	/// </summary>
	public void Show(Int32 day=0)
	{
		myPos = transform.position;
		Active = myPos.x > UIDailyBonus.LeftBorder & myPos.x < UIDailyBonus.RightBorder;
		myDay = day;
		if (Active)
		{
			UIDailyBonus.Bonus bonus = UIDailyBonus.Instance.DailyBonusFind(day);
			Item item = bonus.Gems > 0 ? new Item(Player.Current.Items.Gems.id, bonus.Gems) : new Item(Player.Current.Items.Coins.id, bonus.Coins);
			Init(item, day, UIDailyBonus.Instance.InARow);
		}
	}
}
