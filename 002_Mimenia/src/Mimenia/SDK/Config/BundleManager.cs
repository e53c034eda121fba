namespace Mimenia.SDK.Config
{
	// The build's settings. platform is the platform this bundle was built for; the objects of
	// plug-ins (Plugin) stay only where their mask shares a bit with it. No device platform is
	// named for the .NET build, so it holds none and the start may set it.
	public static class BundleManager
	{
		public static PlatformTypes platform;
	}
}
