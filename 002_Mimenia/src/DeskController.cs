/*
 * Shows one icon per quest slot, up to Icons.Length slots. The QuestManagerBasic component is
 * taken from the current player on enable, and all icons are redrawn whenever that manager reports
 * an update or the player's items change.
 */
using UnityEngine;using UnityEngine.UI;using Mimenia.SDK;using Mimenia.SDK.GUI;using Mimenia.SDK.Quests;using System.Collections;

public class DeskController : MonoBehaviour {

	[TypeSerialisedFilter(typeof(QuestManagerBasic))]
	public TypeSerialized ManagerType;
	public Sprite IconActive;
	public Sprite IconReady;
	public Sprite IconComplete;

	public SpriteRenderer[] Icons;

	QuestManagerBasic QuestManager{ get; set; }

	void Refresh()
	{
		for(int i = 0;i<Icons.Length;i++)
		{
			var quest = QuestManager.ActiveQuests.Get(i);

			// A slot is left blank when quests are hidden, the slot has no quest, the quest is
			// neither Active nor Complete, or the quest has no tasks. Otherwise Complete takes
			// priority over ready, so an Active quest that is ready shows IconReady.
			if(QuestManager.hideQuests || quest == null || (quest.state != QuestState.Active && quest.state != QuestState.Complete) || quest.tasks.Count == 0)
				Icons[i].sprite = null;
			else 
				Icons[i].sprite = quest.state == QuestState.Complete ? IconComplete : quest.ready ? IconReady : IconActive;
		}
	}

	void OnEnable()
	{
		// ManagerType must resolve to a component on the current player that casts to
		// QuestManagerBasic. OnDisable unsubscribes through this same reference.
		QuestManager = (QuestManagerBasic)Player.Current.GetComponent(ManagerType);
		QuestManager.OnUpdate += Refresh;
		QuestManager.Player.Items.ItemsUpdatedEvent += OnItems;
		Refresh();
	}
	void OnDisable()
	{
		QuestManager.OnUpdate -= Refresh;
		QuestManager.Player.Items.ItemsUpdatedEvent -= OnItems;
	}
	void OnItems(int _pId,int _pCount)
	{
		Refresh();
	}
}
