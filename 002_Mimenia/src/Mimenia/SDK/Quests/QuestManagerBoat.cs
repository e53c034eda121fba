/*
 * Runs boat deliveries as a 3x3 grid of crates: three rows, each row requesting one item type,
 * plus a bonus paid out when the whole grid is done. The sign of currentTimer encodes the phase. A
 * positive value means the boat is docked until that time, and a negative value means it is away
 * until its absolute value. The boat has to be repaired once through TryRepair before Update
 * starts the cycle. Completing the last crate pays the bonus, sends the boat away and builds the
 * next grid straight away. The grid is saved with empty objects marking empty slots so that row
 * positions survive a reload.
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
    public class QuestManagerBoat : QuestManagerBasic
    {
        public const string NameShort = "bq";
        public const string NameFull = "BoatQuests";
        /// <summary>
        /// Both the number of grid rows and the maximum number of crates per row. The grid
        /// therefore has 3*3 slots, indexed as row*3 + column.
        /// </summary>
        private const int differentItems = 3;
        [SerializeField] private int initialCrates; // Кол-во ящиков на уровне appearLevel
        [SerializeField] private List<int> crateUpgrades; // Уровни при котором ящиков становится больше (на 1)
        public Action onFullLoad;
        public Item[] RepairItems;
        /// <summary>
        /// How long the boat stays away, added to Clocks.time and stored negated in currentTimer.
        /// </summary>
        [SerializeField] private int taskRegenTime;
        /// <summary>
        /// How long the boat stays docked with crates available.
        /// </summary>
        [SerializeField] private int taskActiveTime;
        public int timeToBuild = 129600;
        public List<QuestReward> Bonus = new List<QuestReward>();

        /// <summary>
        /// Starts at -1. Its absolute value 1 is not above Clocks.time, so Update treats it as an
        /// expired away phase and docks the boat on the first eligible frame.
        /// </summary>
        [NonSerialized] public long currentTimer = -1;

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
            return QuestType.Boat;
        }

        public override bool isReady
        {
            // Crates can be loaded only while the timer is positive (docked), the boat object is
            // available and the ship has been repaired.
            get { return (currentTimer > 0) && Boat.instance.available && IsRepaired; }
        }

        public override bool hideQuests
        {
            get { return ((Player.level < appearLevel) || !isReady); }
        }

        /// <summary>
        /// Counted the same way as the board cap. Example: initialCrates 4 with upgrades {8,20} at
        /// level 10 gives 5. Below appearLevel it gives 0.
        /// </summary>
        public int CrateCount
        {
            get
            {
                if (Player.Current.level < appearLevel)
                    return 0;

                var count = initialCrates;
                for (var i = 0; (i < crateUpgrades.Count) && (crateUpgrades[i] <= Player.Current.level); i++)
                    count++;

                return count;
            }
        }

        public int MinCrates
        {
            // Crates guaranteed in each row, clamped to 1..3. Examples: CrateCount 2 gives 1,
            // CrateCount 7 gives 2, and CrateCount 12 gives 3.
            get { return Mathf.Min(differentItems, Mathf.Max(CrateCount/differentItems, 1)); }
        }

        /// <summary>
        /// Counts the grid slots that hold a crate, ignoring the null placeholders.
        /// </summary>
        private int ActiveQuestCount()
        {
            var count = 0;
            foreach (var q in ActiveQuests)
                if (q != null)
                    count++;
            return count;
        }

        public bool IsRepaired { get; private set; }

        /// <summary>
        /// Already repaired: returns true with no cost. Otherwise it tries to take RepairItems.
        /// When that fails, it opens payment with a callback that calls back with _forced true and
        /// returns false. On that forced call RemoveItems is still attempted, but the repair goes
        /// through whatever it returns.
        /// </summary>
        public bool TryRepair(bool _forced = false)
        {
            if (IsRepaired)
                return true;

            if (!Player.Items.RemoveItems(RepairItems, null, StatisticTag.REPAIR_SHIP) && !_forced)
            {
                Payment.Pay(RepairItems, StatisticTag.REPAIR_SHIP, () => TryRepair(true));
                return false;
            }

            IsRepaired = true;
            // Static event, so listeners hear about any boat manager's repair.
            OnRepaired.Execute(this);
            onUpdate.Execute();
            return true;
        }

        public void GenerateQuests()
        {
            if (Player.level < appearLevel)
                return;

            // The first three generators picked here become the three rows. Each pick is removed
            // from db, so the rows always request different task data.
            var db = TaskDatabase.instance.GetByCategory(QuestType.Boat);
            // First 3x3 elements of an array are for quests with a required amount of items
            if (db.Count < differentItems)
            {
                Debug.LogError("Error! Boat generators not found!");
                return;
            }

            // Fixed 9-slot grid. Slots left null stay empty crates.
            ActiveQuests = new List<QuestInfo> {null, null, null, null, null, null, null, null, null};
            var min = MinCrates;

            // First pass: fill a 3x3 array with quests (3 quests with unique items)
            for (var i = 0; i < differentItems; i++)
            {
                var idx = Random.Range(0, db.Count);
                ActiveQuests[i*differentItems] = GenerateQuest(db[idx] as TaskData);
                db.RemoveAt(idx);
                // The first crate of each row is cloned into columns 1..min-1, so every crate in a
                // row asks for the same thing.
                for (var j = 1; j < min; j++)
                    ActiveQuests[i*differentItems + j] = ActiveQuests[i*differentItems].Clone();
            }
            // GenerateQuest has also added each row's first crate after the grid.
            ActiveQuests.RemoveRange(differentItems*differentItems, differentItems);

            // Example: CrateCount 7 gives min 2, so 6 crates are placed and left is 1. One random
            // row then gets a third crate. When CrateCount is below 3*min, left is negative and
            // this pass is skipped.
            var left = CrateCount - (min*differentItems);
            var cur = min*differentItems;
            // Second pass: if we have more slots to fill - distribute all rest items between all items evenly
            var count = new List<int> {min, min, min};
            while ((left > 0) && (cur < (differentItems*differentItems)))
            {
                var idx = Random.Range(0, differentItems);
                // A full row is simply picked again. The loop still ends, because cur < 9
                // guarantees that at least one row has room.
                if (count[idx] >= differentItems)
                    continue;

                ActiveQuests[idx*differentItems + count[idx]] = ActiveQuests[idx*differentItems].Clone();
                count[idx]++;
                left--;
                cur++;
            }

            // Third pass: generate bonus quest
            Bonus.Clear();
            // The bonus is always 100 of the experience item, whatever the grid holds. Deserialize
            // rebuilds the same reward.
            var xpQuest = new QuestReward();
            xpQuest.type = QuestRewardType.Items;
            xpQuest.itemID = ItemDatabase.instance.expId;
            xpQuest.itemCount = 100;
            Bonus.Add(xpQuest);

            // null is passed because a whole grid was built rather than a single quest.
            onQuestNew.Execute(null);
        }

        public static event Action<QuestManagerBoat> OnRepaired;

        private void Update()
        {
            // Waits until the player has loaded, the current phase's time has passed and the boat
            // feature is unlocked.
            if (!Player.Current.Loaded || (Mathf.Abs(currentTimer) > Clocks.time) || (Player.level < appearLevel))
                return;

            if (!IsRepaired)
                return;

            // Docked phase expired: the unloaded grid is discarded and the away phase begins.
            if (currentTimer > 0)
            {
                ActiveQuests.Clear();
                Bonus.Clear();
                currentTimer = -(Clocks.time + taskRegenTime);
            }
            else
            {
                // Away phase expired (or first run at -1): the boat docks for taskActiveTime and
                // is summoned.
                currentTimer = Clocks.time + taskActiveTime;
                Boat.instance.Summon(delegate
                {
                    onUpdate.Execute();
                }, 1);
            }

            // Generate new quests
            if (ActiveQuestCount() <= 0)
                GenerateQuests();
        }

        /// <summary>
        /// Loading a crate grants only its item-type rewards, marks it complete and then checks
        /// whether the whole grid is now done.
        /// </summary>
        public override bool complete(QuestInfo quest)
        {
            var items = new List<Item>();
            foreach (var reward in quest.rewards)
                if (reward.type == QuestRewardType.Items)
                    items.Add(new Item(reward.itemID, reward.itemCount));

            Player.Current.Items.AddItems(items, null, StatisticTag.QUEST_SHIP, ProcessMethod.NoCheck);
            quest.SetComplete();
            onQuestComplete.Execute(quest);
            checkAllComplete();
            return true;
        }

        /// <summary>
        /// Skips the rest of the away phase. It has no effect while the boat is docked.
        /// </summary>
        public void SummonBoatNow()
        {
            if (currentTimer < 0)
            {
                currentTimer = Clocks.time + taskActiveTime;
                Boat.instance.Summon(delegate
                {
                    onUpdate.Execute();
                }, 2);
            }
        }

        /// <summary>
        /// Empty slots are ignored. When every crate is complete, the bonus is paid, the boat
        /// leaves for taskRegenTime and a fresh grid is generated at once, ready for the next
        /// docking. Returns false while any crate is still open.
        /// </summary>
        public bool checkAllComplete()
        {
            if (ActiveQuests == null)
                return false;

            foreach (var quest in ActiveQuests)
                if ((quest != null) && (quest.state != QuestState.Complete))
                    return false;

            var items = new List<Item>();
            foreach (var reward in Bonus)
                if (reward.type == QuestRewardType.Items)
                    items.Add(new Item(reward.itemID, reward.itemCount));

            Player.Current.Items.AddItems(items, null, StatisticTag.QUEST_SHIP, ProcessMethod.NoCheck);

            ActiveQuests.Clear();
            Bonus.Clear();
            currentTimer = -(Clocks.time + taskRegenTime);
            Boat.instance.Send();
            onUpdate.Execute();
            onFullLoad.Execute();

            GenerateQuests();
            return true;
        }

        protected override void Awake()
        {
            base.Awake();

            crateUpgrades.Sort();
        }

        protected override void OnDestroy()
        {
        }

        public override EntityBase GetTarget(QuestInfo _quest = null)
        {
            return Player.Entities.GetEntity("Desk_ship");
        }

        public override JsonObject Serialize()
        {
            var info = base.Serialize() ?? new JsonObject();
            var activeQuests = new JsonArray();
            foreach (var q in ActiveQuests)
                activeQuests.Add(q != null ? q.Serialize() : new JsonObject());
            info.Add("act", activeQuests);

            info["rep"] = IsRepaired;
            info.Add("time", currentTimer);

            return info;
        }

        public override void BeforeDeserialize()
        {
            base.BeforeDeserialize();
            // Clears the bonus before loading, because Deserialize appends a new one.
            Bonus.Clear();
        }

        public override void Deserialize(JsonObject _data)
        {
            base.Deserialize(_data);

            var qData = JSONHelper.Get<JsonArray>(_data, "act");
            if (qData != null)
            {
                foreach (var qD in qData)
                {
                    // Non-empty entries are added through LoadQuest, and empty ones are kept as
                    // null so the 3x3 layout is preserved. LoadQuest makes every quest active: a
                    // crate loaded before the save stays loaded.
                    if (((JsonObject)qD).Count > 0)
                    {
                        var crate = LoadQuest((JsonObject) qD);
                        // The "done" key restores a crate that had already been loaded as
                        // complete.
                        if (((JsonObject)qD).ContainsKey("done"))
                            crate.state = QuestState.Complete;
                        ActiveQuests.Add(crate);
                    }
                    else
                        ActiveQuests.Add(null);
                }
                
                // XP quest
                var xpQuest = new QuestReward();
                xpQuest.type = QuestRewardType.Items;
                xpQuest.itemID = ItemDatabase.instance.expId;
                xpQuest.itemCount = 100;
                Bonus.Add(xpQuest);
            }
            IsRepaired = JSONHelper.Get(_data, "rep", false);
            currentTimer = JSONHelper.Get(_data, "time", -1L);

            // The saved docking time has already passed. The grid is dropped and the away phase is
            // measured from the saved expiry, not from now. Example: a saved 5000 with regen 600
            // gives -5600 when loaded at 5200.
            if ((currentTimer > 0) && (currentTimer <= Clocks.time))
            {
                ActiveQuests.Clear();
                Bonus.Clear();
                currentTimer = -(currentTimer + taskRegenTime);
            }
        }
    }
}
