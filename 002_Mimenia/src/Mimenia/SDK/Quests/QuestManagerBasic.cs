/*
 * Tracks a player's quests for one quest type. It picks or generates quests, keeps them in
 * ActiveQuests, and records finished premade quests by complex ID; only that completed list is
 * saved. Awake wires each instance event to a matching static global event and to onUpdate.
 * onUpdate rebuilds requestList, a per-item total of what active quests ask for, before firing
 * OnGlobalUpdate. GenerateQuest prefers an available premade quest and falls back to
 * TaskData.Generate, while the event-sending completion and rejection paths remove the quest, fire
 * events and hand it to QuestConnections. Awake must run before BeforeDeserialize or
 * GetItemRequested, since it allocates requestList.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using static Mimenia.SDK.Items.PlayerItems;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using System;
using System.Collections.Generic;

namespace Mimenia.SDK.Quests {
    /// <summary>
    /// Класс работы с заданиями. Генерирует задания, контролирует список активных заданий.
    /// Для каждого типа генерируемого квеста нужно наследовать этот класс.
    /// </summary>
    public abstract class QuestManagerBasic : PlayerStoredOptional, IItemRequester {

        #region Serialization Targets

        /// <summary>
        /// Key names returned by GetNameShort and GetNameFull for the stored section.
        /// </summary>
        public const string NameShort = "qu";
        public const string NameFull = "Quests";

        #endregion
        #region Events

        /// <summary>
        /// Static events shared by every manager; Awake forwards this instance's quest events to
        /// them, passing the manager itself as the first argument.
        /// </summary>
        public static Action<QuestManagerBasic, QuestInfo> OnGlobalQuestNew;
        public static Action<QuestManagerBasic, QuestInfo> OnGlobalQuestComplete;
        public static Action<QuestManagerBasic, QuestInfo> OnGlobalQuestReject;
        public static Action<QuestManagerBasic> OnGlobalUpdate;

        /// <summary>
        /// Backing delegates for the public events below; handlers subscribed after Awake run after
        /// the forwarding handlers Awake adds.
        /// </summary>
        protected Action<QuestInfo> onQuestNew;
        protected Action<QuestInfo> onQuestComplete;
        protected Action<QuestInfo> onQuestReject;
        protected Action onReady;
        protected Action onUpdate;
        protected Action onGotReward;
        protected Action onCollect;

        #endregion

        /// <summary>
        /// Player level from which isReady becomes true and hideQuests false.
        /// </summary>
        public int appearLevel;

        /// <summary>
        /// Целевой объект, у которого находятся задачи или награды.
        /// ! ВАЖНО ! Для работы Entity необходимо, чтобы у объекта были компоненты 
        /// EntityBase, QuestMarker.
        /// </summary>
        /// <param name="_quest">Необязательный параметр, если не указан, вернётся объект вообще.</param>
        public abstract EntityBase GetTarget(QuestInfo _quest = null);

        /// <summary>
        /// Quests owned by this manager itself; GetPremade searches them after a TaskData's own
        /// list, and getQuestByID and getQuestPos search them by plain ID.
        /// </summary>
        public PremadeQuest[] PremadeQuests = new PremadeQuest[0];

        /// <summary>
        /// Quests currently in play; RefreshRequestList skips null entries in it.
        /// </summary>
        public List<QuestInfo> ActiveQuests = new List<QuestInfo>();
        /// <summary>
        /// Complex IDs, packed by QuestInfo.MakeComplexID from owner and quest ID, of premade
        /// quests that were completed or rejected through tryReject; this list alone is what
        /// Serialize saves.
        /// </summary>
        protected List<int> completePremades = new List<int>();

        /// <summary>
        /// Indexed by item ID and sized maxID + 1 in Awake; each slot holds the summed itemCount
        /// that active quests' tasks ask for.
        /// </summary>
        private int[] requestList;

        /// <summary>
        /// Raised with the quest's type whenever a quest completes through the event-sending path.
        /// </summary>
        public static Action<QuestType> OnCompleteQuestType;

        #region Properties

        /// <summary>
        /// Removal checks the delegate for null before subtracting; adding always combines.
        /// </summary>
        public event Action OnReady { add { onReady += value; } remove { if (onReady != null) onReady -= value; } }
        public event Action OnUpdate { add { onUpdate += value; } remove { if (onUpdate != null) onUpdate -= value; } }
        public event Action OnGotReward { add { onGotReward += value; } remove { if (onGotReward != null) onGotReward -= value; } }
        public event Action OnCollect { add { onCollect += value; } remove { if (onCollect != null) onCollect -= value; } }
        public event Action<QuestInfo> OnQuestNew { add { onQuestNew += value; } remove { if (onQuestNew != null) onQuestNew -= value; } }
        public event Action<QuestInfo> OnQuestComplete { add { onQuestComplete += value; } remove { if (onQuestComplete != null) onQuestComplete -= value; } }
        public event Action<QuestInfo> OnQuestReject { add { onQuestReject += value; } remove { if (onQuestReject != null) onQuestReject -= value; } }

        #endregion

        #region Storage

        public override string GetNameShort() {
            return NameShort;
        }

        public override string GetNameFull() {
            return NameFull;
        }

        #endregion

        #region Global Properties

        /// <summary>
        /// Both read the static Player.level, whereas checkAvaliable reads Player.Current.level;
        /// with appearLevel 5, a level-4 player gets isReady false and hideQuests true.
        /// </summary>
        public virtual bool isReady {
            get { return Player.level >= appearLevel; }
        }

        public virtual bool hideQuests {
            get { return Player.level < appearLevel; }
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// Lets checkAvaliable offer a premade quest again; if the ID was recorded more than once,
        /// Remove drops only the first entry.
        /// </summary>
        public void ResetCompletionFlag(int _id)
        {
            completePremades.Remove(_id);
        }
        
        /// <summary>
        /// Restores only the completed-premade list from the "cmp" array, appending to what the
        /// list already holds; active quests are not read here, and a missing array leaves the list
        /// untouched.
        /// </summary>
        public override void Deserialize(JsonObject _data) {
            var prems = JSONHelper.Get(_data, "cmp", (JsonArray)null);
            if (prems != null)
                foreach (var p in prems) {
                    completePremades.Add(p.Cast(0));
                }
        }

        public void changeMade() {

        }

        /// <summary>
        /// Writes the completed complex IDs under "cmp", the key Deserialize reads.
        /// </summary>
        public override JsonObject Serialize() {
            JsonObject result = new JsonObject();
            JsonArray comp = new JsonArray();
            foreach (var c in completePremades) {
                comp.Add(c);
            }
            result.Add("cmp", comp);
            return result;
        }

        /// <summary>
        /// Empties active quests, completed IDs and request totals before a load; requestList must
        /// already exist, so Awake has to have run.
        /// </summary>
        public override void BeforeDeserialize() {
            ActiveQuests.Clear();
            completePremades.Clear();
            for (int i = requestList.Length - 1; i >= 0; i--)
                requestList[i] = 0;
        }

        #endregion

        #region Unity Callbacks

        /// <summary>
        /// Each quest event first notifies its global counterpart and then runs onUpdate, so
        /// request totals and OnGlobalUpdate follow every new, completed or rejected quest;
        /// completion also raises OnCompleteQuestType.
        /// </summary>
        protected virtual void Awake() {
            onQuestNew += (QuestInfo _info) => {
                OnGlobalQuestNew.Execute(this, _info);
                onUpdate.Execute();
            };
            onQuestComplete += (QuestInfo _info) => {
                OnGlobalQuestComplete.Execute(this, _info);
                OnCompleteQuestType.Execute(_info.type);
                onUpdate.Execute();
            };
            onQuestReject += (QuestInfo _info) => {
                OnGlobalQuestReject.Execute(this, _info);
                onUpdate.Execute();
            };

            // RefreshRequestList is added before the global update handler, so OnGlobalUpdate
            // listeners see the rebuilt totals.
            onUpdate += RefreshRequestList;

            onUpdate += () => OnGlobalUpdate.Execute(this);

            // One slot per item ID from 0 to maxID inclusive.
            requestList = new int[ItemDatabase.instance.maxID + 1];
        }

        /// <summary>
        /// Zeroes every slot and re-adds each active task's count, so totals never carry over from
        /// removed quests; with two quests needing item 7 x3 and item 7 x2, slot 7 ends at 5.
        /// </summary>
        private void RefreshRequestList() {
            for (int i = requestList.Length - 1; i >= 0; i--)
                requestList[i] = 0;

            foreach (var qInfo in ActiveQuests) {
                // The boat's empty crate slots are null.
                if (qInfo == null) continue;
                foreach (var task in qInfo.tasks) {
                    requestList[task.itemID] += task.itemCount;
                }
            }
        }

        /// <summary>
        /// Returns the total requested for one item ID as of the last RefreshRequestList; 0 is the
        /// default passed to the Get helper.
        /// </summary>
        public int GetItemRequested(int _itemId) {
            return requestList.Get(_itemId, 0);
        }

        protected virtual void OnDestroy() {
        }

        #endregion

        /// <summary>
        /// Each subclass names the quest type it manages.
        /// </summary>
        public abstract QuestType GetQuestType();

        #region Quest Generation

        /// <summary>
        /// Linear search of this manager's own PremadeQuests by plain ID, ignoring owner; the first
        /// match wins.
        /// </summary>
        public PremadeQuest getQuestByID(int id) {
            foreach (PremadeQuest q in PremadeQuests)
                if (q.ID == id)
                    return q;
            // if we don't have an id, we return null
            return null;
        }

        /// <summary>
        /// Index of the first own premade quest with that ID, or -1 when none matches.
        /// </summary>
        public int getQuestPos(int id) {
            for (int i = 0; i < PremadeQuests.Length; i++) {
                if (PremadeQuests[i].ID == id)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Compares complex IDs, so quests with the same ID from different owners stay distinct.
        /// </summary>
        public bool IsComplete(PremadeQuest _premadeQuest) {
            return completePremades.Contains(_premadeQuest.ComplexID);
        }

        /// <summary>
        /// With sendEvent false, the quest is recorded and removed silently:
        /// QuestConnections.SetDone, onQuestComplete and the request-list rebuild are all skipped
        /// until some later onUpdate.
        /// </summary>
        public bool complete(QuestInfo quest, bool sendEvent)
        {
            if (sendEvent)
            {
                return complete(quest);
            }
            else
            {
                if (quest is PremadeQuest)
                    completePremades.Add((quest as PremadeQuest).ComplexID);
                ActiveQuests.Remove(quest);
                return true;
            }
        }

        /// <summary>
        /// Records a premade quest as complete, removes the quest, marks it done in
        /// QuestConnections, then fires onQuestComplete, whose Awake handler rebuilds totals after
        /// the removal. Returns true even when the quest was not active.
        /// </summary>
        public virtual bool complete(QuestInfo quest) {
            if (quest is PremadeQuest)
                completePremades.Add((quest as PremadeQuest).ComplexID);
            ActiveQuests.Remove(quest);
            QuestConnections.SetDone(quest);
            onQuestComplete.Execute(quest);
            return true;
        }

        /// <summary>
        /// Succeeds only when quest.ready holds, meaning the quest is Active and every task has
        /// reached its itemCount. A ready premade quest is also recorded as complete, so
        /// checkAvaliable will not offer it again.
        /// </summary>
        public virtual bool tryReject(QuestInfo quest) {
            if (!quest.ready)
                return false;
            if (quest is PremadeQuest)
                completePremades.Add((quest as PremadeQuest).ComplexID);
            forceReject(quest);
            return true;
        }

        /// <summary>
        /// Unlike tryReject, it neither checks readiness nor records a premade quest as complete,
        /// so that quest can be offered again.
        /// </summary>
        public virtual void forceReject(QuestInfo quest) {
            // The quest leaves ActiveQuests before the event fires, so the request list rebuilt
            // by onUpdate no longer counts its tasks.
            ActiveQuests.Remove(quest);
            onQuestReject.Execute(quest);
            QuestConnections.SetDone(quest);
        }

        /// <summary>
        /// Unpacks the complex ID; when the owner is found in TaskDatabase, it searches that
        /// entry's premade list for the quest ID. With owner -1 the complex ID equals the plain ID,
        /// so the fallback scans this manager's own list. For example, 196613 unpacks to owner 2
        /// and quest 5.
        /// </summary>
        public PremadeQuest getPremadeById(int _complexID) {
            var ownerID = QuestInfo.GetOwnerID(_complexID);
            if (ownerID >= 0) {
                var owner = TaskDatabase.instance[ownerID];
                // A non-negative owner missing from the database also falls through to the
                // own-list search, but a found owner without the quest returns null.
                if (owner != null) {
                    var questId = QuestInfo.GetQuestID(_complexID);
                    return owner.PremadeQuests.Find(t => t.ID == questId);
                }
            }
            foreach (PremadeQuest p in PremadeQuests) {
                if (p.ID == _complexID)
                    return p;
            }
            return null;
        }

        /// <summary>
        /// Offers a quest only if all of these hold: it is not auto-skipped; the player's level
        /// reaches levelNeeded; it is neither recorded complete nor already active; every previous
        /// quest is recorded complete; every required quest is playing or complete for the current
        /// player.
        /// </summary>
        public bool checkAvaliable(PremadeQuest quest) {
            if (quest.autoSkip || Player.Current.level < quest.levelNeeded || this.completePremades.Contains(quest.ComplexID) || ActiveQuests.Contains(quest))
                return false;

            foreach (var previous in quest.previousQuests) {
                // previousQuests holds plain IDs, so each is packed with this quest's owner before
                // the lookup.
                if (!completePremades.Contains(QuestInfo.MakeComplexID(previous, quest.OwnerID)))
                    return false;
            }

            foreach (var q in quest.RequiredQuests) {
                if (!Player.Current.Quests.IsPlayingOrComplete(q))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Starts the first available quest in list order and returns it, or returns null if none
        /// is available.
        /// </summary>
        protected QuestInfo GetPremade(IList<PremadeQuest> _quests) {
            foreach (PremadeQuest p in _quests) {
                if (!checkAvaliable(p))
                    continue;
                // The quest is added to ActiveQuests before the event fires, so the request list
                // rebuilt by onUpdate includes it.
                p.state = QuestState.Active;
                p.complex = QuestComplexity.Premade;
                ActiveQuests.Add(p);
                onQuestNew.Execute(p);
                return p;
            }
            return null;
        }

        /// <summary>
        /// Tries the generator's premade list first unless it sets skipPremades, then this
        /// manager's own list; a null genData goes straight to the own list.
        /// </summary>
        protected virtual QuestInfo GetPremade(TaskData genData) {
            if (genData != null && !genData.skipPremades) {
                var p = GetPremade(genData.PremadeQuests);

                if (p != null) {
                    return p;
                }
            }
            return GetPremade(PremadeQuests);
        }

        private bool GotPremade(IList<PremadeQuest> _quests) {
            foreach (PremadeQuest p in _quests) {
                if (checkAvaliable(p))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Evaluates as (!skipPremades &amp;&amp; generator list has one) || (!_generatorOnly
        /// &amp;&amp; own list has one); unlike GetPremade, it reads _genData without a null check.
        /// </summary>
        public bool GotPremade(TaskData _genData, bool _generatorOnly = false) {
            return !_genData.skipPremades && GotPremade(_genData.PremadeQuests)
                || !_generatorOnly && this.GotPremade(PremadeQuests);
        }

        /// <summary>
        /// Создать и начать новый квест.
        /// Параметры квеста берутся из указанной TaskData
        /// </summary>
        /// <param name="_genData">Экземпляр TaskData, on which quest depends</param>
        public virtual QuestInfo GenerateQuest(TaskData _genData) {
            // A premade quest returned here is already active and announced, so the AddQuest call
            // below returns early for it.
            QuestInfo newQuest = this.GetPremade(_genData);

            if (newQuest != null) {
                // PremadeQuest discards writes to complex, so this assignment has no effect on it.
                newQuest.complex = QuestComplexity.Premade;
            } else {
                if (_genData == null) {
                    UnityEngine.Debug.LogError("TaskData is null! Can't genereate a quest.");
                    return null;
                } else {
                    newQuest = _genData.Generate();
                }
            }
            AddQuest(newQuest);
            return newQuest;
        }

        /// <summary>
        /// Quests already in the list are ignored, so this path never announces a quest twice.
        /// </summary>
        public virtual void AddQuest(QuestInfo _info) {
            if (ActiveQuests.Contains(_info))
                return;

            _info.state = QuestState.Active;
            ActiveQuests.Add(_info);
            onQuestNew.Execute(_info);
        }

        /// <summary>
        /// Returns the first active quest, in list order, that has a task for the item, or null.
        /// </summary>
        public QuestInfo FindQuest(ItemData _item) {
            foreach (var quest in ActiveQuests)
                foreach (var task in quest.tasks) {
                    if (task.itemID == _item.id)
                        return quest;
                }
            return null;
        }

        /// <summary>
        /// Same owner lookup as getPremadeById but with no fallback: returns null when the owner is
        /// -1 or missing from the database.
        /// </summary>
        public PremadeQuest GetPremadeById(int _complexID) {
            var ownerID = QuestInfo.GetOwnerID(_complexID);
            if (ownerID >= 0) {
                var owner = TaskDatabase.instance[ownerID];
                if (owner != null) {
                    var questId = QuestInfo.GetQuestID(_complexID);
                    return owner.PremadeQuests.Find(t => t.ID == questId);
                }
            }
            return null;
        }

        #endregion
        #region Quest Manupulations

        /// <summary>
        /// Создать новый квест, загружая его данные из сохранения.
        /// </summary>
        /// <param name="_questData">Данные сохранения квеста</param>
        /// <returns>Загруженный квест</returns>
        public virtual QuestInfo LoadQuest(JsonObject _questData) {
            // A quest with an "id" is premade and is looked up by that ID and its owner "ow". The
            // returned object is the entry in the owner's list, so its progress is overwritten in
            // place. Without an id, a fresh QuestInfo is built.
            var questId = JSONHelper.Get<int>(_questData, "id", -1);
            QuestInfo result;
            if (questId >= 0) {
                result = GetPremadeById(QuestInfo.MakeComplexID(questId, JSONHelper.Get<int>(_questData, "ow", -1)));
                if (result == null) {
                    UnityEngine.Debug.LogError("Premade quest not found");
                    return null;
                }
            } else {
                result = new QuestInfo();
            }

            result.Deserialize(_questData);
            // Overrides any "done" flag that QuestInfo.Deserialize read; the result is not added
            // to ActiveQuests here.
            result.state = QuestState.Active;
            return result;
        }

        #endregion
    }
}
