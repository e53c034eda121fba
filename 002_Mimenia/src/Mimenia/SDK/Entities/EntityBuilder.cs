/*
 * A construction-site entity that stands in for the entity being built. It holds the target
 * EntityData, runs the build time as a job, and on the owner's tap replaces itself with the real
 * entity. CreateStatic makes the site from the database's builder entry and SetEntity sizes it on
 * the map to the target. Confirm then starts the timer, or finishes at once. Until it is confirmed
 * the site is temporary. When the job ends, BuildTimerComplete marks the site complete, and Build
 * destroys it and creates the target at the same spot, restoring packed JSON when the site carried
 * a saved entity.
 */
using System;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	[RequireComponent(typeof(ComponentJobQueue)), RequireComponent(typeof(ComponentMapObject))]
	public class EntityBuilder : EntityBase
	{
		public static event Action<EntityBuilder, bool> OnGlobalConfirm;
		public static event Action<EntityBase, bool> OnGlobalBuilt;

		private EntityData entity;
		private JsonObject packedData;
		private JsonObject lastSerialized;
		private ComponentJobQueueData jobs;
		private ComponentMapObjectData map;

		// What is not yet placed and paid is temporary: the profile does not save it.
		public bool IsConfirmed
		{
			get { return !IsTemporary; }
			private set { IsTemporary = !value; }
		}
		public bool IsComplete { get; private set; }

		public EntityData Entity
		{
			get { return entity; }
		}

		public override EntityData EntityData
		{
			get { return entity != null ? entity : base.EntityData; }
		}

		public static EntityData BuilderData
		{
			get
			{
				// The first entry whose behaviour is EntityBuilder; null when the database has
				// none.
				foreach (DatabaseEntry entry in EntityDatabase.instance.GetByBehaviour<EntityBuilder>())
					return (EntityData)entry;
				return null;
			}
		}

		public static EntityBuilder CreateStatic(EntityData _entity, Vector3 _position, bool _confirm)
		{
			EntityData builderData = BuilderData;
			if (_entity == null || builderData == null)
			{
				Debug.LogError("No builder entry in the entity database, cannot build " + (_entity != null ? _entity.name : "null"));
				return null;
			}

			EntityBuilder builder = (EntityBuilder)Create(builderData, _position);
			builder.SetEntity(_entity);

			if (_confirm)
				builder.Confirm();

			return builder;
		}

		protected override void Init()
		{
			base.Init();
			IsConfirmed = false;
			jobs = GetData<ComponentJobQueueData>();
			map = GetData<ComponentMapObjectData>();

			if (jobs != null)
				jobs.OnProduceFinish += (_data, _job) => BuildTimerComplete();
			if (map != null)
				map.OnSelectFirst += OnTap;
		}

		private void SetEntity(EntityData _entity)
		{
			entity = _entity;
			if (map != null)
			{
				// When no size is known for the target, the site keeps its own map size.
				Vector3? size = ComponentMapObject.GetSize(_entity);
				if (size != null)
					map.MapSize = size.Value;
			}
		}

		public void Confirm()
		{
			// A repeated call returns here, so the build job is never queued twice.
			if (IsConfirmed)
				return;

			IsConfirmed = true;
			// A fence paid for by a house is drawn by the fence builder, and the builder goes.
			bool handed = entity.Category == EntityCategory.Fence && Map.instance.HandFence(map.mapObject);
			// A build time of 0 or less, or no job queue, completes the site at once.
			int time = entity.BuildTime();
			if (time > 0 && jobs != null)
				jobs.AddJob(time);
			else
				BuildTimerComplete();

			if (OnGlobalConfirm != null)
				OnGlobalConfirm(this, true);
			// Destroyed only after OnGlobalConfirm has been raised for this site.
			if (handed)
				Destroy();
		}

		public void BuildTimerComplete()
		{
			IsConfirmed = true;
			IsComplete = true;
			if (jobs != null)
				jobs.ClearJobs();
			StateChange(EntityState.Enabled);
		}

		private bool OnTap(bool _isMine)
		{
			// Only the owner's tap on a finished site builds; returning true marks the tap as
			// handled.
			if (!_isMine || !IsComplete)
				return false;

			Build(true);
			return true;
		}

		public EntityBase Build(bool _timed)
		{
			if (!IsComplete)
				return null;

			Vector3 position = ViewObjectWorldPosition;
			EntitiesController controller = Controller;
			EntityData data = entity;
			JsonObject json = packedData;
			// JSONData is used only when it is not the data this builder last wrote itself, so
			// only an entity's packed data is carried over.
			if (json == null && JSONData != null && JSONData != lastSerialized)
				json = JSONData;

			Destroy(false, true);

			EntityBase result = Create(data, position, null, controller);
			if (result == null)
				return null;

			if (json != null)
			{
				// The saved data takes the new entity's ID, so the old ID stored in it does not
				// carry over.
				json["eId"] = result.ID;
				result.Deserialize(json);
			}
			result.ViewObjectCreate();
			// A new building pays its experience; a packed one was paid when it was built.
			if (json == null)
				result.Player.Items.AddItem(ItemDatabase.instance.expId, data.BuildReward(), result.ViewGameObject, StatisticTag.SHOP, ProcessMethod.Experience);

			if (OnGlobalBuilt != null)
				OnGlobalBuilt(result, _timed);
			return result;
		}

		public override JsonObject Serialize()
		{
			// The same rule as in Build: foreign JSONData is kept as packed data so it is saved
			// under "pk".
			if (packedData == null && JSONData != null && JSONData != lastSerialized)
				packedData = JSONData;

			JsonObject data = base.Serialize();
			// base.EntityData is the builder's own entry, because the override of EntityData
			// returns the target.
			data["sId"] = base.EntityData.id;
			data["tg"] = entity != null ? entity.id : -1;
			data["cf"] = IsConfirmed;
			data["cp"] = IsComplete;
			if (packedData != null)
				data["pk"] = packedData;
			lastSerialized = data;
			return data;
		}

		public override void Deserialize(JsonObject _data)
		{
			base.Deserialize(_data);
			EntityData target = EntityDatabase.instance[JSONHelper.Get(_data, "tg", -1)];
			if (target != null)
				SetEntity(target);
			IsConfirmed = JSONHelper.Get(_data, "cf", false);
			IsComplete = JSONHelper.Get(_data, "cp", false);
			packedData = JSONHelper.Get(_data, "pk", (JsonObject)null);
			// Recording the loaded data keeps Build and Serialize from taking it for packed data.
			lastSerialized = _data;
		}
	}
}
