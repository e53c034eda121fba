/*
 * Builds railway orders. GenerateQuestMulti gathers single-task quests, from stored premades first
 * and from the task generator otherwise. It then turns the first _taskCount of them into carriage
 * tasks. Each carriage keeps only its currency or uncategorised rewards and gets one extra item
 * drawn from the generator's reward list. The railway target is always the "Railway" entity.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;

namespace Mimenia.SDK.Quests
{
    public class QuestManagerTrain : QuestManagerBasic
    {
        public const string NameShort = "tq";
        public const string NameFull = "TrainQuests";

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
            return QuestType.Railway;
        }

        public override EntityBase GetTarget(QuestInfo _quest = null)
        {
            return Player.Current.Entities.GetEntity("Railway");
        }

        public OtherQuestInfo GenerateQuestMulti(TaskData _genData, int _taskCount = 3)
        {
            var quests = new List<QuestInfo>(_taskCount * 2);
            // Premades can add several quests at once, so the list may end up longer than
            // _taskCount. tasks is sized _taskCount, one a carriage, and only that many quests
            // become tasks.
            while (quests.Count < _taskCount)
            {
                // A stored premade is tried before falling back to the generator.
                var newQuest = GetPremade(_genData);
                if (newQuest != null)
                {
                    // A premade quest from storage - split it to multiple simple quests
                    newQuest.complex = QuestComplexity.Premade;
                    // Records the premade's ComplexID in completePremades.
                    completePremades.Add(((PremadeQuest) newQuest).ComplexID);
                    if (newQuest.tasks.Count > 0)
                    {
                        // Integer division, so any remainder is dropped. Example: 7 rewards over 3
                        // tasks gives 2 each. Task 0 takes rewards 0-1, task 1 takes 2-3, task 2
                        // takes 4-5, and reward 6 is not used.
                        var rewardsPerTask = newQuest.rewards.Count / newQuest.tasks.Count;
                        for (var ti = 0; ti < newQuest.tasks.Count; ti++)
                        {
                            var q = new QuestInfo();
                            q.tasks.Add(newQuest.tasks[ti]);
                            for (var j = ti*rewardsPerTask; j < Mathf.Min((ti + 1)*rewardsPerTask, newQuest.rewards.Count); j++)
                                q.rewards.Add(newQuest.rewards[j]);
                            quests.Add(q);
                        }
                    }
                    else
                        quests.Add(newQuest);
                } // fallback to generation
                else
                {
                    if (_genData == null)
                    {
                        Debug.LogError("TaskData is null! Can't genereate a quest.");
                        // Returns null only when no premade exists and there is no generator to
                        // fall back on.
                        return null;
                    }
                    quests.AddRange(_genData.GenerateMulti());
                }
            }

            // Parses the reward list once, so the list.Use calls below act on a single working
            // copy for all carriages.
            var list = _genData.RewardList.ParseList();
            var otherQuest = new OtherQuestInfo();
            otherQuest.state = OtherQuestState.active;
            otherQuest.tasks = new OtherQuestTask[_taskCount];
            for (var i = 0; i < otherQuest.tasks.Length; i++)
            {
                var rewards = quests[i].rewards;
                // Keeps only currency or uncategorised rewards. Other items are replaced by the
                // random reward added next.
                rewards.RemoveAll(r => (!r.Data.Category.Equals(ItemCategory.Currency)) && (!r.Data.Category.Equals(ItemCategory.None)));
                var wi = _genData.RewardList.FindRandom(list);
                list.Use(wi);
                rewards.Add(new QuestReward(wi.Item.id, 1));
                // The carriage's requested item comes from the first task of the source quest.
                otherQuest.tasks[i] = new OtherQuestTask(otherQuest, quests[i].tasks.First().Item, rewards.ToItems());
            }
            return otherQuest;
        }
    }
}
