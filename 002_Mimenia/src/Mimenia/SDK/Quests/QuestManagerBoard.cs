/*
 * Runs a board of timed tasks that is active while the plane is available. Each frame, Update tops
 * the board up to a level-based cap with quests drawn from random generators. It also replaces any
 * rejected quest once its regeneration time has passed. Rewards wait in pendingReward until
 * DropPendingReward hands them over, and the safe animator shows whether something is waiting. The
 * active quests and any pending rewards are saved under "act" and "rew". When a save with rewards
 * is loaded, the arrival handling runs again a couple of frames later.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;

namespace Mimenia.SDK.Quests
{
    /// <summary>
    ///     Class keeps track of daily tasks
    /// </summary>
    public class QuestManagerBoard : QuestManagerBasic
    {
        public const string NameShort = "pq";
        public const string NameFull = "BoardQuests";
        /// <summary>
        /// Base board size once the player reaches appearLevel, before any upgrades are counted.
        /// </summary>
        [SerializeField] private int initialTasks; // Кол-во квестов на уровне appearLevel
        /// <summary>
        /// Player levels that each add one more task. Awake sorts this list, because MaxTasks stops
        /// counting at the first level above the player's.
        /// </summary>
        [SerializeField] private List<int> taskUpgrades; // Уровни при котором квестов становится больше (на 1)

        /// <summary>
        /// Task database ids that Update and SpeedUpQuest pick from uniformly at random for every
        /// new quest.
        /// </summary>
        [SerializeField]
        [Id(typeof (TaskDatabase))]
        private List<int> generators = new List<int>(); // Что может быть в качестве генерируемых квестов

        /// <summary>
        /// Time added to Clocks.time when a quest is rejected, which sets how long the slot waits
        /// before Update replaces it.
        /// </summary>
        [SerializeField] private int taskRegenTime = 600;
        [SerializeField] private QuestInfo tutorialQuest = new QuestInfo();
        /// <summary>
        /// Optional animator for the reward safe; every call into it checks for null first.
        /// </summary>
        [SerializeField] private Animator safe;

        public List<Item> pendingReward = new List<Item>();
        /// <summary>
        /// While this is true, DropPendingReward refuses to pay out. OnTransportArrive clears it.
        /// </summary>
        private bool pending;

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
            return QuestType.Board;
        }

        public int GetTastRegenTime
        {
            get { return taskRegenTime; }
        }

        public override bool isReady
        {
            // The board is ready only when the base manager is ready and the plane is currently
            // available.
            get { return Airplane.instance.available && base.isReady; }
        }

        /// <summary>
        /// Runs when the transport arrives, and also from DelayedCall after loading. If rewards are
        /// waiting, it puts the safe into its "wait" animation and raises onGotReward.
        /// </summary>
        public void OnTransportArrive()
        {
            pending = false;
            if (pendingReward.Count > 0 && safe != null)
            {
                safe.Play("wait");
                onGotReward.Execute();
            }
        }

        /// <summary>
        /// Example: with initialTasks 3, upgrades {5,10,15} and player level 12, the loop counts 5
        /// and 10 and stops at 15, so the result is 5. Below appearLevel the result is 0.
        /// </summary>
        public int MaxTasks
        {
            get
            {
                if (Player.Current.level < appearLevel)
                    return 0;

                var count = initialTasks;
                for (var i = 0; (i < taskUpgrades.Count) && (taskUpgrades[i] <= Player.Current.level); i++)
                    count++;

                return count;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            taskUpgrades.Sort();

            // When the plane returns, the board tells its listeners it is ready again.
            Airplane.instance.onReturn += () => { onReady.Execute(); };
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        private void Update()
        {
            // Does nothing until the player's data has loaded, because MaxTasks and the quest list
            // depend on it.
            if (!Player.Current.Loaded)
                return;

            var max = MaxTasks;

            // Generate new quests
            // GenerateQuest itself adds the new order and tells its listeners.
            while (ActiveQuests.Count < max)
                GenerateQuest(TaskDatabase.instance[generators[Random.Range(0, generators.Count)]]);

            // Regenerate rejected quests
            for (var i = 0; i < ActiveQuests.Count; i++)
            {
                // A positive time marks a quest that forceReject has put on hold. Example: a quest
                // rejected at time 1000 with taskRegenTime 600 holds 1600, and its slot is
                // refilled on the first frame after 1600.
                if ((ActiveQuests[i].time > 0) && (ActiveQuests[i].time < Clocks.time))
                {
                    ActiveQuests[i] = GenerateQuest(TaskDatabase.instance[generators[Random.Range(0, generators.Count)]]);
                    onQuestNew.Execute(ActiveQuests[i]);
                }
            }
        }

        /// <summary>
        /// Grants every pending item at once with NoCheck, empties the list, plays "collect" and
        /// raises onCollect. It returns false when nothing is waiting or the pending flag is set.
        /// </summary>
        public bool DropPendingReward()
        {
            if (!pending && (pendingReward != null) && (pendingReward.Count > 0))
            {
                Player.Current.Items.AddItems(pendingReward, null, StatisticTag.QUEST, ProcessMethod.NoCheck);
                pendingReward.Clear();
                if (safe != null)
                    safe.Play("collect");
                onCollect.Execute();
                return true;
            }
            return false;
        }

        public void SpeedUpQuest(QuestInfo quest, int index)
        {
            // Uses the quest's current position when it is on the board, and the caller's index
            // otherwise.
            var idx = ActiveQuests.IndexOf(quest) < 0 ? index : ActiveQuests.IndexOf(quest);
            var newQ = GenerateQuest(TaskDatabase.instance[generators[Random.Range(0, generators.Count)]]);
            ActiveQuests[idx] = newQ;
            onQuestNew.Execute(newQ);
        }

        /// <summary>
        /// Returns false for a quest that is not on the board. A premade quest's ID is recorded in
        /// completePremades so it is not generated again, and then the quest is put on hold.
        /// </summary>
        public override bool tryReject(QuestInfo quest)
        {
            if (!ActiveQuests.Contains(quest))
                return false;
            if (quest is PremadeQuest)
            {
                // Disable generation of this complete quest
                completePremades.Add((int) ((PremadeQuest) quest).ID);
            }
            forceReject(quest);
            return true;
        }

        public override void forceReject(QuestInfo quest)
        {
            // The quest stays in ActiveQuests. Only its timestamp changes, and Update swaps it out
            // after the timestamp passes.
            quest.time = Clocks.time + taskRegenTime;
            onQuestReject.Execute(quest);
        }

        public override EntityBase GetTarget(QuestInfo _quest = null)
        {
            // Every board quest points at the same "Desk_plane" entity, whatever quest is passed.
            return Player.Entities.GetEntity("Desk_plane");
        }

        public override JsonObject Serialize()
        {
            var info = base.Serialize() ?? new JsonObject();
            var activeQuests = new JsonArray();
            foreach (var q in ActiveQuests)
                activeQuests.Add(q.Serialize());
            info.Add("act", activeQuests);

            // "rew" is written only when rewards are waiting. Deserialize treats a missing key as
            // no pending rewards.
            if (pendingReward != null && pendingReward.Count > 0)
            {
                var reward = new JsonArray();
                foreach (var item in pendingReward)
                    reward.Add(item.Serialize());
                info.Add("rew", reward);
            }

            return info;
        }

        public override void Deserialize(JsonObject _data)
        {
            base.Deserialize(_data);

            var qData = JSONHelper.Get<JsonArray>(_data, "act");
            if (qData != null)
            {
                // Loading stops as soon as the board holds MaxTasks quests. Entries that LoadQuest
                // cannot rebuild are skipped and do not count toward the cap.
                var maxQ = MaxTasks;
                foreach (var qD in qData)
                {
                    var q = LoadQuest((JsonObject) qD);
                    if (q == null)
                        continue;
                    ActiveQuests.Add(q);
                    if (ActiveQuests.Count >= maxQ)
                        break;
                }
            }

            qData = JSONHelper.Get<JsonArray>(_data, "rew");
            if (qData != null)
            {
                foreach (var q in qData)
                    pendingReward.Add(new Item((JsonObject) q));
                // Rewards restored from a save go through the same arrival handling, which is
                // deferred to a coroutine.
                StartCoroutine(DelayedCall());
            }
        }

        /// <summary>
        /// Yields for two frames and then calls OnTransportArrive.
        /// </summary>
        private System.Collections.IEnumerator DelayedCall()
        {
            yield return null;
            yield return null;
            OnTransportArrive();
        }
    }
}
