// Stand-in for the Tapjoy Unity plug-in's TapjoyRuntimeCallbacks: the base of the game's callbacks; it has no user id.
namespace TapjoyUnity
{
	public class TapjoyRuntimeCallbacks
	{
		public TapjoyRuntimeCallbacks()
		{
		}

		public virtual string GetFyberUserId()
		{
			return null;
		}
	}
}
