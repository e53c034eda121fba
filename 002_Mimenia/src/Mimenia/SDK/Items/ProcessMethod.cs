/*
 * Ways an item change can be handled; UIAwardForTheReturn passes NoCheck.
 */
namespace Mimenia.SDK.Items
{
	public enum ProcessMethod
	{
		Truncate,
		Reject,
		NoCheck,
		Normal,
		Experience,
		Discard,
		Forced,
		Ignore
	}
}
