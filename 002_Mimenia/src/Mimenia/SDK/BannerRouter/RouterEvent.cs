/*
 * Events that the banner router can raise.
 */
namespace Mimenia.SDK.BannerRouter
{
	public enum RouterEvent
	{
		SHOWB
	}
}
