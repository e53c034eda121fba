// The version of the build, "Major.Minor", taken from the game assembly's version.
public static class CurrentBundle
{
	public static readonly string version = MakeVersion();

	private static string MakeVersion()
	{
		var assemblyVersion = typeof(CurrentBundle).Assembly.GetName().Version;
		return assemblyVersion != null ? assemblyVersion.Major + "." + assemblyVersion.Minor : "1.0";
	}
}
