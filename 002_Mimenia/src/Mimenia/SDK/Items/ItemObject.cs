using Mimenia.SDK.Plugins;
using UnityEngine;

namespace Mimenia.SDK.Items
{
	// An item lying on the map for the player to pick up (a tutorial drop, or an item the player
	// could no longer get otherwise). It shows the item's icon; a tap puts the item in the current
	// player's storage and removes it from the map, or offers a bigger storage when it does not fit.
	public class ItemObject : MonoBehaviour, IClickable
	{
		public Item Item { get; private set; }

		public static ItemObject Create(Item _item, Vector3 _position)
		{
			var go = new GameObject("ItemObject" + (_item != null && _item.Data != null ? " " + _item.Data.name : string.Empty));
			go.layer = LayersManager.clickableLayer;
			go.transform.position = _position;

			var renderer = go.AddComponent<SpriteRenderer>();
			if (_item != null && _item.Data != null)
				renderer.sprite = _item.Data.icon;
			go.AddComponent<BoxCollider>();

			var result = go.AddComponent<ItemObject>();
			result.Item = _item != null ? new Item(_item) : null;
			return result;
		}

		#region IClickable implementation

		public void OnTap()
		{
			if (Item == null)
			{
				Destroy(gameObject);
				return;
			}

			var player = Player.Current;
			if (player == null || player.Items == null)
				return;

			if (!player.Items.AddItem(Item, gameObject, StatisticTag.HARVEST))
			{
				UIExtendStorageInterface.Show();
				return;
			}

			Item = null;
			Destroy(gameObject);
		}

		#endregion
	}
}
