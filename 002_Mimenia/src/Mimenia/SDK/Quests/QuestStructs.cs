/*
 * Defines serializable quest data: tasks that ask for items, rewards that grant items, quests that
 * hold both plus owner, ID and timing, and premade quests that persist only task progress. Quests
 * serialize to compact JSON and cache it, rebuilding only after a marked change or when task
 * progress no longer matches the cache. A quest's owner and ID pack into one complex ID, with the
 * owner plus one in the high 16 bits. Depending on the task type, task progress is either stored
 * or read live from QuestConnections. Helper extensions turn task and reward lists into items and
 * exchange a quest's task items for its rewards.
 */
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Mimenia.SDK.Quests {
    /// <summary>
    /// An item requirement of a quest, with progress that is either stored or computed.
    /// </summary>
    [Serializable]
    public class QuestTask {
        public QuestTaskType type;
        /// <summary>
        /// The attribute ties itemID to ItemDatabase entries; Data resolves the ID there.
        /// </summary>
        [TypeSwitch(typeof(ItemDatabase))]
        public int itemID;
        public int itemCount = 1;
        /// <summary>
        /// Excluded from serialization; stored progress travels in the quest JSON under "p"
        /// instead.
        /// </summary>
        [NonSerialized]
        protected int _progress = 0;

        public QuestTask() { }
        /// <summary>
        /// Tasks built from items default to the Items_Get type.
        /// </summary>
        public QuestTask(int _itemId, int _count) {
            this.itemID = _itemId;
            this.itemCount = _count;
            this.type = QuestTaskType.Items_Get;
        }
        /// <summary>
        /// The item's Count is cast to int.
        /// </summary>
        public QuestTask(Item _item) : this(_item.id, (int)_item.Count) { }
        public QuestTask(ItemData _item, int _count) : this(_item.id, _count) { }

        public ItemData Data { get { return ItemDatabase.instance[itemID]; } }
        /// <summary>
        /// Builds a new Item on each read.
        /// </summary>
        public Item Item { get { return new Item(Data, itemCount); } }
        public int progress { 
            // Task types for which QuestConnections.NeedSaveProgress is true keep progress in
            // _progress. Other types compute it live through QuestConnections.GetTaskProgress, and
            // their setter discards writes.
            get { return QuestConnections.NeedSaveProgress(type) ? this._progress : QuestConnections.GetTaskProgress(this); }
            set { if (QuestConnections.NeedSaveProgress(type)) this._progress = value; }
        }

        public override string ToString() {
            return type + ", need " + ItemDatabase.instance[itemID].name + " x " + itemCount + ". Progress: " + progress;
        }

        /// <summary>
        /// Builds the Item from the ID directly, whereas the Item property goes through Data.
        /// </summary>
        public static explicit operator Item(QuestTask _info) {
            return new Item(_info.itemID, _info.itemCount);
        }
    }

    [System.Serializable]
    public class QuestReward {
        public QuestRewardType type;
        public QuestRewardVisibility visibility;
        [TypeSwitch(typeof(ItemDatabase))]
        public int itemID;
        public int itemCount = 1;

        public QuestReward() { }
        public QuestReward(int _itemId, int _count) {
            this.itemID = _itemId;
            this.itemCount = _count;
            this.type = QuestRewardType.Items;
        }
        public QuestReward(Item _item) : this(_item.id, (int)_item.Count) { }
        public QuestReward(ItemData _item, int _count) : this(_item.id, _count) { }
        public ItemData Data { get { return ItemDatabase.instance[itemID]; } }
        public Item Item { get { return new Item(itemID, itemCount); } }

        public override string ToString() {
            return type + ", recieve " + ItemDatabase.instance[itemID].name + " x " + itemCount;
        }

        /// <summary>
        /// Missing keys give 0, including itemCount rather than the field's default of 1; a null
        /// object leaves the reward unchanged.
        /// </summary>
        public virtual void Deserialize(JsonObject data) {
            if (data == null) return;
            this.type = (QuestRewardType)JSONHelper.Get(data, "t", (byte)0);
            this.itemID = JSONHelper.Get(data, "i", 0);
            this.itemCount = JSONHelper.Get(data, "c", 0);
            this.visibility = (QuestRewardVisibility)JSONHelper.Get(data, "v", (byte)0);
        }

        public virtual JsonObject Serialize() {
            JsonObject qRes = new JsonObject();
            qRes.Add("t", type);
            qRes.Add("i", itemID);
            qRes.Add("c", itemCount);
            qRes.Add("v", visibility);
            return qRes;
        }
    }

    [System.Serializable]
    public class QuestInfo : ISerializable<JsonObject> {
        /// <summary>
        /// Тип квеста
        /// </summary>
        public QuestType type;
        /// <summary>
        /// От кого получен квест
        /// </summary>
        public byte questGiver;
        /// <summary>
        /// Список заданий
        /// </summary>
        public List<QuestTask> tasks = new List<QuestTask>();
        /// <summary>
        /// Список наград
        /// </summary>
        public List<QuestReward> rewards = new List<QuestReward>();
        /// <summary>
        /// Отменяется ли квест при смене локации
        /// </summary>
        public bool IsSkipable = true;

        [HideInInspector] /// <summary>Идентификатор того, кто выдал квест</summary>
        public int OwnerID = -1;

        /// <summary>
        /// Quest ID within its owner; GetQuestID recovers it from the low 16 bits of ComplexID.
        /// </summary>
        public short ID = -1;

        /// <summary>
        /// Not serialized by the engine; it is saved in the quest JSON under "tm" instead.
        /// </summary>
        [System.NonSerialized] private long _time = -1;

        /// <summary>
        /// Заданная сложность квеста.
        /// Если сложность установлена, квест не будет перегенерирован
        /// </summary>
        private QuestComplexity _complex;

        public QuestInfo() { }

        /// <summary>
        /// Setting the owner to null stores -1.
        /// </summary>
        public DatabaseEntry Owner { set { this.OwnerID = value != null ? value.id : -1; } }

        public int ComplexID { get { return MakeComplexID(ID, OwnerID); } }

        /// <summary>
        /// Addition binds tighter than the shift, so the owner plus one fills the high bits. Owner
        /// 2 and ID 5 give (3 &lt;&lt; 16) | 5 = 196613, and owner -1 leaves just the ID.
        /// </summary>
        public static int MakeComplexID(int _id, int _owner) {
            return (_owner + 1 << 16) | _id;
        }

        /// <summary>
        /// Reverses the owner part: 196613 &gt;&gt; 16 is 3, minus one gives owner 2, and any value
        /// below 65536 yields -1.
        /// </summary>
        public static int GetOwnerID(int _id) {
            return (_id >> 16) - 1;
        }

        public static TEntry GetOwner<TEntry>(Database _db, int _id) where TEntry : DatabaseEntry {
            return _db[GetOwnerID(_id)] as TEntry;
        }

        /// <summary>
        /// Low 16 bits: 196613 &amp; 0xFFFF is 5.
        /// </summary>
        public static int GetQuestID(int _id) {
            return _id & 0xFFFF;
        }

        /// <summary>
        /// Cache of the last JSON built or loaded; changed forces Serialize to rebuild it.
        /// </summary>
        protected JsonObject serialized;
        protected bool changed;

        public long time {
            get { return _time; }
            set { _time = value; changed = true; }
        }

        public QuestState state;

        /// <summary>
        /// Marks the cache stale so the "done" flag is written on the next Serialize.
        /// </summary>
        public void SetComplete() {
            state = QuestState.Complete;
            changed = true;
        }

        /// <summary>
        /// True only for Active quests whose every task has progress at or above itemCount; a quest
        /// with no tasks is ready as soon as it is Active.
        /// </summary>
        public bool ready {
            get {
                if (state != QuestState.Active) return false;
                for (int i = 0; i < this.tasks.Count; i++) {
                    var t = tasks[i];
                    if (t.progress < t.itemCount) return false;
                }
                return true;
            }
        }

        public void OnSetActive() {
            QuestConnections.SetActive(this);
        }

        public void OnSetDone() {
            QuestConnections.SetDone(this);
        }

        public virtual QuestComplexity complex {
            get { return this._complex; }
            set { this._complex = value; }
        }

        public override string ToString() {
            StringBuilder result = new StringBuilder();
            result.AppendLine("Quest of type " + type + " from " + questGiver);
            result.AppendLine("Tasks: ");
            foreach (var task in this.tasks) {
                result.AppendLine(task.ToString());
            }

            result.AppendLine("Reward: ");
            foreach (var reward in this.rewards) {
                result.AppendLine(reward.ToString());
            }

            return result.ToString();
        }

        /// <summary>
        /// Keeps the source JSON as the cache, and IsSkipable and complex are not read from it.
        /// Progress goes through the setter, so only task types that store progress keep it. A
        /// missing task or reward array leaves the current list in place.
        /// </summary>
        public virtual void Deserialize(JsonObject data) {
            this.serialized = data;
            this.ID = JSONHelper.Get(data, "id", (short)-1);
            this.OwnerID = JSONHelper.Get(data, "ow", -1);
            this.questGiver = JSONHelper.Get(data, "g", (byte)0);
            this.type = JSONHelper.Get(data, "t", (QuestType)0);

            this._time = JSONHelper.Get(data, "tm", (long)-1);

            var tasklist = JSONHelper.Get(data, "task", (JsonArray)null);
            if (tasklist != null) {
                this.tasks = new List<QuestTask>(tasklist.Count);
                for (int i = 0; i < tasklist.Count; i++) {
                    var taskData = tasklist[i] as JsonObject;
                    var task = new QuestTask();
                    task.type = JSONHelper.Get(taskData, "t", (QuestTaskType)0);
                    task.itemID = JSONHelper.Get(taskData, "i", 0);
                    task.itemCount = JSONHelper.Get(taskData, "c", 0);
                    task.progress = JSONHelper.Get(taskData, "p", 0);
                    this.tasks.Add(task);
                }
            }

            var rewardlist = JSONHelper.Get(data, "rew", (JsonArray)null);
            if (rewardlist != null) {
                this.rewards = new List<QuestReward>(rewardlist.Count);
                for (int i = 0; i < rewardlist.Count; i++) {
                    var rewardData = rewardlist[i] as JsonObject;
                    var reward = new QuestReward();
                    reward.type = JSONHelper.Get(rewardData, "t", (QuestRewardType)0);
                    reward.itemID = JSONHelper.Get(rewardData, "i", 0);
                    reward.itemCount = JSONHelper.Get(rewardData, "c", 0);
                    reward.visibility = JSONHelper.Get(rewardData, "v", (QuestRewardVisibility)0);
                    this.rewards.Add(reward);
                }
            }

            // Only the presence of the "done" key matters, not its value.
            this.state = data.ContainsKey("done") ? QuestState.Complete : QuestState.Active;
        }

        public virtual JsonObject Serialize() {

            // Without a cached object, a change or new task progress, the earlier JSON is returned
            // as is, even if other fields were altered since.
            if (this.serialized == null || changed || ProgressChanged(false)) {
                this.changed = false;
                JsonObject qData = new JsonObject();
                JsonArray taskl = new JsonArray();

                // Keys holding default values are left out, and Deserialize's defaults restore
                // them.
                if (this.ID >= 0) qData["id"] = this.ID;
                if (this.OwnerID >= 0) qData["ow"] = this.OwnerID;
                if (this.questGiver > 0) qData["g"] = this.questGiver;
                qData["t"] = (byte)this.type;

                // A time not later than Tools.Clocks.time is dropped, so it loads back as -1.
                if (this.time > Tools.Clocks.time) qData["tm"] = this.time;

                foreach (var task in this.tasks) {
                    JsonObject jobj = new JsonObject();
                    jobj.Add("t", (byte)task.type);
                    jobj.Add("i", task.itemID);
                    jobj.Add("c", task.itemCount);
                    // Progress is written only for task types that store it; the others are read
                    // live.
                    if (QuestConnections.NeedSaveProgress(task.type))
                        jobj.Add("p", task.progress);
                    taskl.Add(jobj);
                }

                qData.Add("task", taskl);

                if (this.state == QuestState.Complete) qData.Add("done", string.Empty);

                JsonArray rewl = new JsonArray();
                foreach (var rew in this.rewards) {
                    JsonObject jobj = new JsonObject();
                    jobj.Add("t", (byte)rew.type);
                    jobj.Add("i", rew.itemID);
                    jobj.Add("c", rew.itemCount);
                    jobj.Add("v", (byte)rew.visibility);
                    rewl.Add(jobj);
                }

                qData.Add("rew", rewl);

                this.serialized = qData;
            }
            return this.serialized;
        }

        // Whether a task's progress differs from the cached JSON's; _everyTask compares the tasks
        // whose type stores no progress too.
        protected bool ProgressChanged(bool _everyTask) {
            // A missing cached task array or a different task count counts as changed; a cached
            // task without "p" reads as progress 0.
            var saved = JSONHelper.Get(this.serialized, "task", (JsonArray)null);
            if (saved == null || saved.Count != this.tasks.Count) return true;
            for (int i = 0; i < this.tasks.Count; i++) {
                if (!_everyTask && !QuestConnections.NeedSaveProgress(this.tasks[i].type)) continue;
                var taskData = saved[i] as JsonObject;
                if (taskData == null || JSONHelper.Get(taskData, "p", 0) != this.tasks[i].progress) return true;
            }
            return false;
        }

        public QuestInfo Clone() {
            // MemberwiseClone is shallow, so the clone shares tasks, rewards and the cached JSON
            // with the original.
            var result = this.MemberwiseClone() as QuestInfo;

            return result;
        }
    }

    [System.Serializable]
    public class PremadeQuest : QuestInfo {

        /// <summary>
        /// Minimum Player.Current.level that checkAvaliable requires.
        /// </summary>
        public byte levelNeeded = 1;

        /// <summary>
        /// When set, checkAvaliable never offers the quest.
        /// </summary>
        public bool autoSkip;

        /// <summary>
        /// Plain quest IDs under this quest's owner that must be recorded complete first.
        /// </summary>
        public List<int> previousQuests = new List<int>();
        /// <summary>
        /// Quests the player must be playing or have completed, checked through
        /// Player.Current.Quests.
        /// </summary>
        public List<QuestData> RequiredQuests = new List<QuestData>();

        public PremadeQuest() : base() { }

        /// <summary>
        /// Always Premade; assignments are discarded.
        /// </summary>
        public override QuestComplexity complex {
            get { return QuestComplexity.Premade; }
            set { return; }
        }

        /// <summary>
        /// Restores only ID, owner and task progress; tasks, rewards and type stay as authored.
        /// Progress is matched to tasks by position, and saved entries beyond the task list are
        /// logged and skipped.
        /// </summary>
        public override void Deserialize(JsonObject data) {
            this.serialized = data;
            this.ID = JSONHelper.Get(data, "id", (short)-1);
            this.OwnerID = JSONHelper.Get(data, "ow", (short)-1);

            var tasklist = JSONHelper.Get(data, "task", (JsonArray)null);
            if (tasklist != null) {
                for (int i = 0; i < tasklist.Count; i++) {
                    if (!tasks.IsInRange(i)) {
                        Debug.LogError("Error loading progress of quest with ID "
                        + this.ID + ": Task #" + i + " does not exists.");
                        continue;
                    }
                    var taskData = tasklist[i] as JsonObject;
                    tasks[i].progress = JSONHelper.Get(taskData, "p", 0);
                }
            }

            // State is always Active, whatever the save held.
            state = QuestState.Active;
        }

        public override JsonObject Serialize() {

            // Passes true to ProgressChanged because "p" is written for every task here, whatever
            // its type. The changed flag is never cleared in this method, so once set, every call
            // rebuilds.
            if (this.serialized == null || changed || ProgressChanged(true)) {
                JsonObject qData = new JsonObject();
                JsonArray taskl = new JsonArray();

                qData.Add("id", this.ID);
                if (this.OwnerID >= 0) qData.Add("ow", this.OwnerID);
                foreach (var task in this.tasks) {
                    JsonObject jobj = new JsonObject();
                    jobj.Add("p", task.progress);
                    taskl.Add(jobj);
                }

                qData.Add("task", taskl);
                this.serialized = qData;
            }

            // Logs the JSON on every call.
            Debug.Log(serialized);
            return this.serialized;
        }
    }

    public static class _QuestHelper {
        /// <summary>
        /// Converts each task through its Item property; the array keeps task order.
        /// </summary>
        public static Item[] ToItems(this IList<QuestTask> _tasks) {
            var result = new Item[_tasks.Count];
            for (int i = _tasks.Count - 1; i >= 0; i--) {
                result[i] = _tasks[i].Item;
            }
            return result;
        }

        public static Item[] ToItems(this IList<QuestReward> _tasks) {
            var result = new Item[_tasks.Count];
            for (int i = _tasks.Count - 1; i >= 0; i--) {
                result[i] = _tasks[i].Item;
            }
            return result;
        }

        /// <summary>
        /// Uses the current player when none is given. If the task items could be removed but the
        /// rewards would not fit under _method, the storage-extension window opens and nothing is
        /// exchanged. Otherwise Payment.Pay takes the task items, and its callback adds the rewards
        /// without capacity checks and runs _onSuccess.
        /// </summary>
        public static void TryExchangeItems(this QuestInfo _quest,
            StatisticTag _tag,
            Action _onSuccess = null,
            Player _player = null,
            GameObject _target = null,
            ProcessMethod _method = ProcessMethod.Reject) {
            if (_player == null)
                _player = Player.Current;

            var itemsToRemove = _quest.tasks.ToItems();
            var itemsToAdd = _quest.rewards.ToItems();
            if (_player.Items.CanRemoveItems(itemsToRemove, 1)
                && !_player.Items.CanAddItems(itemsToAdd, _method)) {
                UIExtendStorageInterface.Show();
                return;
            }

            Payment.Pay(itemsToRemove, _tag, () => {
                _player.Items.AddItems(itemsToAdd, _target, _tag, ProcessMethod.NoCheck);
                _onSuccess.Execute();
            });
        }
    }

    /// <summary>
    /// Reward entry with a weight; each byte field holds 0 to 255.
    /// </summary>
    [Serializable]
    public class QuestRewardWeight {

        public QuestRewardType type;
        public byte itemID;
        public byte weight;
        public byte Count = 1;

        public QuestRewardWeight() {
        }
    }
}
