/*
 * How an item change is shown; it is passed along with visual item events.
 */
namespace Mimenia.SDK.Items
{
	public enum DisplayType
	{
		Normal,
		Hidden,
		Drop,
		DropNoProject,
		Special
	}
}
