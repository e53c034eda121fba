namespace Mimenia.SDK.Networking
{
	// The request codes as ints, cast to ServerModeName when sent.
	public static class ServerMode
	{
		public const int CHECK_PROFILE = (int)ServerModeName.CHECK_PROFILE;
	}
}
