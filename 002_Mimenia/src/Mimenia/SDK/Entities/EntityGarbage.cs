/*
 * Garbage the player clears: the item it costs is the first component of the first recipe in its
 * job queue settings. Collect takes one of that item unless _paid is set, pumps the map object,
 * raises OnGlobalCollect and destroys the entity.
 */
using System;
using Mimenia.SDK.Plugins;

namespace Mimenia.SDK.Entities
{
	public class EntityGarbage : EntityBase
	{
		public static event Action<EntityGarbage> OnGlobalCollect;

		protected ComponentAnimatorData anims;
		protected ComponentMapObjectData garbageMap;

		public ItemData ItemRequired
		{
			get
			{
				ComponentJobQueueSettings settings = EntityData.GetSettings<ComponentJobQueueSettings>();
				// No settings, no recipe, or a recipe without components means Collect is free.
				if (settings == null || settings.RecipeList.Count == 0)
					return null;

				ItemCraftData recipe = settings.RecipeList[0];
				return recipe.Components.Count > 0 ? recipe.Components[0].Data : null;
			}
		}

		protected override void Init()
		{
			base.Init();
			anims = GetData<ComponentAnimatorData>();
			if (anims == null)
				anims = new ComponentAnimatorData();
			garbageMap = GetData<ComponentMapObjectData>();
			// A tap on the owner's garbage opens the window that offers its tool.
			garbageMap.OnSelectFirst += _isMine =>
			{
				if (_isMine && EntityData.Category == EntityCategory.Garbage)
					UIGarbageInterface.Show(this);
				return _isMine;
			};
		}

		public bool Collect(bool _paid = false)
		{
			ItemData required = ItemRequired;
			if (!_paid && required != null)
			{
				// If the item can't be taken, the garbage stays and Collect returns false.
				if (!Player.Items.RemoveItem(required, 1, ViewGameObject, StatisticTag.GarbageClick))
					return false;
			}

			if (garbageMap != null)
				garbageMap.Pump();
			if (OnGlobalCollect != null)
				OnGlobalCollect(this);
			Destroy();
			return true;
		}
	}
}
