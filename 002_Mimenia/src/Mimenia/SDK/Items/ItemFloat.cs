using System;

namespace Mimenia.SDK.Items
{
	// An item with a fractional count: a rate, such as a reward per coin of a price, turned into
	// whole items by ItemHelper.Convert.
	[Serializable]
	public class ItemFloat
	{
		public ItemData Data;
		public float Count;
	}
}
