using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Mimenia.SDK.Networking.Status;
using UnityEngine;

namespace Mimenia.SDK.Networking
{
	// Moves profiles between the game, its PlayerPrefs slots and the profile server.
	// Profiles are cached by sole: "CityBuilderFile" for the local one, the user id for a profile
	// from the server. A pref slot holds the profile as a JSON object of key -> text.
	// The server is ServerConfig.uServer, which the MIMENIA_SERVER setting sets at the start, and
	// only a local one (127.0.0.1, localhost) is used; without it every server call fails at once.
	public static class ServerDataTransfer
	{
		public const string ServerSetting = "MIMENIA_SERVER";

		private static readonly Dictionary<string, Dictionary<string, string>> cache = new Dictionary<string, Dictionary<string, string>>();

		// The uid of the profile the last getDataFromServer received; null when it got none.
		public static string lastUID;

		public static string ServerAddress
		{
			get { return ServerConfig.uServer; }
			set { ServerConfig.uServer = value; }
		}

		// The id this player's profile is kept under on the server.
		public static string UIDatServer
		{
			get { return Player.Current != null ? Player.Current.UserId : null; }
		}

		// The local profile lives in the pref slots: once none is left (a new or wiped PlayerPrefs), there is none.
		public static Dictionary<string, string> GetCachedString(string _sole)
		{
			Dictionary<string, string> data;
			if (_sole == Player.Sole && !PlayerPrefs.HasKey("data_0") && !PlayerPrefs.HasKey("data_1") && !PlayerPrefs.HasKey("data_2"))
				return null;
			return _sole != null && cache.TryGetValue(_sole, out data) ? data : null;
		}

		// Reads one slot into the cache under _sole. An empty, missing or broken slot clears the
		// cache entry and returns false, so the caller can try an older slot.
		public static bool getDataFromPref(string _sole, string _key)
		{
			cache.Remove(_sole);

			var text = PlayerPrefs.GetString(_key, string.Empty);
			if (string.IsNullOrEmpty(text))
				return false;

			var json = JsonObject.FromJson(text);
			if (json == null)
				return false;

			var data = new Dictionary<string, string>();
			foreach (var pair in json)
			{
				data[pair.Key] = pair.Value == null ? null : pair.Value as string ?? pair.Value.ToString();
			}
			cache[_sole] = data;
			return true;
		}

		public static void SaveDataOnPref(string _sole, Dictionary<string, string> _data, string _key)
		{
			var json = new JsonObject();
			foreach (var pair in _data)
			{
				json[pair.Key] = pair.Value;
			}

			var text = json.ToJson();
			if (text == null)
			{
				Debug.LogError("Profile could not be written to " + _key);
				return;
			}

			PlayerPrefs.SetString(_key, text);
			cache[_sole] = new Dictionary<string, string>(_data);
		}

		// The form body of a request: mode and arguments, URL-encoded.
		public static byte[] makeRequest(ServerModeName _mode, MessageArgs _args)
		{
			var body = new StringBuilder("mode=").Append(Uri.EscapeDataString(_mode.ToString()));
			if (_args != null)
			{
				foreach (var pair in _args)
				{
					body.Append('&').Append(Uri.EscapeDataString(pair.Key.ToString())).Append('=').Append(Uri.EscapeDataString(pair.Value ?? string.Empty));
				}
			}
			return Encoding.UTF8.GetBytes(body.ToString());
		}

		// GET {server}{profiles}{uid}: the answer is the profile's zip, signed with the uid.
		// On success the profile is cached under _uid and lastUID is _uid.
		public static IEnumerator getDataFromServer(string _uid)
		{
			lastUID = null;

			var uri = ProfileUri(_uid, null);
			if (uri == null)
				yield break;

			var www = new WWW(uri.AbsoluteUri);
			yield return www;

			var bytes = Read(www, "Profile load");
			if (bytes == null)
				yield break;

			var zip = new zipLoader();
			if (!zip.LoadZip(bytes, _uid))
			{
				Debug.LogError("Profile from the server is broken: " + _uid);
				yield break;
			}

			cache[_uid] = zip.loaded;
			lastUID = _uid;
		}

		// POST {server}{profiles}{uid}?{args} with the profile's zip, signed with the uid.
		public static IEnumerator SaveDataOnServer(string _uid, Dictionary<string, string> _data, MessageArgs _args)
		{
			if (!ServerConfig.storeProfileOnServer)
				yield break;

			var uri = ProfileUri(_uid, _args);
			if (uri == null)
				yield break;

			var www = new WWW(uri.AbsoluteUri, new zipLoader().getZip(_uid, _data));
			yield return www;

			Read(www, "Profile upload");
		}

		// Null, with a log line, when no local server is set or the id is empty.
		private static Uri ProfileUri(string _uid, MessageArgs _args)
		{
			if (string.IsNullOrEmpty(_uid))
				return null;

			if (!ServerStatus.Available)
			{
				Debug.Log("No local profile server set (" + ServerSetting + "); the call is skipped.");
				return null;
			}

			var path = ServerConfig.uServer + ServerConfig.uProfile + Uri.EscapeDataString(_uid);
			if (_args != null && _args.Count > 0)
			{
				var query = new StringBuilder();
				foreach (var pair in _args)
				{
					query.Append(query.Length == 0 ? '?' : '&');
					query.Append(Uri.EscapeDataString(pair.Key.ToString())).Append('=').Append(Uri.EscapeDataString(pair.Value ?? string.Empty));
				}
				path += query.ToString();
			}
			return new Uri(path);
		}

		private static byte[] Read(WWW _www, string _what)
		{
			if (_www.error != null)
			{
				Debug.LogWarning(_what + " failed: " + _www.error);
				return null;
			}
			return _www.bytes;
		}
	}
}
