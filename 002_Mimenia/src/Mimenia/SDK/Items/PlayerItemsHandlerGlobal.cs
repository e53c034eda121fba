/*
 * Like PlayerItemsHandler, but it is also told which player the change concerns.
 */
namespace Mimenia.SDK.Items
{
	public delegate void PlayerItemsHandlerGlobal(Player _player, int _id, int _count);
}
