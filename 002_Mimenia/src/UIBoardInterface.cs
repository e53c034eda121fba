using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using UnityEngine;
using UnityEngine.UI;

// The airplane's board (QuestManagerBoard): a row per order with the items it asks for; a row's
// button fills that order with the player's items and gives its reward (TryExchangeItems), and the
// board takes the order off and brings a new one.
public class UIBoardInterface : WindowBase
{
	[SerializeField]
	private GUIList orders;

	[SerializeField]
	private Button closeButton;

	private QuestManagerBoard board;

	public override void OnOpen()
	{
		board = Player.Current.GetComponent<QuestManagerBoard>();
		board.OnUpdate += Refresh;
		closeButton.onClick.AddListener(() => Close(false));
		Refresh();
		base.OnOpen();
	}

	public override void OnClose()
	{
		board.OnUpdate -= Refresh;
		closeButton.onClick.RemoveAllListeners();
		base.OnClose();
	}

	private void Refresh()
	{
		orders.Clear();
		for (int i = 0; i < board.ActiveQuests.Count; i++)
		{
			QuestInfo quest = board.ActiveQuests[i];
			ItemPrefab row = (ItemPrefab)orders.getElement(i);
			row.Init(quest.tasks[0].Item);
			Button fill = row.GetComponent<Button>();
			fill.onClick.RemoveAllListeners();
			fill.onClick.AddListener(() => quest.TryExchangeItems(StatisticTag.QUEST, () => board.complete(quest)));
		}
	}
}
