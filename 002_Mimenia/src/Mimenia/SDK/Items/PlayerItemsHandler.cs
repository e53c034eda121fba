/*
 * Handler that takes an item's id and a count.
 */
namespace Mimenia.SDK.Items
{
	public delegate void PlayerItemsHandler(int _id, int _count);
}
