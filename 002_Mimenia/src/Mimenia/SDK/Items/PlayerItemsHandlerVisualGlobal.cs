/*
 * The visual item handler, with the player passed as the first argument.
 */
using UnityEngine;

namespace Mimenia.SDK.Items
{
	public delegate void PlayerItemsHandlerVisualGlobal(Player _player, int _id, int _count, GameObject _object, DisplayType _type, bool _isFirstItem);
}
