/*
 * Holds a producer's queue settings: its recipe list, the basic and maximum slot counts, and the
 * sprite shown for collecting. Recipe lookups search the list linearly by output item ID and
 * return the first match, or null.
 */
using Mimenia.SDK.Items;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Entities {
	public class ComponentJobQueueSettings : ComponentSettingsBase {
		[SettingCategoryGlobal] public EntityJobCategory CraftType;
		public List<ItemCraftData> RecipeList = new List<ItemCraftData>();

		public byte queueSlotsBasic;
		public byte queueSlotsMax;

		[SettingCategoryGlobal] public Sprite CustomCollector;

		public Sprite CollectorImage {
			// Falls back to the shared basket icon when no custom sprite is set.
			get { return CustomCollector != null ? CustomCollector : Icons.basket.GetSprite(); }
		}

		public ItemCraftData GetRecipe(int _itemId) {
			return RecipeList.Find(delegate(ItemCraftData t) {
				return t.Item.id == _itemId;
			});
		}

		public ItemCraftData GetRecipe(ItemData _item) {
			return GetRecipe(_item.id);
		}

		public bool GotRecipe(int _itemId) {
			return RecipeList.Find(delegate(ItemCraftData t) {
				return t.Item.id == _itemId;
			}) != null;
		}

		public bool GotRecipe(ItemData _item) {
			return GotRecipe(_item.id);
		}

		static bool receipe_open = true;
	}
}
