/*
 * An entity repaired through its job queue, with the first recipe as the repair. A paid repair
 * queues that recipe, and the job's finish sets IsRepaired, which raises OnRepaired and
 * OnEntityRepaired once. Only a true flag is saved, under "rp".
 */
using System;
using Mimenia.SDK.Plugins;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	public class EntityRepairable : EntityBase, EntityDatabase.IUnlockable
	{
		public static event Action<EntityBase> OnEntityRepaired;

		public virtual event Action OnFinalClick;
		public event Action OnRepaired;

		protected bool isRepaired;

		public ComponentJobQueueData Job { get; protected set; }
		public ComponentMapObjectData Map { get; protected set; }
		public ItemCraftData RepairInfo { get; protected set; }
		public Area Area { get; protected set; }

		public bool IsRepaired
		{
			get { return isRepaired; }
			protected set
			{
				// Setting the same value does nothing, and only the change to true raises events.
				if (isRepaired == value)
					return;
				isRepaired = value;
				if (!value)
					return;
				if (OnRepaired != null)
					OnRepaired();
				if (OnEntityRepaired != null)
					OnEntityRepaired(this);
			}
		}

		public bool IsRepairing
		{
			// True while Job reports a job or a drop; while true, taps and TryRepair do nothing.
			get { return Job != null && (Job.GotJob() || Job.GotDrop()); }
		}

		protected override void Init()
		{
			base.Init();
			Job = GetData<ComponentJobQueueData>();
			Map = GetData<ComponentMapObjectData>();
			if (Job != null)
			{
				Job.OnProduceFinish += (_data, _job) => IsRepaired = true;
				if (Job.Settings.RecipeList.Count > 0)
					RepairInfo = Job.Settings.RecipeList[0];
			}
			if (Map != null)
				Map.OnSelectFirst += OnTap;
		}

		// The owner's tap pays the repair (a shortage is offered for gems) and starts it, once the
		// level allows; the pet joins its own tap (EntityPet).
		private bool OnTap(bool _isMine)
		{
			if (!_isMine || isRepaired || IsRepairing || RepairInfo == null)
				return false;
			if (Player.level < GetUnlockLevel())
				SoaringText.instance.Init(GetUnlockLevel(), 1f);
			else
				TryRepair(true);
			return true;
		}

		public int GetUnlockLevel()
		{
			// Takes the higher of the recipe level and the area level: recipe 4 in an area of
			// level 7 gives 7.
			int level = RepairInfo != null ? RepairInfo.Level : 0;
			if (Area != null)
				level = Mathf.Max(level, Area.Level);
			return level;
		}

		public bool TryRepair(bool _allowPayment)
		{
			if (RepairInfo == null || Job == null || IsRepairing || isRepaired)
				return false;

			// The player's own items are tried first; only a shortage goes to Payment, whose
			// callback starts the repair.
			if (Player.Items.RemoveItems(RepairInfo.Components, ViewGameObject, StatisticTag.RUN))
			{
				StartRepair();
				return true;
			}

			if (!_allowPayment)
				return false;

			Payment.Pay(RepairInfo.Components, StatisticTag.RUN, () => StartRepair());
			// True here means payment was offered, not that the repair has started.
			return true;
		}

		private void StartRepair()
		{
			if (Map != null)
				Map.Pump();
			Job.AddJob(RepairInfo);
		}

		public override JsonObject Serialize()
		{
			JsonObject data = base.Serialize();
			if (isRepaired)
				data["rp"] = true;
			return data;
		}

		public override void Deserialize(JsonObject _data)
		{
			base.Deserialize(_data);
			// Set on the field rather than through IsRepaired, so loading fires no repair events;
			// a missing key gives false.
			isRepaired = JSONHelper.Get(_data, "rp", false);
		}
	}
}
