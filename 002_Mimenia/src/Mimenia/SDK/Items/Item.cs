using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Items
{
	// An amount of one item: its id in ItemDatabase and a count. The + and - operators change the
	// item on the left and return it, so `item += 5` changes the item a list holds. Two items are
	// == when they have the same id, whatever their counts.
	[Serializable]
	public class Item
	{
		public int id = -1;

		[SerializeField]
		private ProtectedValue count;

		[NonSerialized]
		private ItemData data;

		public Item(int _id, int _count)
		{
			id = _id;
			count = _count;
		}

		// Count 1.
		public Item(int _id) : this(_id, 1)
		{
		}

		public Item(Item _item)
		{
			id = _item.id;
			count = (int)_item.count;
			data = _item.data;
		}

		// Reads what Serialize writes: "i" the id, "c" the count.
		public Item(JsonObject _data)
		{
			id = _data.Get("i", -1);
			count = _data.Get("c", 0);
		}

		// A null entry gives id -1 and no data.
		public Item(ItemData _data, int _count)
		{
			data = _data;
			id = _data != null ? _data.id : -1;
			count = _count;
		}

		public ProtectedValue Count
		{
			get { return count; }
			set { count = (int)value; }
		}

		// Looked up in ItemDatabase by id on first read; setting it also sets the id.
		public ItemData Data
		{
			get
			{
				if ((data == null || data.id != id) && id >= 0 && ItemDatabase.instance != null)
					data = ItemDatabase.instance[id];
				return data;
			}
			set
			{
				data = value;
				if (value != null)
					id = value.id;
			}
		}

		// The entry's name, or empty when the id has no data.
		public string name
		{
			get
			{
				var itemData = Data;
				return itemData != null ? itemData.name : string.Empty;
			}
		}

		public ItemCategory Category
		{
			get
			{
				var itemData = Data;
				return itemData != null ? itemData.Category : ItemCategory.None;
			}
		}

		// Weightless items (and ids with no data) take no room in the storage.
		public bool IsWeightless
		{
			get
			{
				var itemData = Data;
				return itemData == null || itemData.Weightless;
			}
		}

		// The room of the current player's storage; no limit without a player.
		public int maxCapacity
		{
			get
			{
				var player = Player.Current;
				if (player == null || player.Items == null)
					return int.MaxValue;
				return player.Items.Size;
			}
		}

		public Item Clone()
		{
			return new Item(this);
		}

		public JsonObject Serialize()
		{
			return new JsonObject { { "i", id }, { "c", (int)count } };
		}

		// Multiplies every count in place. Counts are rounded to the nearest whole number, or up
		// with _ceil; null entries are skipped.
		public static void BoostItems(List<Item> _items, float _multiplier, bool _ceil)
		{
			if (_items == null)
				return;

			foreach (var item in _items)
			{
				if (ReferenceEquals(item, null))
					continue;

				float boosted = (int)item.count * _multiplier;
				item.count = _ceil ? Mathf.CeilToInt(boosted) : Mathf.RoundToInt(boosted);
			}
		}

		public static Item operator +(Item _item, int _count)
		{
			if (ReferenceEquals(_item, null))
				return null;

			_item.count = (int)_item.count + _count;
			return _item;
		}

		public static Item operator -(Item _item, int _count)
		{
			if (ReferenceEquals(_item, null))
				return null;

			_item.count = (int)_item.count - _count;
			return _item;
		}

		// Adds the right item's count to the left item, whatever its id.
		public static Item operator +(Item _item, Item _other)
		{
			if (ReferenceEquals(_other, null))
				return _item;

			return _item + (int)_other.count;
		}

		public static bool operator ==(Item _a, Item _b)
		{
			if (ReferenceEquals(_a, _b))
				return true;
			if (ReferenceEquals(_a, null) || ReferenceEquals(_b, null))
				return false;
			return _a.id == _b.id;
		}

		public static bool operator !=(Item _a, Item _b)
		{
			return !(_a == _b);
		}

		public override bool Equals(object _other)
		{
			return _other is Item && this == (Item)_other;
		}

		public override int GetHashCode()
		{
			return id;
		}

		public override string ToString()
		{
			return name + " x " + count;
		}
	}
}
