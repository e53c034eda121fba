/*
 * Prices speed-ups and coin purchases on one damped power curve, and finds one order's reward
 * among the current player's quests.
 */
using UnityEngine;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Entities;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using System.Collections.Generic;

public static class GamePricing {
	/// <summary>
	/// Each curve is 1 + truncated (x / (div * sqrt(x + bonus)))^counter, with the power written as
	/// exp(counter * log).
	/// </summary>
	const float
		timeDiv = 2.1f, timeCounter = 0.7f, timeBonus = 21000f,
		coinDiv = 2.1f, coinCounter = 1.03f, coinBonus = 10000;

	public static int SpeedUpPrice( EntityJob job ) {
		if ( job == null ) return 0;
		return SpeedUpPrice( QuestType.BUILD, job.endingTime );
	}

	public static int SpeedUpPrice( long endingTime ) {
		return SpeedUpPrice( QuestType.BUILD, endingTime );
	}

	public static int SpeedUpPrice( QuestType qType, long endingTime ) {
		float timeLeft = endingTime - Clocks.time;
		if ( timeLeft <= 0 ) return 0;

		// Example: timeLeft 10000 gives 10000 / (2.1 * 176.1) ≈ 27.05, then 27.05^0.7 ≈ 10.06, so
		// the price is 11.
		return 1 + (int) Mathf.Exp( timeCounter * Mathf.Log( timeLeft / ( timeDiv * Mathf.Sqrt( timeLeft + timeBonus ) ) ) );
	}

	public static int CoinPrice( int coinCount ) {
		if ( coinCount <= 0 ) return 0;
		// Example: 1000 coins give 1000 / (2.1 * 104.9) ≈ 4.54, then 4.54^1.03 ≈ 4.75, so the
		// price is 5. Small counts truncate to 0, so they cost 1.
		return 1 + (int) Mathf.Exp( coinCounter * Mathf.Log( coinCount / ( coinDiv * Mathf.Sqrt( (float) coinCount + coinBonus ) ) ) );
	}

	// The reward of one order of a story quest of the current player; none when the quest or order is unknown.
	public static IList<Item> OneQuestReward( int questId, int orderId ) {
		// The first match across all quest lists wins.
		foreach ( var list in Player.Current.Quests.AllQuests )
			foreach ( var quest in list.Quests )
				if ( quest.ID == questId )
					foreach ( var order in quest.Orders )
						if ( order.ID == orderId ) return order.GetReward();
		return new List<Item>();
	}
}
