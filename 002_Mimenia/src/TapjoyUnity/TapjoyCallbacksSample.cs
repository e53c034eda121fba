/*
 * Runtime callbacks that answer the user id request with an empty string.
 */
namespace TapjoyUnity
{
	public class TapjoyCallbacksSample : TapjoyRuntimeCallbacks
	{
		public TapjoyCallbacksSample()
		{
		}

		public override string GetFyberUserId()
		{
			return string.Empty;
		}
	}
}
