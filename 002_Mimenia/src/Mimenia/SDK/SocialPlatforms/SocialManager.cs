using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Profiles;
using Mimenia.SDK.Networking.Status;
using UnityEngine;

namespace Mimenia.SDK.SocialPlatforms
{
	// The social sign-in. Nobody is signed in until SignIn is called: player and id stay null.
	// Facebook is not here: a login asked through FacebookLogin signs in the user that the
	// MIMENIA_USER setting names ("id" or "id:name") with the friends MIMENIA_FRIENDS names
	// ("id:name,id:name"), and is refused when none is set. As Facebook keeps its session, a
	// later start with the same user set is signed in as it wakes. Invites and posts are only
	// recorded.
	public class SocialManager : MonoBehaviour
	{
		[Serializable]
		public class SocialData
		{
			public enum SaveStatus
			{
				Available,
				Unknown,
				Unavailable,
				WaitingForResponse
			}

			public delegate void ServerResponseHandler(SocialData _data, SaveStatus _status);

			public string id;
			public string name;
			public string email;

			// Whether this player has a profile on the server; Unknown until CheckSaves answers.
			[NonSerialized]
			public SaveStatus Status = SaveStatus.Unknown;

			public event ServerResponseHandler OnServerResponse;

			public SocialData()
			{
			}

			public SocialData(string _id, string _name, string _email = null)
			{
				id = _id;
				name = _name;
				email = _email;
			}

			// Asks the profile server for this player's profile. Without a server (or a
			// SocialManager in the scene to run the request) the answer is Unavailable at once.
			public void CheckSaves()
			{
				if (Status == SaveStatus.WaitingForResponse)
					return;

				if (!ServerStatus.Available || instance == null || string.IsNullOrEmpty(id))
				{
					Answer(SaveStatus.Unavailable);
					return;
				}

				Status = SaveStatus.WaitingForResponse;
				instance.StartCoroutine(CheckSavesRoutine());
			}

			private IEnumerator CheckSavesRoutine()
			{
				var check = new RemoteProfiles.Check(id);
				yield return check.Run();
				Answer(check.Found ? SaveStatus.Available : SaveStatus.Unavailable);
			}

			private void Answer(SaveStatus _status)
			{
				Status = _status;
				if (OnServerResponse != null)
					OnServerResponse(this, _status);
			}
		}

		public static SocialManager instance;

		// Raised with true after a sign-in, with false after a sign-out.
		public static event Action<bool> OnLogin;

		public static event Action<List<SocialData>> OnFriendsLoaded;

		// The signed-in player, or null.
		public static SocialData player { get; private set; }

		public static string id
		{
			get { return player != null ? player.id : null; }
		}

		public static bool facebookLoggedIn
		{
			get { return player != null; }
		}

		// The signed-in player's friends; empty until FriendsLoaded.
		public static List<SocialData> friends = new List<SocialData>();

		// What was asked of Facebook and not answered: invites sent and levels posted.
		public static int AppRequests { get; private set; }
		public static readonly List<int> PostedLevels = new List<int>();

		private static readonly List<Action> pendingLogins = new List<Action>();

		public const string UserSetting = "MIMENIA_USER";
		public const string FriendsSetting = "MIMENIA_FRIENDS";
		private const string SessionKey = "facebookSession";

		void Awake()
		{
			instance = this;
			var user = Setting(Environment.GetEnvironmentVariable(UserSetting));
			if (user != null && PlayerPrefs.GetString(SessionKey, null) == user.id)
				SignInFromSettings(user);
		}

		// "id:name" as a player; the name is the id when none is given.
		private static SocialData Setting(string _text)
		{
			if (string.IsNullOrEmpty(_text))
				return null;
			var parts = _text.Trim().Split(new[] { ':' }, 2);
			return new SocialData(parts[0], parts.Length > 1 ? parts[1] : parts[0]);
		}

		private static void SignInFromSettings(SocialData _user)
		{
			PlayerPrefs.SetString(SessionKey, _user.id);
			SignIn(_user);
			var friendList = new List<SocialData>();
			foreach (var text in (Environment.GetEnvironmentVariable(FriendsSetting) ?? string.Empty).Split(','))
			{
				var friend = Setting(text);
				if (friend != null)
					friendList.Add(friend);
			}
			FriendsLoaded(friendList);
		}

		void OnDestroy()
		{
			if (instance == this)
				instance = null;
		}

		public static void SignIn(SocialData _player)
		{
			player = _player;
			if (OnLogin != null)
				OnLogin(player != null);

			if (player == null)
				return;

			var logins = new List<Action>(pendingLogins);
			pendingLogins.Clear();
			foreach (var callback in logins)
				callback.Execute();
		}

		public static void SignOut()
		{
			player = null;
			friends = new List<SocialData>();
			if (OnLogin != null)
				OnLogin(false);
		}

		// Runs _onLogin once a player is signed in: at once when one is, else after SignIn.
		public static void FacebookLogin(Action _onLogin)
		{
			if (facebookLoggedIn)
			{
				_onLogin.Execute();
				return;
			}

			var user = Setting(Environment.GetEnvironmentVariable(UserSetting));
			if (user == null)
			{
				Debug.LogWarning("SocialManager: Facebook login refused: no user is set (" + UserSetting + ").");
				return;
			}
			if (_onLogin != null)
				pendingLogins.Add(_onLogin);
			SignInFromSettings(user);
		}

		// The friends list arrived.
		public static void FriendsLoaded(List<SocialData> _friends)
		{
			friends = _friends ?? new List<SocialData>();
			if (OnFriendsLoaded != null)
				OnFriendsLoaded(friends);
		}

		// The invite-friends request.
		public static void AppRequest()
		{
			AppRequests++;
			Debug.Log("SocialManager: invite request recorded.");
		}

		public static void FacebookPostLevelUp(int _level)
		{
			PostedLevels.Add(_level);
			Debug.Log("SocialManager: level " + _level + " post recorded.");
		}

		// Hands the player's photo to _onLoaded; there are no photos here, so it is a blank texture.
		public void LoadIcon(SocialData _data, Action<Texture> _onLoaded)
		{
			if (_data == null || _onLoaded == null)
				return;

			_onLoaded(new Texture2D(1, 1));
		}
	}
}
