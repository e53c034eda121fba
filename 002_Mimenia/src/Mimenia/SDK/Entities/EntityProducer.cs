/*
 * Production building entity. Its job queue events drive animator states and the static OnStart
 * and OnReady events. A job starts from a recipe, paid from inventory or else through Payment.
 * Collecting claims finished drops, scaled by coin and goods bonuses from neighbouring decorations
 * and the fence. Item effects are held back during the claim and released after a short pause from
 * the building's bubble.
 */
#region using

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK.Fences;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using JetBrains.Annotations;
using UnityEngine;

#endregion

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// The static events fire for every producer, passing the instance.
	/// </summary>
	[RequireComponent(typeof (ComponentJobQueue))]
	public abstract class EntityProducer : EntityBase
	{
		#region delegates

		public static event Func<EntityProducer, bool> OnTryCollect;
		public static event Action<EntityProducer> OnReady;
		public static event Action<EntityProducer> OnCollect;
		public static event Action<EntityProducer> OnIdle;
		public static event Action<EntityProducer> OnStart;

		#endregion

		public ComponentJobQueueData jobs { get; protected set; }
		protected ComponentMapObjectData map;

		protected override void Init()
		{
			base.Init();
			jobs = GetData<ComponentJobQueueData>();
			map = GetData<ComponentMapObjectData>();
			ComponentAnimatorData anim = GetData<ComponentAnimatorData>();
			if (anim != null)
			{
				// "start" plays on each job start, but "end" only once the queue holds no further
				// job.
				jobs.OnProduceBegin += (_data, _job) => anim.SwitchToState("start");
				jobs.OnProduceFinish += (_data, _job) =>
				{
					if (!_data.GotJob())
					{
						anim.SwitchToState("end");
					}
				};
			}
			jobs.OnProduceBegin += (_data, _job) => OnStart.Execute(this);
			jobs.OnProduceFinish += (_data, _job) => OnReady.Execute(this);
			map.OnSelectFirst += OnTap;
		}

		// The tap on the owner's producer opens the produce window over it.
		bool OnTap(bool _isMine)
		{
			return _isMine && GUI.WindowBase.Open<UIProduceInterface>(this) != null;
		}

		protected override void OnViewEnable()
		{
			// Announces current state whenever the view is enabled: a held drop raises OnReady, an
			// empty queue OnIdle, and a working producer neither.
			if(IsReady())
			{
				OnReady.Execute(this);
			}
			if(IsIdle())
			{
				OnIdle.Execute(this);
			}
		}


		void JobsOnOnProduceBegin(ComponentJobQueueData componentJobQueueData, EntityJob entityJob)
		{
			StartDisney();
		}

		void JobsOnOnProduceFinish(ComponentJobQueueData componentJobQueueData, EntityJob entityJob)
		{
			map.StopDisney();
		}
		
		void StartDisney()
		{
			// Only runs while the festival multiplier is above 1 and a job is current.
			if (CBQuestManager.currentFestivalMultiplier > 1 && jobs.GetCurrentJob() != null)
			{
				map.StartDisney();
			}
		}
		
		void CBQuestManager_OnFestivalEnd()
		{
			map.StopDisney();
		}

		public void StartJob(ItemCraftData _recipe)
		{
			// Only an idle producer, with neither job nor drop, can start; a null recipe is logged
			// and ignored.
			if (!IsIdle())
			{
				return;
			}
			if (_recipe == null)
			{
				Debug.LogError("Reciece is null for " + EntityData);
				return;
			}
			StatisticTag tag = Statistics.GetTagForCat(StatisticTag.RUN, EntityData.Category);
			// When the inventory cannot cover the components, Payment handles the cost and the job
			// is queued in its callback.
			if (!Player.Items.RemoveItems(_recipe.Components, ViewGameObject, tag))
			{
				Payment.Pay(_recipe.Components, tag, () =>
				{
					jobs.AddJob(_recipe);
					OnStart.Execute(this);
				});
				return;
			}
			map.Pump();
			jobs.AddJob(_recipe);
		}

		public void StartJob()
		{
			ItemCraftData recipe = null;
			// Uses the first recipe; an empty list passes null and so only logs an error.
			if (jobs.Settings.RecipeList.Count > 0)
			{
				recipe = jobs.Settings.RecipeList[0];
			}
			StartJob(recipe);
		}

		public void StartJob(ItemData _item)
		{
			ItemCraftData recipe = _item.GetRecipe(EntityData);
			StartJob(recipe);
		}

		public bool IsReady()
		{
			return jobs.GotDrop();
		}

		public bool IsIdle()
		{
			// IsReady and IsWorking can both be true, while idle excludes both.
			return !jobs.GotJob() && !jobs.GotDrop();
		}

		public bool IsWorking()
		{
			return jobs.GotJob();
		}

		[NotNull]
		public EntityDrop[] GetDrop()
		{
			return jobs.GetDrop();
		}

		[CanBeNull]
		public Dictionary<ItemData, float> GetBonusKoef()
		{
			// Returns null when there is no map object.
			if (map == null || map.mapObject == null)
			{
				return null;
			}
			// Both multipliers start at 1 and add each neighbouring decoration's bonus:
			// decorations with CoinBonus 0.1 and 0.2 give 1.3 before the fence adds its share.
			float coinKoof = 1.0f;
			float goodsKoof = 1.0f;
			foreach (Pathfinding.GraphNode node in map.mapObject.BonusNodes)
			{
				if (node.mapObject == null)
				{
					continue;
				}
				EntityDecoration entity = node.mapObject.data.Entity as EntityDecoration;
				if (entity == null)
				{
					continue;
				}
				coinKoof += entity.CoinBonus;
				goodsKoof += entity.GoodsBonus;
			}

			// Adding backyards fence effect
			coinKoof += HouseFenceBuilder.Instance.GetCoinBonus(map.mapObject.data.Entity.ID);

			var dict = new Dictionary<ItemData, float>
			{
				{Player.Items.Coins.Data, coinKoof},
				{Player.Items.Goods.Data, goodsKoof}
			};
			return dict;
		}

		public bool TryCollect()
		{
			if (!IsReady())
			{
				return false;
			}
			// OnTryCollect handlers can cancel the collection.
			bool result = OnTryCollect.Execute(this, Entities.Extensions.FuncMode.Any, true);
			if (!result)
			{
				return false;
			}
			// Item effects are held from here so the claim's rewards can be shown later from the
			// building.
			Player.Items.EffectDelayBegin();
			if (!jobs.ClaimDropAll(true, GetBonusKoef()))
			{
				// A failed claim closes the delay and shows any held effects at once.
				Player.Items.EffectDelayExecute(Player.Items.EffectDelayEnd());
				return false;
			}
			map.Pump();
			PlayerItems.EffectStack stack = Player.Items.EffectDelayEnd();
			// On success the held effects are handed to WaitAndDrop on the controller.
			Controller.StartCoroutine(WaitAndDrop(stack));
			OnCollect.Execute(this);
			OnIdle.Execute(this);
			return true;
		}

		protected virtual IEnumerator WaitAndDrop(PlayerItems.EffectStack stack)
		{
			// After 0.4 seconds each held effect is pointed at the bubble node, when a view
			// exists, and shown as a drop.
			yield return new WaitForSeconds(0.4f);
			foreach (PlayerItems.OnItemUpdateStack onItemUpdateStack in stack.Stack)
			{
				if (ViewObject != null)
				{
					onItemUpdateStack.Object = BubbleNode.gameObject;
				}
				onItemUpdateStack.Type = DisplayType.DropNoProject;
			}
			Player.Items.EffectDelayExecute(stack);
		}

		#region Nested type: BonusValue

		public struct BonusValue
		{
			public float CoinKoef;
			public float GoodsKoef;

			public BonusValue(float _coin, float _goods)
			{
				CoinKoef = _coin;
				GoodsKoef = _goods;
			}
		}

		#endregion
	}
}
