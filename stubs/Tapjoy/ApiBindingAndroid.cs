// Stand-in for the Tapjoy Unity plug-in's Android binding: there is no device here; Install only records that it was asked.
namespace TapjoyUnity.Internal
{
	public static class ApiBindingAndroid
	{
		public static bool Installed { get; private set; }

		public static void Install()
		{
			Installed = true;
		}
	}
}
