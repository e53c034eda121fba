/*
 * Handler that takes an item name, a count and a statistics tag.
 */
using Mimenia.SDK.Plugins;

namespace Mimenia.SDK.Items
{
	public delegate void PlayerItemsHandlerStat(string _name, int _count, StatisticTag _tag);
}
