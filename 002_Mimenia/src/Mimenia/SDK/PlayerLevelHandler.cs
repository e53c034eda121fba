/*
 * Handler for a player level event; it takes no arguments.
 */
namespace Mimenia.SDK
{
	public delegate void PlayerLevelHandler();
}
