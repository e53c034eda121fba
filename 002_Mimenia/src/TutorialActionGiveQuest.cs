/*
 * Tops up the player's premade quests of QuestType to RequiredQuests by generating one-item "get"
 * quests from random resource item types. For the citizen quest manager it then hands those quests
 * to citizens. If the manager component is missing, the step just completes. Each generated quest
 * asks for one unit of an item. An item type leaves the pool once its Count is used up, which
 * limits repeats.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using System.Collections.Generic;
using UnityEngine;

public class TutorialActionGiveQuest : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Misc/GiveQuests";

	[TypeSerialisedFilter(typeof(QuestManagerBasic), false)]
	public TypeSerialized QuestType;

	[Tooltip("Требуемкое количество квестов данного типа")]
	public int RequiredQuests = 1;
	
	protected override void Begin()
	{
		QuestManagerBasic questManager = Player.Current.GetComponent(QuestType) as QuestManagerBasic;
		if(questManager == null) 
		{
			Complete();
			return;
		}

		// Создать список доступных товаров
		List<Item> itemsAll = new List<Item>(Player.Current.Items.GetItemTypesByCategory(ItemCategory.Resource));

		// Создать список активных квестов
		List<QuestInfo> questsList = new List<QuestInfo>(RequiredQuests);
		int activeCount = 0;
		foreach (QuestInfo quest in questManager.ActiveQuests)
		{
			if (quest.complex == QuestComplexity.Premade)
			{
				activeCount++;
			}
		}

		// Сгенерировать необходимое количество заданий
		for (; activeCount < RequiredQuests; activeCount++)
		{
			// Взять случайный тип предмета
			Item itemType = itemsAll.GetRandom(null);
			if (itemType == null)
			{
				break; // Предметы закончились
			}

			// Удалить предмет из списка (чтоб не повторялось)
			if (--itemType.Count <= 0)
			{
				itemsAll.Remove(itemType);
			}

			QuestInfo quest = new QuestInfo()
			{
				type = questManager.GetQuestType(),
				tasks = new List<QuestTask>() {
					new QuestTask() {
						itemCount = 1,
						itemID = itemType.id,
						progress = 0,
						type = QuestTaskType.Items_Get
					}
				}
			};

			questsList.Add(quest);
		}

		// Выдать задания
		if (questsList.Count > 0 && QuestType == typeof(QuestManagerCitizen))
		{
			// Получить лист жителей
			List<EntityCitizen> entityCitizens = Player.Current.Entities.GetEntities<EntityCitizen>();

			// Удалить жителей с активными квестами
			for (int i = entityCitizens.Count - 1; i >= 0; i--)
			{
				if (entityCitizens[i].Quest != null && entityCitizens[i].Quest.complex == QuestComplexity.Premade)
				{ 
					entityCitizens.RemoveAt(i);
				}
			}

			// Citizens that already hold a non-premade quest sort ahead of those with none, so
			// they are offered quests first.
			entityCitizens.Sort((_l, _r) => {
				if (_l.Quest == null && _r.Quest == null)
					return 0;

				if (_l.Quest != null && _r.Quest != null)
					return 0;

				if (_l.Quest != null)
					return -1;

				if (_r.Quest != null)
					return 1;

				return 0;
			});

			// Выдать квесты (пока квесты или жители не закончатся)
			foreach (EntityCitizen ec in entityCitizens)
			{
				// Stops once the generated list is empty; each quest goes to one citizen, in
				// sorted order.
				QuestInfo q = questsList.First(null);
				if (q == null) break; // Квесты закончились

				// Назначить жителю и выдать задание
				questsList.RemoveAt(0);
				questManager.AddQuest(q);
				ec.GiveQuest(q);
			}

		}

		Complete();

	}
}
