/*
 * Server mode names; only the profile check is declared.
 */
namespace Mimenia.SDK.Networking
{
	public enum ServerModeName
	{
		CHECK_PROFILE
	}
}
