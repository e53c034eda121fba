using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
	// A tile of the shop's and the storage's lists: it shows one entity or item, with its count
	// when it comes from storage.
	public class ShopItem : GUIItem, IPooledScrollPanelItem
	{
		// What a tile shows: a database entry.
		public abstract class InfoBase
		{
			public DatabaseEntry Data;
		}

		public class Info : InfoBase
		{
			// The entry is listed from the storage rather than for sale.
			public bool FromStorage;

			// The count held, for items of the storage.
			public int Count;

			public Info(EntityData _entity)
			{
				Data = _entity;
			}

			public Info(ItemData _item)
			{
				Data = _item;
			}
		}

		// The entity bought last from the shop; the shop clears it when it opens.
		public static EntityData lastBought;

		[SerializeField]
		private Image icon;

		[SerializeField]
		private Text nameText;

		[SerializeField]
		private Text countText;

		private object entry;

		// The entry on show: an Info.
		public object Entry
		{
			get { return entry; }
		}

		public void Set(object _info, int _index)
		{
			entry = _info;
			index = _index;
			var info = _info as Info;
			if (info == null || info.Data == null)
			{
				return;
			}
			if (nameText != null)
			{
				nameText.text = info.Data.name.Localize();
			}
			if (icon != null)
			{
				icon.sprite = info.Data.icon;
			}
			if (countText != null)
			{
				countText.gameObject.SetActive(info.FromStorage && info.Count > 0);
				countText.text = info.Count.ToString();
			}
			var button = GetComponent<Button>();
			if (button != null)
			{
				button.onClick.RemoveAllListeners();
				button.onClick.AddListener(Click);
			}
		}

		// An entity for sale is bought when the code allows it: it is placed at the view's centre and
		// dragged; confirming the place pays for it and starts the building, cancelling removes it.
		// One from the storage is placed the same way and leaves the storage when its place is
		// confirmed.
		private void Click()
		{
			var info = entry as Info;
			// Goods picked in the storage while a festival box is loaded go to that box.
			if (info != null && info.Data is ItemData && UIStorage.IsLoadItems)
			{
				UILoadGoods.Show(new Item(info.Data.id, info.Count));
				return;
			}
			var data = info != null ? info.Data as EntityData : null;
			if (data == null)
			{
				return;
			}
			if (!info.FromStorage)
			{
				EntityData.CanBuyInfo canBuy = data.Buyable();
				if (canBuy.Type != EntityData.CanBuyResult.Success)
				{
					if (canBuy.Type.CheckFlag(EntityData.CanBuyResult.FailInsufficientLevel))
					{
						SoaringText.instance.Init(data.MinLevel(), 1f);
					}
					// Short of people: the need-people message over the shop, for the limit (Population's
					// refusal) or for the people a building needs.
					else if (canBuy.Message == "FailPopulationLimit" || canBuy.Type.CheckFlag(EntityData.CanBuyResult.FailPoplulationLimit))
					{
						NeedPeopleMessages.Instance.Show(canBuy.Message == "FailPopulationLimit");
					}
					else
					{
						SoaringText.instance.Init(Language.Get(canBuy.Message));
					}
					return;
				}
				lastBought = data;
			}
			GetComponentInParent<WindowBase>().Close(false);
			Vector3 centre = GameCamera.instance.GetPivot();
			// Roads and paths are paid by the tile: their builder starts the edit where it is put.
			if (data.Category == EntityCategory.Road)
			{
				EntityBase.Create(data, centre);
				return;
			}
			if (info.FromStorage)
			{
				EntityBase stored = EntityBase.Create(data, centre);
				stored.ViewObjectCreate();
				stored.GetData<ComponentMapObjectData>().mapObject.StartDrag(
					() => Player.Current.Entities.RemoveEntityFromStorage(data),
					() => stored.Destroy());
				return;
			}
			EntityBuilder builder = EntityBuilder.CreateStatic(data, centre, false);
			builder.ViewObjectCreate();
			builder.GetData<ComponentMapObjectData>().mapObject.StartDrag(
				() => Payment.Pay(data.Price(), StatisticTag.SHOP, builder.Confirm, () => builder.Destroy()),
				() => builder.Destroy());
		}
	}
}
