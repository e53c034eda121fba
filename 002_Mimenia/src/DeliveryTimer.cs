using Mimenia.SDK;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

// The panel over a cancelled delivery order: how long until its slot takes a new order.
public class DeliveryTimer : MonoBehaviour
{
	public Text timerText;

	private CarQuestInfo quest;

	public void ShowPanel(CarQuestInfo _quest)
	{
		quest = _quest;
		gameObject.SetActive(true);
		Refresh();
	}

	void Update()
	{
		Refresh();
	}

	private void Refresh()
	{
		long deletedAt;
		var quests = Player.Current.Quests;
		if (quest == null || !quests.DeletedCarQuestsManager.TryGetValue(quest, out deletedAt))
		{
			gameObject.SetActive(false);
			return;
		}
		if (timerText != null)
			timerText.text = (deletedAt + quests.DeleteCooldown - Clocks.time).SecToTime();
	}
}
