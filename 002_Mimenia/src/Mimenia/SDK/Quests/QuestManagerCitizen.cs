/*
 * Quest manager for citizen quests. It picks which citizen a quest points at and exposes two
 * level-based formulas with L as the player level.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Plugins;
using UnityEngine;

namespace Mimenia.SDK.Quests
{
    public class QuestManagerCitizen : QuestManagerBasic
    {
        public const string NameShort = "cq";
        public const string NameFull = "CitizenQuests";
        [ExpressionArgument("L", 1, "Уровень игрока.")]
        [Tooltip("Время ожидания между генерацией квестов для мобов")]
        public Expression QuestWaitTime = new Expression("60 + L * 5");

        [Tooltip("Количество квестов, которые попросит Элвис перед запуском фестиваля")]
        [ExpressionArgument("L", 1, "Уровень игрока.")]
        public Expression ElvisFestRequirement = new Expression("5 + L");

        public override string GetNameShort()
        {
            return NameShort;
        }

        public override string GetNameFull()
        {
            return NameFull;
        }

        public override QuestType GetQuestType()
        {
            return QuestType.Citizen;
        }

        protected override void OnDestroy()
        {
        }

        /// <summary>
        /// Prefers the citizen that already holds the given quest, then a random citizen waiting
        /// for a quest, then any random citizen. The last case queries again because RemoveAll has
        /// already filtered the first list.
        /// </summary>
        public override EntityBase GetTarget(QuestInfo _quest = null)
        {
            var entities = Player.Current.Entities.GetEntities<EntityCitizen>();
            if (_quest != null)
            {
                foreach (var entity in entities)
                    if (entity.Quest == _quest)
                        return entity;
            }
            entities.RemoveAll(t => !t.IsWaitingForQuest);
            if (entities.Count > 0)
                return entities.GetRandom();
            return Player.Current.Entities.GetEntities<EntityCitizen>().GetRandom();
        }
    }
}
