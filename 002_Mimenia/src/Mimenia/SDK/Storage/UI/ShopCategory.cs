using System;
using Mimenia.SDK.Entities;
using UnityEngine;

namespace Mimenia.SDK.Storage.UI
{
	// A tab of the shop: its name and icon, the entity categories it lists and its sub-categories.
	[Serializable]
	public class ShopCategory
	{
		public string name;
		public Sprite icon;
		public EntityCategory[] Category = new EntityCategory[0];
		public ShopSubCategory[] SubCategories = new ShopSubCategory[0];
	}
}
