/*
 * Runs a per-entity production queue in which each job carries an absolute ending time chained
 * after the job queued before it. UpdateSecond dequeues every job whose time has passed, turns
 * jobs with an item ID into drops, and raises begin, finish and drop events. The player collects
 * those drops with the ClaimDrop methods. Gems can finish the current job at once or buy one more
 * queue slot. Jobs, drops and bought slots are saved to compact JSON. A helper class picks another
 * entity of the same category or kind that is busy or idle.
 */
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Entities {
	public class ComponentJobQueueData : ComponentDataBase<ComponentJobQueue, ComponentJobQueueSettings> {
		/// <summary>
		/// FIFO of pending jobs; the head is the running job, and each later job's ending time is
		/// counted from the one before it.
		/// </summary>
		private Queue<EntityJob> jobs;
		/// <summary>
		/// Finished products waiting to be collected. This stays null until the first job completes
		/// or saved drops are loaded.
		/// </summary>
		private List<EntityDrop> drop;

		/// <summary>
		/// Tail of the queue, kept so a new job can start when the previous one ends; it is reset
		/// to null when the queue empties.
		/// </summary>
		private EntityJob lastAddedJob;
		private long lastJobFinishtTime;
		/// <summary>
		/// Number of waiting slots, not counting the running job; see MakeJob for the capacity
		/// check.
		/// </summary>
		private byte queueSlots;

		/// <summary>
		/// The static events are raised at the same points as their per-instance counterparts, so a
		/// listener can follow every queue without subscribing to each one.
		/// </summary>
		public static event Action<ComponentJobQueueData, EntityJob> OnGlobalProduceEnqueue;
		public static event Action<ComponentJobQueueData, EntityJob> OnGlobalProduceBegin;
		public static event Action<ComponentJobQueueData, EntityJob> OnGlobalProduceFinish;
		public static event Action<ComponentJobQueueData> OnGlobalDropUpdate;
		public static event Action<ComponentJobQueueData, EntityDrop> OnGlobalDropClaimed;
		public static event Action<ComponentJobQueueData> OnGlobalDropsClaimed;

		public event Action<ComponentJobQueueData, EntityJob> OnProduceEnqueue;
		public event Action<ComponentJobQueueData, EntityJob> OnProduceBegin;
		public event Action<ComponentJobQueueData, EntityJob> OnProduceUpdate;
		public event Action<ComponentJobQueueData, EntityJob> OnProduceFinish;

		public event Action<ComponentJobQueueData> OnDropUpdate;
		public event Action<ComponentJobQueueData, EntityDrop> OnDropClaimed;
		public event Action<ComponentJobQueueData> OnDropsClaimed;

		public event Action OnQueueUpdate;

		protected override void OnInit() {
			base.OnInit();
			queueSlots = (byte) Mathf.Clamp(Settings.queueSlotsBasic, queueSlots, Settings.queueSlotsMax);
		}

		/// <summary>
		/// Enqueues an item job and raises the enqueue events. If the queue was empty, the new job
		/// becomes the head and the begin events also fire. Returns null when the queue is full.
		/// </summary>
		public EntityJob AddJob(int jobDuration, int _itemID, int _count) {
			EntityJob job = MakeJob(jobDuration, _itemID, _count);

			if (job == null)
				return null;

			OnProduceEnqueue.Execute(this, job);
			OnGlobalProduceEnqueue.Execute(this, job);

			if (job == GetCurrentJob()) {
				OnProduceBegin.Execute(this, job);
				OnGlobalProduceBegin.Execute(this, job);
			}

			return job;
		}

		public EntityJob AddJob(ItemCraftData _receipe) {
			return AddJob(_receipe.Time, _receipe.Item.id, (int) _receipe.Item.Count);
		}

		/// <summary>
		/// Looks the recipe up in Settings; if the item has no recipe, it logs an error and adds
		/// nothing.
		/// </summary>
		public EntityJob AddJob(ItemData _item) {
			ItemCraftData receipe = Settings.GetRecipe(_item);

			if (receipe == null) {
				Debug.LogError("Failed to add task: receipe for item \"" + (_item != null ? _item.name : "null") + "\" not found for entity " + Entity.EntityData.name);
				return null;
			}

			return AddJob(receipe);
		}

		/// <summary>
		/// Adds a timer-only job with ID -1, which yields no drop when it finishes. Only the begin
		/// events are raised here, and only when the job goes straight to the head.
		/// </summary>
		public EntityJob AddJob(int jobDuration) {
			EntityJob job = MakeJob(jobDuration);

			if (job == null)
				return null;

			if (job == GetCurrentJob()) {
				OnProduceBegin.Execute(this, job);
				OnGlobalProduceBegin.Execute(this, job);
			}

			return job;
		}

		private EntityJob MakeJob(int jobDuration, int jobID = -1, int _count = 0) {

			if (jobs == null)
				jobs = new Queue<EntityJob>();

			// Capacity is queueSlots + 1, one running job plus the waiting slots, so with 2 slots
			// a fourth job is refused.
			if (jobs.Count < queueSlots + 1) {
				// Chained timing: at time 100, jobs of 30 and 20 seconds end at 130 and 150, so
				// the second job starts only when the first ends.
				EntityJob item = new EntityJob(jobID, _count, jobs.Count == 0 ? Clocks.time + jobDuration : lastAddedJob.endingTime + jobDuration);

				jobs.Enqueue(item);
				lastAddedJob = item;

				// Marks the entity as working; UpdateSecond calls StateReset once the queue
				// drains.
				Entity.StateChange(this, EntityState.Enabled);
				return item;
			}

			Debug.LogFormat("Jobs queue for {0} is full!", Owner.name);
			return null;

		}

		public Queue<EntityJob> GetJobs() {
			return jobs;
		}

		public byte GetQueueSlots() {
			return queueSlots;
		}

		public EntityJob GetCurrentJob() {
			return GotJob() ? jobs.Peek() : null;
		}

		public bool GotJob() {
			return jobs != null && jobs.Count > 0;
		}

		public EntityDrop[] GetDrop() {
			// Returns a snapshot array, so callers can iterate it while claims change the
			// underlying list.
			return drop == null ? new EntityDrop[0] : drop.ToArray();
		}

		public bool GotDrop() {
			return drop != null && drop.Count > 0;
		}

		/// <summary>
		/// Empties the queue without raising events and without resetting lastAddedJob.
		/// </summary>
		public void ClearJobs() {
			if (jobs != null) jobs.Clear();
		}

		public void ClearDrop() {
			if (drop != null) {
				int count = drop.Count;
				drop.Clear();

				if (count > 0) {
					OnDropUpdate.Execute(this);
					OnGlobalDropUpdate.Execute(this);
				}
			}
		}

		/// <summary>
		/// Claims the oldest drop, either one unit of it or the whole stack.
		/// </summary>
		public bool ClaimDrop(bool _one = false) {
			if (drop == null || drop.Count == 0) return false;
			return ClaimDrop(drop[0], _one);
		}

		public bool ClaimDrop(EntityDrop _drop, bool _one = false) {
			if (!drop.Contains(_drop)) return false;

			// When the player's items reject the addition, the drop is left untouched and no
			// events fire.
			int count = _one ? 1 : _drop.Count;
			bool r = Entity.Controller.Player.Items.AddItem(_drop.ID, count, Entity.ViewObject ? Entity.ViewObject.gameObject : null, StatisticTag.HARVEST, ProcessMethod.Normal);

			if (r) {
				_drop.Count = Math.Max(0, _drop.Count - count);

				if (_drop.Count <= 0)
					drop.Remove(_drop);

				// Experience equals ExpOnUse times the claimed count, rounded and never less than
				// 1, and goes through the Experience process method with a hidden display.
				if (_drop.AsItem.ExpOnUse > 0) {
					Entity.Controller.Player.Items.AddItem(ItemDatabase.instance.expId, Mathf.Max(Mathf.RoundToInt(_drop.AsItem.ExpOnUse * count), 1), Entity.ViewObject ? Entity.ViewObject.gameObject : null, StatisticTag.HARVEST, ProcessMethod.Experience, DisplayType.Hidden);
				}

				OnDropUpdate.Execute(this);
				OnGlobalDropUpdate.Execute(this);

				OnDropClaimed.Execute(this, _drop);
				OnGlobalDropClaimed.Execute(this, _drop);

				// The all-claimed events fire only after the last drop is removed.
				if (drop.Count == 0) {
					OnDropsClaimed.Execute(this);
					OnGlobalDropsClaimed.Execute(this);
				}
			}

			return r;
		}

		/// <summary>
		/// Collects every drop. With _onlyAll set, it first checks that each drop can accept at
		/// least one unit, and if any check fails it claims nothing.
		/// </summary>
		public bool ClaimDropAll(bool _onlyAll = true, Dictionary<ItemData, float> _dropCountKoefs = null) {
			if (drop == null || drop.Count == 0)
				return false;

			bool all = true;

			PlayerItems items = Entity.Controller.Player.Items;

			foreach (EntityDrop it in drop) {
				if (!items.CanAddItem(it.ID, 1, ProcessMethod.Reject)) {
					all = false;
				}
			}

			if (!all && _onlyAll)
				return false;

			bool added = false;

			for (int i = 0; i < drop.Count; i++) {
				EntityDrop d = drop[i];

				int count = d.Count;
				if (_dropCountKoefs != null) {
					// Counts are scaled by the per-item factor, which defaults to 1, and then by a
					// festival multiplier above 1. For example, 5 × 1.5 rounds up to 8 with
					// CeilToInt.
					count = Mathf.RoundToInt(count * _dropCountKoefs.GetOrDefault(d.AsItem, 1f));
				}
				if (CBQuestManager.currentFestivalMultiplier > 1) {
					count = Mathf.CeilToInt(count * CBQuestManager.currentFestivalMultiplier);
				}

				StatisticTag tag = Statistics.GetTagForCat(StatisticTag.HARVEST, Entity.EntityData.Category);

				// When an addition fails the loop stops, so the drops already claimed stay removed
				// and the rest remain pending.
				if (!items.AddItem(d.ID, count, Entity.ViewObject ? Entity.ViewObject.gameObject : null, tag, ProcessMethod.Normal)) {
					break;
				}

				if (d.AsItem.ExpOnUse > 0) {
					// Experience here is based on the unscaled drop count, not on the multiplied
					// amount just added.
					Entity.Controller.Player.Items.AddItem(ItemDatabase.instance.expId, Mathf.Max(Mathf.RoundToInt(d.AsItem.ExpOnUse * d.Count), 1), Entity.ViewObject ? Entity.ViewObject.gameObject : null, tag, ProcessMethod.Experience);
				}

				OnDropClaimed.Execute(this, d);
				OnGlobalDropClaimed.Execute(this, d);

				added = true;
				// The index is decremented after RemoveAt so the next drop, which shifts into slot
				// i, is not skipped.
				drop.RemoveAt(i--);
			}

			if (added) {
				OnDropUpdate.Execute(this);
				OnGlobalDropUpdate.Execute(this);

				if (drop.Count == 0) {
					OnDropsClaimed.Execute(this);
					OnGlobalDropsClaimed.Execute(this);
				}
				return true;
			}

			return false;
		}

		/// <summary>
		/// Finishes the head job at once by pulling every queued ending time earlier by its
		/// remaining time. At time 100, jobs ending at 130 and 150 become 100 and 120. UpdateSecond
		/// then completes the head.
		/// </summary>
		public void DoCurrentJob() {
			EntityJob job = GetCurrentJob();

			if (job != null) {
				long jobTimeToDone = job.endingTime - Clocks.time;

				foreach (EntityJob it in jobs) {
					it.endingTime -= jobTimeToDone;
				}

				job.endingTime = Clocks.time;
				UpdateSecond(0.0f);
			}
		}

		public bool SpeedUp() {
			EntityJob job = GetCurrentJob();

			if (job == null) return false;
			// The gem cost comes from GamePricing for the current job. If the gems cannot be
			// removed, nothing changes.
			int needGems = GamePricing.SpeedUpPrice(job);

			PlayerItems Items = Entity.Player.Items;

			if (Items.RemoveItem(Items.Gems, needGems, Entity.ViewObject ? Entity.ViewObject.gameObject : null, StatisticTag.INCOME_VIA_GEMS)) {
				DoCurrentJob();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Processes every finished job in a single tick, so jobs that ended while the game was not
		/// running are all completed at the next update.
		/// </summary>
		public override void UpdateSecond(float _delta) {
			EntityJob job = GetCurrentJob();

			if (job == null) return;


			while (job != null && job.CheckJobDone()) {

				if (job.ID >= 0) {
					// With waiting slots configured, drops accumulate. With queueSlotsMax of 0,
					// each finished job replaces any uncollected drop.
					if (Settings.queueSlotsMax > 0) {
						if (drop == null) drop = new List<EntityDrop>();

						drop.Add(new EntityDrop(job));
					} else {
						if (drop == null) drop = new List<EntityDrop>();
						else drop.Clear();

						drop.Add(new EntityDrop(job));
					}
				} else {
					Debug.Log("Job done.");
				}

				// Dequeues only after the drop is recorded, and raises the finish events before
				// the next head is announced with the begin events.
				jobs.Dequeue();
				OnProduceFinish.Execute(this, job);
				OnGlobalProduceFinish.Execute(this, job);

				job = GetCurrentJob();
				OnDropUpdate.Execute(this);
				OnGlobalDropUpdate.Execute(this);

				if (job != null) {
					OnProduceBegin.Execute(this, job);
					OnGlobalProduceBegin.Execute(this, job);
				}
			}

			// An empty queue resets the chaining anchor and the entity state. Otherwise the head
			// gets a per-second update event.
			if (jobs.Count == 0) {
				lastAddedJob = null;
				Entity.StateReset(this);
			} else {
				OnProduceUpdate.Execute(this, job);
			}
		}

		/// <summary>
		/// Re-announces the running job when a view appears, so the new view can show progress.
		/// </summary>
		public override void OnViewEnable(EntityView _viewObject) {
			if (GotJob()) {
				OnProduceBegin.Execute(this, jobs.Peek());
				OnGlobalProduceBegin.Execute(this, jobs.Peek());
			}
		}

		/// <summary>
		/// Returns null when there is nothing to save. Keys: "jb" holds the jobs in queue order,
		/// "dr" the drops, and "s" the slot count, written only when it is above queueSlotsBasic.
		/// </summary>
		public override JsonObject Serialize() {
			JsonObject data = null;

			if (jobs != null && jobs.Count > 0) {
				data = new JsonObject();
				JsonArray queueData = new JsonArray(jobs.Count);

				foreach (EntityJob it in jobs) {
					queueData.Add(it.Serialize());
				}

				data.Add("jb", queueData);
			}

			if (drop != null && drop.Count > 0) {
				if (data == null)
					data = new JsonObject();

				JsonArray dropData = new JsonArray(drop.Count);

				foreach (EntityDrop it in drop) {
					dropData.Add(it.Serialize());
				}

				data.Add("dr", dropData);
			}

			if (queueSlots > Settings.queueSlotsBasic) {
				if (data == null)
					data = new JsonObject();

				data["s"] = queueSlots;
			}

			return data;
		}

		public override void Deserialize(JsonObject _data) {
			lastAddedJob = null;
			// Restoring queue order and setting lastAddedJob to the last loaded job lets new jobs
			// chain after the saved ones.
			jobs = new Queue<EntityJob>();

			JsonArray queueData = JSONHelper.Get(_data, "jb", (JsonArray) null);

			if (queueData != null) {
				foreach (JsonObject it in queueData) {
					EntityJob item = new EntityJob(it);

					lastAddedJob = item;

					jobs.Enqueue(item);
				}
			}

			JsonArray dropData = JSONHelper.Get(_data, "dr", (JsonArray) null);

			// Drops are replaced only when "dr" is present; otherwise any drops already in memory
			// are kept.
			if (dropData != null) {
				if (drop == null)
					drop = new List<EntityDrop>();
				else
					drop.Clear();

				foreach (JsonObject it in dropData) {
					drop.Add(new EntityDrop(it));
				}
			}

			// A missing "s" means the basic slot count, and any saved value is clamped to
			// [queueSlotsBasic, queueSlotsMax].
			queueSlots = (byte) Mathf.Clamp(JSONHelper.Get(_data, "s", Settings.queueSlotsBasic), Settings.queueSlotsBasic, Settings.queueSlotsMax);
		}

		/// <summary>
		/// Only the next slot can be priced. With basic 2 and 3 current slots, slot 4 costs (4 − 2)
		/// × 10 = 20 gems, and any other number returns -1.
		/// </summary>
		public int SlotPrice(int _slotNumber) {
			if (_slotNumber > Settings.queueSlotsMax || _slotNumber != queueSlots + 1)
				return -1;

			return (_slotNumber - Settings.queueSlotsBasic) * 10;
		}

		public bool SlotPurchase() {
			int price = SlotPrice(queueSlots + 1);
			// A price of zero or less, including the -1 for an unavailable slot, refuses the
			// purchase.
			if (price <= 0) return false;

			PlayerItems Items = Entity.Player.Items;

			if (Items.RemoveItem(Items.Gems, price, Entity.ViewObject ? Entity.ViewObject.gameObject : null, StatisticTag.NONE)) {
				queueSlots++;
				OnQueueUpdate.Execute();
				return true;
			}

			return false;
		}
	}

	/// <summary>
	/// A production item with an absolute ending time on Clocks.time.
	/// </summary>
	public sealed class EntityJob : EntityProduction {
		public long endingTime;

		public EntityJob(long _endingTime) {
			endingTime = _endingTime;
			// Length is the duration measured from now, fixed when the job is constructed.
			Length = (int) (_endingTime - Clocks.time);
		}

		public EntityJob(ItemCraftData _item, long _endingTime) : this(_endingTime) {
			AsItem = _item.Item.Data;
			ID = AsItem.id;
			Count = (int) _item.Item.Count;
		}

		public EntityJob(int _id, int _count, long _endingTime) : this(_endingTime) {
			ID = _id;
			Count = _count;

			AsItem = ItemDatabase.instance[_id];
		}

		public EntityJob(JsonObject _data) {
			Deserialize(_data);
		}

		public int Length { get; private set; }

		public int Timer {
			// Seconds left; this goes negative once the ending time has passed.
			get { return (int) (endingTime - Clocks.time); }
		}

		public bool CheckJobDone() {
			if (IsDone()) {
				OnJobDone();
				return true;
			}

			return false;
		}

		private bool IsDone() {
			return Clocks.time >= endingTime;
		}

		private void OnJobDone() {
		}

		public override JsonObject Serialize() {
			JsonObject data = base.Serialize();

			data.Add("t", endingTime);
			data.Add("l", Length);

			return data;
		}

		public override void Deserialize(JsonObject _data) {
			base.Deserialize(_data);

			// A missing "t" defaults to the current time, so the job counts as done at its next
			// check; a missing "l" gives -1.
			endingTime = JSONHelper.Get(_data, "t", Clocks.time);
			Length = JSONHelper.Get(_data, "l", -1);
		}
	}

	/// <summary>
	/// A finished product awaiting collection; the copy constructors take ID, item and count from a
	/// job or recipe.
	/// </summary>
	public sealed class EntityDrop : EntityProduction {
		public EntityDrop(ItemCraftData _drop) : base(_drop) { }
		public EntityDrop(EntityProduction _drop) : base(_drop) { }
		public EntityDrop(EntityDrop _drop, int _count) : base(_drop) { Count = _count; }
		public EntityDrop(JsonObject _data) { Deserialize(_data); }
	}

	public class EntityProduction : ISerializable<JsonObject> {
		public ItemData AsItem;
		public int Count;
		public int ID = -1;

		public EntityProduction() {
		}

		public EntityProduction(EntityProduction _drop) {
			ID = _drop.ID;
			AsItem = _drop.AsItem;
			Count = _drop.Count;
		}

		public EntityProduction(ItemCraftData _data) {
			AsItem = _data.Item.Data;
			ID = AsItem.id;
			Count = (int) _data.Item.Count;
		}

		public virtual JsonObject Serialize() {
			JsonObject data = new JsonObject();

			data.Add("i", ID);
			// A count of zero or less is omitted, and Deserialize reads it back as 0.
			if (Count > 0) data.Add("c", Count);

			return data;
		}

		public virtual void Deserialize(JsonObject _data) {
			ID = JSONHelper.Get(_data, "i", -1);
			Count = JSONHelper.Get(_data, "c", 0);
			// AsItem is resolved from the item database by the saved ID.
			AsItem = ItemDatabase.instance[ID];
		}

		/// <summary>
		/// Lets a production convert to an Item of the same data and count.
		/// </summary>
		public static implicit operator Item(EntityProduction _prod) {
			return new Item(_prod.AsItem, _prod.Count);
		}
	}

	/// <summary>
	/// Extension helpers that find another entity whose queue is busy or idle, for moving between
	/// producers.
	/// </summary>
	static class _ComponentJobQueueDataHelper {
		[CanBeNull]
		public static EntityBase GetNextByCategory(this EntityBase _entity, bool _mustHaveJob) {
			List<EntityBase> entities = _entity.Player.Entities.GetEntities(_entity.EntityData.Category);

			// The calling entity is removed so it can never return itself.
			entities.Remove(_entity);

			return GetNext(entities, _mustHaveJob);
		}

		[CanBeNull]
		public static EntityBase GetNextByCategory(this EntityBase _entity, bool _mustHaveJob, int productId) {
			// Builders are searched among all builders, regardless of category, and the product ID
			// is ignored for them.
			if (_entity is EntityBuilder) {
				var builders = _entity.Player.Entities.GetEntities<EntityBuilder>();

				builders.Remove((EntityBuilder) _entity);

				return GetNext(builders, _mustHaveJob);
			}

			var prod = ItemDatabase.instance[productId];

			// An unknown product ID gives no result. Otherwise the candidates are narrowed to
			// entities matching the product's tag mask.
			if (prod == null)
				return null;

			int mask = prod.TagMask;

			List<EntityBase> entities = _entity.Player.Entities.GetEntities(_entity.EntityData.Category, mask);

			entities.Remove(_entity);
			return GetNext(entities, _mustHaveJob, productId);
		}

		[CanBeNull]
		public static EntityBase GetNextByKind(this EntityBase _entity, bool _mustHaveJob) {
			List<EntityBase> entities = _entity.Player.Entities.GetEntities(_entity.EntityData);

			entities.Remove(_entity);

			return GetNext(entities, _mustHaveJob);
		}

		[CanBeNull]
		static EntityBase GetNext(List<EntityBase> _list, bool _mustHaveJob) {
			foreach (EntityBase entity in _list) {
				ComponentJobQueueData _entity = entity.GetData<ComponentJobQueueData>();

				if (_entity != null && _entity.GotJob() == _mustHaveJob)
					return entity;
			}

			return null;
		}

		[CanBeNull]
		static EntityBase GetNext(List<EntityBuilder> _list, bool _mustHaveJob) {
			foreach (EntityBuilder entity in _list) {
				ComponentJobQueueData _entity = (ComponentJobQueueData) entity.GetData<ComponentJobQueueData>();

				if (_entity != null && _entity.GotJob() == _mustHaveJob)
					return entity;
			}

			return null;
		}

		/// <summary>
		/// Prefers an entity whose current job makes productId; otherwise picks the entity with the
		/// smallest product ID above it, and failing that the smallest ID below it. With
		/// _mustHaveJob false the first idle entity is returned.
		/// </summary>
		[CanBeNull]
		static EntityBase GetNext(List<EntityBase> _list, bool _mustHaveJob, int productId) {
			SortedDictionary<int, EntityBase> presetEntites = new SortedDictionary<int, EntityBase>();

			EntityBase orderedEntity = null;

			foreach (EntityBase entity in _list) {
				ComponentJobQueueData _entity = entity.GetData<ComponentJobQueueData>();

				if (_entity != null && _entity.GotJob() == _mustHaveJob) {
					if (!_mustHaveJob)
						return entity;
					if (_entity.GetCurrentJob().ID == productId) {
						return entity;
					} else {
						// Only the first entity found for each current-job ID is kept.
						if (!presetEntites.ContainsKey(_entity.GetCurrentJob().ID))
							presetEntites.Add(_entity.GetCurrentJob().ID, entity);
					}
				}
			}

			int fistKey = productId;

			// The keys ascend, so the first key above productId is the nearest one. For productId
			// 5 with keys 2, 3 and 7, the result is the entity on 7; with only 2 and 3 it is the
			// entity on 2.
			foreach (KeyValuePair<int, EntityBase> it in presetEntites) {
				if (it.Key > productId)
					return it.Value;

				if (it.Key < fistKey)
					fistKey = it.Key;
			}

			if (fistKey != productId)
				orderedEntity = presetEntites[fistKey];

			return orderedEntity;
		}
	}
}
