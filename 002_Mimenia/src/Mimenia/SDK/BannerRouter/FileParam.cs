/*
 * Parameters that a banner router file can carry.
 */
namespace Mimenia.SDK.BannerRouter
{
	public enum FileParam
	{
		PERCENT
	}
}
