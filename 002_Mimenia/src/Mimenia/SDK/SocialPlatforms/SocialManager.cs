using System;
using UnityEngine;

namespace Mimenia.SDK.SocialPlatforms
{
	// The social sign-in. Nobody is signed in until SignIn is called: player and id stay null.
	public class SocialManager : MonoBehaviour
	{
		[Serializable]
		public class SocialData
		{
			public string id;
			public string name;
			public string email;

			public SocialData()
			{
			}

			public SocialData(string _id, string _name, string _email = null)
			{
				id = _id;
				name = _name;
				email = _email;
			}
		}

		// Raised with true after a sign-in, with false after a sign-out.
		public static event Action<bool> OnLogin;

		// The signed-in player, or null.
		public static SocialData player { get; private set; }

		public static string id
		{
			get { return player != null ? player.id : null; }
		}

		public static void SignIn(SocialData _player)
		{
			player = _player;
			if (OnLogin != null)
				OnLogin(player != null);
		}

		public static void SignOut()
		{
			player = null;
			if (OnLogin != null)
				OnLogin(false);
		}
	}
}
