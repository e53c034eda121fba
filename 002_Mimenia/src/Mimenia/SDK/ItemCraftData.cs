/*
 * Describes a recipe: the output item and count, the time, the component items and the level. When
 * UseDefault is set, the fields are refreshed from the output item's own recipe before Unity
 * serializes them. Copying always creates new Item instances, so edits do not affect the source.
 */
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK {
	[Serializable]
	public class ItemCraftData : ISerializationCallbackReceiver {
		public Item Item = new Item(0, 1);
		public int Time;
		public List<Item> Components = new List<Item>();

		public int Level = 1;

		public ItemCraftData() {
		}

		public ItemCraftData(ItemCraftData _data) {
			CopyFrom(_data);
		}

		public ItemCraftData(ItemData _item) {
			CopyFrom(_item);
		}

		[SerializeField]
		bool useDefault = false;

		public bool UseDefault {
			get { return useDefault; }
			set {
				// Turning UseDefault off copies the default recipe one last time, so the fields
				// start from it for editing.
				if (useDefault && !value) {
					CopyFrom(Item);
				}

				useDefault = value;
			}
		}

		public void CopyFrom(Item _data) {
			if (_data != null)
				CopyFrom(_data.Data);
		}

		public void CopyFrom(ItemData _data) {
			if (_data != null && _data.Recipe != null) {
				CopyFrom(_data.Recipe);
			}
		}

		public void CopyFrom(ItemCraftData _data) {
			// Copying from itself would replace Components before reading them, so it is skipped.
			if (_data == this)
				return;

			Item = new Item(_data.Item);
			Time = _data.Time;
			Level = _data.Level;
			Components = new List<Item>(_data.Components.Count);

			foreach (Item comp in _data.Components) {
				Components.Add(new Item(comp));
			}
		}

		public void Refresh() {
			if (UseDefault)
				CopyFrom(Item);
		}

		public void OnBeforeSerialize() {
			Refresh();
		}

		public void OnAfterDeserialize() {
		}
	}
}
