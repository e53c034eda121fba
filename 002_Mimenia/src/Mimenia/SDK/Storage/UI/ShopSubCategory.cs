using System;
using UnityEngine;

namespace Mimenia.SDK.Storage.UI
{
	// A part of a shop tab: the ids of the entities it lists and its icon.
	[Serializable]
	public class ShopSubCategory
	{
		public int[] entetys = new int[0];
		public Sprite icon;
	}
}
