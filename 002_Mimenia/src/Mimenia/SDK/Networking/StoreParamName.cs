/*
 * Names of store parameters: a user id and a UID.
 */
namespace Mimenia.SDK.Networking
{
	public enum StoreParamName
	{
		UserId,
		UID
	}
}
