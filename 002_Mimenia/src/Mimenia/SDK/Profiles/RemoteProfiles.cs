using System.Collections;
using Mimenia.SDK.Networking;

namespace Mimenia.SDK.Profiles
{
	// Other players' profiles on the profile server.
	public static class RemoteProfiles
	{
		// Asks the server for one player's profile; Found after Run when the server gave it (it is
		// then cached by ServerDataTransfer under the uid).
		public class Check
		{
			public readonly string UserId;

			public bool Found { get; private set; }

			public Check(string _userId)
			{
				UserId = _userId;
			}

			public IEnumerator Run()
			{
				Found = false;
				yield return ServerDataTransfer.getDataFromServer(UserId);
				Found = ServerDataTransfer.lastUID == UserId;
			}
		}
	}
}
