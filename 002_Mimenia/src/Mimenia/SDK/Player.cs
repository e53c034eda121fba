/*
 * Keeps one player profile as a MonoBehaviour, with its data split across PlayerStored components
 * that live on named child folder objects. Loading runs as coroutines. The string overload fills
 * the ServerDataTransfer cache from a server id or from the PlayerPrefs slots "data_0".."data_2".
 * The dictionary overload then reads level, play time, version, IMEI and last-save time,
 * deserializes each component and fires the load events on later frames. Saving goes the other
 * way: component JSON and metadata go into the static param dictionary, which is written to slot
 * "data_0". Only the first Player to Awake (Current) saves, autosaves and copies loaded data into
 * param.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Quests;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using JetBrains.Annotations;
using Pathfinding.Serialization.JsonFx;
using Stores;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

// ReSharper disable ParameterHidesMember
// ReSharper disable InconsistentNaming
// ReSharper disable NotResolvedInText

namespace Mimenia.SDK
{
	[ExecuteInEditMode]
	public class Player : MonoBehaviour
	{
		/// <summary>
		/// Seconds between autosaves; the Autosave loop waits this long before each Save, so the
		/// first autosave comes 180 s after AutosaveBegin.
		/// </summary>
		private const float AutosaveInterval = 180;

		/// <summary>
		/// Local hour at which a new game day starts, used by IsDateChangedNow and by the day count
		/// in doLoad.
		/// </summary>
		private const int DateChangeHour = 5;

		/// <summary>
		/// Cache and storage key that ServerDataTransfer uses for the local profile; also the
		/// fallback key when no user id is given.
		/// </summary>
		public const string Sole = "CityBuilderFile";

		/// <summary>
		/// Number of slots that doLoad probes; the slot rotation and Delete use literal indices for
		/// the same three slots.
		/// </summary>
		public const int SavesCount = 3;

		/// <summary>
		/// The flag starts true and any handler may clear it to block a save that is not forced.
		/// </summary>
		public delegate void CanSaveDelegate(ref bool _canSave);

		public static event CanSaveDelegate CanSave;

		public static event Action<Player, bool> OnBeforeLoad;

		public static event Action<Player, bool> OnLoaded;

		public static event Action<Player, bool> OnAfterLoaded;

		public static event Action<Player, GameVersion> OnVersionChanged;

		public static event Action<Player> OnSaved;

		public static event Action<Player> OnLevelUp;

		public static event Action<Player> OnLevelUpAnimation;

		public static event Action<Player> OnActiveChanged;

		public static event Action NewBuildingListUpdate;

		/// <summary>
		/// Awake sets this directly for the first Player, so OnActiveChanged does not fire then.
		/// </summary>
		private static Player _active;

		/// <summary>
		/// PlayerStored subtypes that are not PlayerStoredOptional; CheckComponents adds each of
		/// them to every Player.
		/// </summary>
		private static readonly List<Type> SerializersForced;

		/// <summary>
		/// All PlayerStored subtypes; CheckComponents removes components whose type is not in this
		/// list.
		/// </summary>
		private static readonly List<Type> Serializers;

		/// <summary>
		/// Set in Awake to the first Player instance and not changed by any code here.
		/// </summary>
		public static Player Current { get; private set; }

		public static Player Active
		{
			get { return _active; }
			// Fires OnActiveChanged only on a real change; doLoad assigns it on every load.
			set
			{
				if (_active == value)
					return;
				_active = value;
				OnActiveChanged.Execute(_active);
			}
		}

		public bool Loaded { get; private set; }

		public static GameVersion VersionCurrent => GameVersion.Current;

		public GameVersion VersionLoaded { get; private set; }

		/// <summary>
		/// True only when the running version is newer than the loaded one, in which case doLoad
		/// fires OnVersionChanged.
		/// </summary>
		public bool IsVersionChanged => VersionCurrent > VersionLoaded;

		/// <summary>
		/// Set by doLoad when the profile has a "last" time: true once at least one 5 o'clock
		/// boundary has passed since then.
		/// </summary>
		[NonSerialized]
		public bool IsDateChanged;

		/// <summary>
		/// True when fewer than two days have passed since that boundary, so a same-day reload and
		/// a next-day return both qualify.
		/// </summary>
		[NonSerialized]
		public bool IsDaily;

		/// <summary>
		/// Floor of the fractional day count computed in doLoad, e.g. 2.7 days gives 2.
		/// </summary>
		[NonSerialized]
		public int OfflineDaysCount;

		/// <summary>
		/// Measured from LastSaveUpdated, which load and each successful save reset, so it turns
		/// true when the boundary passes during a session.
		/// </summary>
		public bool IsDateChangedNow => IsTimeReachedNow(DateChangeHour);

		// Whether the hour has come round since the time given. The anchor is the hour on that
		// time's day; if the time was before the hour, one day is added so the last crossed
		// boundary counts. Example: since 03:00, hour 5, now 05:30 same day gives 0.02 days + 1
		// day, so the result is true.
		public static bool IsTimeReached(DateTime since, int hour)
		{
			var timeSpan = DateTime.Now - new DateTime(since.Year, since.Month, since.Day, hour, 0, 0) +
						   new TimeSpan(since.Hour >= hour ? 0 : 1, 0, 0, 0);

			var diffHrs = (float)timeSpan.TotalDays;
			return diffHrs >= 1f;
		}

		/// <summary>
		/// Any exception while building the anchor date is logged and counted as reached, so
		/// callers lean toward a day change.
		/// </summary>
		public bool IsTimeReachedNow(int hour)
		{
			try
			{
				return IsTimeReached(LastSaveUpdated, hour);
			}
			catch (Exception e)
			{
				Debug.LogError("IsTimeReachedNow Error! " + e);
				return true;
			}
		}
		/// <summary>
		/// Same check, but measured from LastSave, the time read from the profile, not from this
		/// session.
		/// </summary>
		public bool IsTimeReachedOffline(int hour)
		{
			try
			{

				return IsTimeReached(LastSave, hour);
			}
			catch (Exception e)
			{
				Debug.LogError("IsTimeReachedOffline Error! " + e);
				return true;
			}
		}


		/// <summary>
		/// LastSave comes from the "last" key, or is the load time when the key is missing; only
		/// doLoad assigns it. LastSaveUpdated is set at load and after each written save.
		/// </summary>
		public DateTime LastSave;
		public DateTime LastSaveUpdated;


		/// <summary>
		/// True when doLoad received a null dictionary.
		/// </summary>
		public bool IsNewProfile { get; private set; }



		[HideInEditor, SerializeField]
		private int _level = 1;

		[Tooltip("Для дебага. Начальный уровень игрока"), HideInPlay]
		public int LevelDefault = 1;

		public int level
		{
			get
			{
				return _level;
			}
			// A higher level re-subscribes WaitForLvlUp (removing it first avoids a double
			// subscription) and fires OnLevelUp; other values are just stored. doLoad writes
			// _level directly, so loading never raises level-up.
			set
			{
				if (value > _level)
				{
					_level = value;

					UIItemCountSlider.OnAnimationEnd -= WaitForLvlUp;
					UIItemCountSlider.OnAnimationEnd += WaitForLvlUp;

					OnLevelUp.Execute(this);
				}
				else
				{
					_level = value;
				}

			}
		}

		/// <summary>
		/// Acts only when the experience item's slider animation ends, then unsubscribes, so later
		/// animation ends are ignored until the next level-up.
		/// </summary>
		private void WaitForLvlUp(Item _item)
		{
			if (_item.id == Current.Items.Experience.id)
			{
				OnLevelUpAnimation.Execute(this);
				if (PlayerExperience.LevelUpEvent != null) PlayerExperience.LevelUpEvent();
				UIItemCountSlider.OnAnimationEnd -= WaitForLvlUp;
			}
		}

		#region News
		/// <summary>
		/// Ids of entities flagged as new in the UI, kept free of duplicates by UpdateNewsList.
		/// </summary>
		[SerializeField, Id(typeof(EntityDatabase))]
		private List<int> NewBuildingList = new List<int>();


		/// <summary>
		/// Subscribed to LevelUpEvent for Current; adds the ids of entities whose capacity grew and
		/// of newly available entities at the current level, then notifies listeners.
		/// </summary>
		void UpdateNewsList()
		{
			var report = EntityDatabase.GetNews(level);
			foreach (var item in report.IncreasedCapacity)
				if (!NewBuildingList.Contains(item.Entity.id))
					NewBuildingList.Add(item.Entity.id);
			foreach (var item in report.NewEntities)
				if (!NewBuildingList.Contains(item.id))
					NewBuildingList.Add(item.id);

			if (NewBuildingListUpdate != null)
				NewBuildingListUpdate();
		}
		public void RemoveFromNews(List<int> shown)
		{
			NewBuildingList.RemoveAll
				(
				i => shown.Contains(i)
				);

			if (NewBuildingListUpdate != null)
				NewBuildingListUpdate();
		}
		/// <summary>
		/// Each entry of tabContent is counted on its own, so [4, 4, 7] with only 4 flagged gives
		/// 2.
		/// </summary>
		public int NewsInList(List<int> tabContent)
		{
			int newInList = 0;

			foreach (var i in tabContent)
				if (NewBuildingList.Contains(i))
					newInList++;

			return newInList;
		}
		public bool IsNewBuilding(int id)
		{
			return NewBuildingList.Contains(id);
		}
		#endregion
		/// <summary>
		/// Resolution order: id passed to the last load, then a non-empty social id, then IMEI; a
		/// local load stores null, which brings back the fallbacks.
		/// </summary>
		public string UserId
		{
			get
			{
				if (userID != null)
					return userID;
				if (!string.IsNullOrEmpty(SocialManager.id))
					return SocialManager.id;
				return IMEI;
			}
		}

		private string userID;

		/// <summary>
		/// Cached after the first read; doLoad sets the cache from the "imei" key, so a saved value
		/// takes priority, and a missing key makes the next read query NativeTools again.
		/// </summary>
		public string IMEI
		{
			get
			{

				if (_IMEI != null)
					return _IMEI;
				_IMEI = NativeTools.IMEI;
				return _IMEI;
			}
		}

		private string _IMEI;

		public bool IsCurrent()
		{
			return ReferenceEquals(this, Current);
		}

		/// <summary>
		/// While this handle is non-null, OnCanSave blocks saves that are not forced.
		/// </summary>
		private static Coroutine saveTimeout;

		/// <summary>
		/// Subscribed to OnLoaded in the static constructor; stopping the pending timeout clears
		/// the save block after a load.
		/// </summary>
		private static void OnLoad(Player _player, bool _b)
		{
			if (saveTimeout != null)
			{
				Current.StopCoroutine(saveTimeout);
				saveTimeout = null;
			}
		}

		private static void OnSave(Player _player)
		{
			saveTimeout = Current.CallTimeout(() => { saveTimeout = null;  }, .1f);
		}

		/// <summary>
		/// &amp;= keeps a false set by an earlier handler.
		/// </summary>
		private static void OnCanSave(ref bool _canSave)
		{
			_canSave &= saveTimeout == null;
		}

		private static Transform Group;

		/// <summary>
		/// Walks the list backward so that RemoveAt does not shift an unvisited entry past the
		/// index.
		/// </summary>
		static Player()
		{
			Serializers = ScriptInfo.Get(typeof(PlayerStored)).Subtypes;
			SerializersForced = new List<Type>(Serializers);
			for (var i = SerializersForced.Count - 1; i >= 0; i--)
			{
				if (typeof(PlayerStoredOptional).IsAssignableFrom(SerializersForced[i]))
				{
					SerializersForced.RemoveAt(i);
				}
			}

			CanSave += OnCanSave;

			OnLoaded += OnLoad;
		}

		public Coroutine CheckUploadedProfile(Action<CloudInfo> _onComplete)
		{
			return StartCoroutine(checkUploadedProfile(_onComplete));
		}

		public class CloudInfo
		{
			public int Level;

			public DateTime SaveTime;
		}

		/// <summary>
		/// Expects a reply of the form "serverUnix:saveUnix:level", ignoring extra parts. The save
		/// time is shifted by the gap between the local and server clocks: with the local clock 60
		/// s ahead, SaveTime is 60 s after the server stamp. Too few parts, or an unparseable one,
		/// gives the callback null.
		/// </summary>
		private IEnumerator checkUploadedProfile(Action<CloudInfo> _onComplete)
		{
			string uri = ServerConfig.uServer + ServerConfig.uProfile;
			int req = ServerMode.CHECK_PROFILE;
			MessageArgs data = new MessageArgs( );
			data.Add(StoreParamName.UID, UserId);
			var www = new WWW(uri, ServerDataTransfer.makeRequest((ServerModeName)req, data));
			yield return www;

			var elems = www.text.Split(':');

			int serverTimeUnix, saveTimeUnix, saveLevel;

			if (elems.Length > 2 && int.TryParse(elems[0], out serverTimeUnix) &&
				int.TryParse(elems[1], out saveTimeUnix) &&
				int.TryParse(elems[2], out saveLevel))
			{
				DateTime serverTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
				serverTime = serverTime.AddSeconds(serverTimeUnix);

				DateTime saveTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
				saveTime = saveTime.AddSeconds(saveTimeUnix);

				CloudInfo info = new CloudInfo();
				info.Level = saveLevel;
				info.SaveTime = saveTime + (DateTime.Now - serverTime);

				_onComplete.Execute(info);
			}
			else
			{
				_onComplete.Execute(null);
			}

		}

		[JetBrains.Annotations.NotNull, HideInInspector]
		public EntitiesController Entities;

		[JetBrains.Annotations.NotNull, HideInInspector]
		public PlayerItems Items;

		[NotNull, HideInInspector]
		public QuestManagerCitizen CitizenQuests;

		[JetBrains.Annotations.NotNull, HideInInspector]
		public QuestManagerTrain TrainQuests;

		[JetBrains.Annotations.NotNull, HideInInspector]
		public AchievementManager Achievements;

		[NotNull, HideInInspector]
		public Population Population;

		[JetBrains.Annotations.NotNull, HideInInspector]
		public ClickerSavedata Clickers;

		[JetBrains.Annotations.NotNull, HideInInspector]
		public CBQuestManager Quests;

		[JetBrains.Annotations.NotNull, HideInInspector]
		public SpecialOfferData SpecialOfferData;

		/// <summary>
		/// Every PlayerStored owned by this Player; loading, saving and SetEnabled walk it in list
		/// order.
		/// </summary>
		private readonly List<PlayerStored> Components = new List<PlayerStored>();

		public GameObject PlayerPrefab;

		[HideInInspector]
		public Transform Transform;

		/// <summary>
		/// Folder transforms by name, so GetFolder searches the hierarchy once per name.
		/// </summary>
		readonly Dictionary<string, Transform> folders = new Dictionary<string, Transform>();

		public Coroutine Load(string _userID = null, bool _loadDefaultOnError = false)
		{
			return StartCoroutine(doLoad(_userID, _loadDefaultOnError));
		}

		public Coroutine Load(Dictionary<string, string> _data, string _userID = null)
		{
			return StartCoroutine(doLoad(_data, _userID));
		}

		public static bool IsQuitting = false;

		/// <summary>
		/// Static, so every Player shares it. Save overwrites only the keys it produces, so a
		/// component that declines to save keeps the value last loaded into it by Current.
		/// </summary>
		private static Dictionary<string, string> param = new Dictionary<string,string> ();
		public byte[] ToByte(string pID)
		{

			zipLoader outIO = new zipLoader();
			return outIO.getZip(pID, param);
		}

		IEnumerator doLoad(Dictionary<string, string> _data, string _userID = null)
		{

			// Stored even when null, so UserId falls back to social id or IMEI after a local load.
			userID = _userID;

			string uid = _userID ?? Sole;

			// True only for a local load on a Player that is not yet loaded; it is passed to the
			// load events and enables the slot rotation and upload at the end.
			var needSwitch = !Loaded && _userID == null;

			// Save refuses to run while this is false, which keeps a half-loaded profile from
			// being written.
			Loaded = false;

			VersionLoaded = VersionCurrent;

			var hasData = _data != null;

			Active = this;

			OnBeforeLoad.Execute(this, needSwitch);

			// OnBeforeLoad handlers get one frame before any data is read.
			yield return null;

			IsNewProfile = !hasData;

			string toParse = _data.GetOrDefault("lvl");
			_level = !string.IsNullOrEmpty(toParse) ? int.Parse(toParse) : LevelDefault;


			toParse = _data.GetOrDefault("time");
			if (!string.IsNullOrEmpty(toParse))
				Clocks.totalTimeInGame = long.Parse(toParse);

			// A saved "ver" wins; without it, a local profile that has data counts as 1.0, so
			// OnVersionChanged fires, while a server or empty profile takes the current version.
			toParse = _data.GetOrDefault("ver");
			if (!string.IsNullOrEmpty(toParse))
				VersionLoaded = new GameVersion(toParse);
			else
				VersionLoaded = hasData && _userID == null ? new GameVersion(1, 0) : VersionCurrent;

			toParse = _data.GetOrDefault("imei");
			_IMEI = !string.IsNullOrEmpty(toParse) ? toParse : null;

			toParse = _data.GetOrDefault("last");

			LastSaveUpdated = DateTime.Now;

			if (!string.IsNullOrEmpty(toParse))
			{
				LastSave = DateTime.FromBinary(toParse.Cast(DateTime.Now.ToBinary()));



				float diffHrs;
				try
				{
					// Days since the last 5:00 boundary at or before LastSave. Example: saved
					// yesterday at 22:00, loaded today at 06:00, anchor yesterday 05:00 gives 25 h
					// = 1.04, so IsDateChanged and IsDaily are both true and OfflineDaysCount is
					// 1.
					var timeSpan = LastSaveUpdated - new DateTime(LastSave.Year, LastSave.Month, LastSave.Day, DateChangeHour, 0, 0) +
                               new TimeSpan(LastSave.Hour >= DateChangeHour ? 0 : 1, 0, 0, 0);

					 diffHrs = (float)timeSpan.TotalDays;
				}
				catch (Exception e)
				{
					Debug.LogError("Date Parse Error! " + e);

					// On failure 1.1 is used: one day passed, still daily.
					diffHrs = 1.1f;
				}

				IsDateChanged = diffHrs >= 1;
				IsDaily = diffHrs < 2;
				OfflineDaysCount = Mathf.FloorToInt(diffHrs);


				// Negative only when the current clock is earlier than the anchor; logged only for
				// local loads.
				if (diffHrs < 0 && _userID == null)
				{
					// if someone hacked time stamp
					if (SocialManager.player == null)
						Debug.LogError("Clock is going backward. Probably a cheater: " + UserId);
					else
						Debug.LogError("Clock is going backward. Probably a cheater: " + SocialManager.player.name + ", " + SocialManager.player.email);
				}
			}
			else
			{
				// A profile without "last" counts as a changed day but not a daily return.
				LastSave = DateTime.Now;
				IsDateChanged = true;
				IsDaily = false;
			}

			var hasErrors = false;

			// Every component's BeforeDeserialize runs before any component reads data.
			foreach (var component in Components)
				component.BeforeDeserialize();

			// A missing or empty key gives the component null; an exception marks hasErrors, but
			// the remaining components still load.
			foreach (var component in Components)
			{
				JsonObject value = null;
				var nameShort = component.GetNameShort();

				toParse = _data.GetOrDefault(nameShort);
				if (!string.IsNullOrEmpty(toParse))
				{
					value = JsonObject.FromJson(toParse);
				}

				try
				{
					component.Deserialize(value);
				}
				catch (Exception e)
				{
					var errorMessage = "Deserialization error for component " + component.GetNameFull() + ": ";
					try
					{
						Debug.LogError(errorMessage + e);
					}
					catch
					{
						Debug.LogError(errorMessage + "Failed to read error message");
					}
					hasErrors = true;
				}
			}
			// Only Current merges loaded pairs into param, so its next Save writes back keys that
			// no component replaced.
			if (IsCurrent() && _data != null)
			{
				foreach (var pair in _data)
				{
					param[pair.Key] = pair.Value;
				}
			}

			yield return null;

			// Any component error keeps Loaded false, which blocks saving unless the user picks
			// "No" in the dialog below.
			Loaded = !hasErrors;

			try
			{
				OnLoaded.Execute(this, needSwitch);
			}
			catch (Exception e)
			{
				var errorMessage = "OnLoaded error: ";
				// The inner try falls back to a fixed message if turning the exception into text
				// throws.
				try
				{
					Debug.LogError(errorMessage + e);
				}
				catch
				{
					Debug.LogError(errorMessage + "Failed to read error message");
				}
			}
			yield return null;

			try
			{
				OnAfterLoaded.Execute(this, needSwitch);
			}
			catch (Exception e)
			{
				var errorMessage = "OnAfterLoaded error: ";
				try
				{
					Debug.LogError(errorMessage + e);
				}
				catch
				{
					Debug.LogError(errorMessage + "Failed to read error message");
				}
			}
			if (IsVersionChanged)
			{
				OnVersionChanged.Execute(this, VersionLoaded );
			}

			// Shown only for local loads: "Yes" leaves Loaded false so saving stays off, "No"
			// enables it.
			if (hasErrors && _userID == null)
			{

				UIDialog.ShowQueued("Error", "There was an error during loading. Do you wish to disable saving so your savegames won't get broken?",
						new UIDialog.ButtonInfo("Yes (Recommended)", null, UIDialog.ButtonType.Blue,false),
						new UIDialog.ButtonInfo("No", () =>
					{
						Loaded = true;
					}
					, UIDialog.ButtonType.Red,false)
					);
			}
			else
			{
				yield return null;

				if (needSwitch)
				{
					// Copies data_1 to data_2, then data_0 to data_1; going downward copies each
					// slot before it is overwritten, leaving data_0 for Save to replace.
					for (int i = 1; i >= 0; i--)
					{
						if ( PlayerPrefs.HasKey ("data_" + i))
							PlayerPrefs.SetString("data_" + (i + 1), PlayerPrefs.GetString("data_" + i));
					}
					PlayerPrefs.Save();

					// With a logged-in social player, uploads a copy of param taken at this point.
					if (SocialManager.player != null && !string.IsNullOrEmpty(SocialManager.player.id))
					{
						var args = new MessageArgs();
						args.Add(StoreParamName.UID, ServerDataTransfer.UIDatServer);
						StartCoroutine(ServerDataTransfer.SaveDataOnServer(ServerDataTransfer.UIDatServer, new Dictionary<string,string>(param), args));
					}
				}
			}

		}

		/// <summary>
		/// With a server id, stops without touching the profile when nothing arrives, unless
		/// _loadDefaultOnError is set. Locally, it tries the slots in order until one loads. Either
		/// way it then parses whatever the cache holds for the key.
		/// </summary>
		IEnumerator doLoad(string _userID = null, bool _loadDefaultOnError = false)
		{
			bool gotProfile = false;

			yield return null;

			if (_userID != null)
			{
				yield return StartCoroutine(ServerDataTransfer.getDataFromServer(_userID));
				gotProfile = !string.IsNullOrEmpty(ServerDataTransfer.lastUID);

				if (!gotProfile && !_loadDefaultOnError)
				{
					yield break;
				}
			}

			if (_userID == null)
			{
				for (int i = 0; i < SavesCount; i++)
				{
					if (PlayerPrefs.HasKey("data_" + i))
					{
						gotProfile = true;
						break;
					}
				}

				if (gotProfile)
				{
					for (int i = 0; i < SavesCount; i++)
					{

						bool zLoaded;

						try
						{
							zLoaded = ServerDataTransfer.getDataFromPref(Sole, "data_" + i);
						}
						catch (Exception exc)
						{

							zLoaded = false;
							Debug.LogError("Err " + exc.Message);
						}

						if (zLoaded)
							break;
						else
							Debug.LogError("Failed to load Profile #" + i);
					}
			}
		}

		var raw = ServerDataTransfer.GetCachedString(_userID ?? Sole);


			yield return StartCoroutine(doLoad(raw, _userID));
	}

		public void Save(bool _forced = false, bool _toServer = false)
		{
			// Only Current saves, and only after a load finished without unresolved errors.
			if (!IsCurrent() )
				return;

			if (!Loaded)
			{
				Debug.LogError("Can't save - not loaded yet.");
				return;
			}

			if (!_forced && CanSave != null)
			{
				var canSave = true;
				CanSave(ref canSave);
				if (!canSave)
				{
					Debug.LogWarning("Saving was blocked. Not really an error.");
					return;
				}
			}

			foreach (var component in Components)
			{
				// A component that declines, fails or yields null JSON is skipped, so its previous
				// param value stays; a null Serialize result stores an empty string.
				if (!component.CanSave())
					continue;

				try
				{
					var value = component.Serialize();


					var json = value != null ? value.ToJson() : string.Empty;

					if (json == null)
					{
						Debug.LogError("Json Serialization error for component " + component.GetNameFull());
						continue;
					}
					else
						param[component.GetNameShort()]= json;
				}
				catch (Exception exc)
				{
					Debug.LogError("Attention! Serialization error in " + component.GetNameFull() + " " + exc.Message);
				}
			}

			// Without entity ("en") and item ("it") data of at least two characters, nothing is
			// written and OnSaved does not fire, so data_0 keeps its previous contents.
			if (!param.ContainsKey("en") || param["en"].Length < 2)
			{
				Debug.LogError("Warning! Empty Entities!");
			}
			else if (!param.ContainsKey("it") || param["it"].Length < 2)
			{
				Debug.LogError("Warning! Empty Items!");
			}
			else
			{

				param["lvl"] = level.ToString();
				param["time"] = Clocks.totalTimeInGame.ToString();
				param["last"] = DateTime.Now.ToBinary().ToString();
				param["imei"] = IMEI;
				param["ver"] = CurrentBundle.version;
				param["zip"]= "fix";

				ServerDataTransfer.SaveDataOnPref(Sole, param, "data_0");

				PlayerPrefs.Save();



				// Resets the session reference that IsDateChangedNow measures from.
				LastSaveUpdated = DateTime.Now;

				OnSaved.Execute(this);
			}
	}

		public void Delete()
		{
			// Sets the slots to empty strings rather than removing them, so HasKey in doLoad still
			// finds them and each blank slot is tried.
			for (int i = 2; i >= 0; i--)
			{
				PlayerPrefs.SetString("data_" + i, string.Empty);
			}
			PlayerPrefs.Save();
		}

		public void DeleteFull()
		{
			// Clears every PlayerPrefs key of the application, not only the save slots.
			PlayerPrefs.DeleteAll();
			PlayerPrefs.Save();
		}

		public void Print()
		{
			// Reads top-level "lvl" and component keys straight from PlayerPrefs, not from the
			// save slots.
			Debug.Log("Level:" + (PlayerPrefs.HasKey("lvl") ? PlayerPrefs.GetInt("lvl") : LevelDefault));

			foreach (var component in Components)
			{
				if (!PlayerPrefs.HasKey(component.GetNameShort()))
					continue;

				Debug.Log(component.GetNameShort() + " : " + PlayerPrefs.GetString(component.GetNameShort(), "null"));
			}
		}

		void Awake()
		{
			// The first Player becomes Current and Active; later instances keep the existing ones.
			if (Current == null)
				Current = this;

			if (_active == null)
				_active = this;

			Transform = transform;
			// The parent of the first Player becomes the shared group that every Player, including
			// later ones, is moved under.
			if (Group == null)
				Group = Transform.parent;
			// Components are built before Load, because doLoad walks the Components list.
			OnValidate();

			gameObject.transform.SetParent(Group, false);

			if (IsCurrent())
			{
				AutosaveBegin();

				Load(null, true);

				PlayerExperience.LevelUpEvent += UpdateNewsList;
			}
		}

		/// <summary>
		/// Prunes and adds types first, then adopts PlayerStored components found on direct
		/// children, then fills the typed fields, creating missing components on their folders.
		/// </summary>
		private void OnValidate()
		{
			Transform = transform;

			CheckComponents();

			foreach (Transform folder in Transform)
			{
				var component = folder.GetComponent<PlayerStored>();
				if (component != null)
				{
					component.Player = this;
					if (!Components.Contains(component))
						Components.Add(component);
				}
			}

			Entities = AddComponent<EntitiesController>();

			Items = AddComponent<PlayerItems>();

			Achievements = AddComponent<AchievementManager>();

			Clickers = AddComponent<ClickerSavedata>();

			Quests = AddComponent<CBQuestManager>();

			Population = AddComponent<Population>();

			CitizenQuests = AddComponent<QuestManagerCitizen>();
			TrainQuests = AddComponent<QuestManagerTrain>();
			SpecialOfferData = AddComponent<SpecialOfferData>();
		}

		public void SetEnabled(bool _isEnabled = true)
		{
			// The activation hook runs before the component is enabled, and the deactivation hook
			// runs before it is disabled.
			foreach (var component in Components)
			{
				if (_isEnabled)
				{
					component.OnActivated();
				}
				else
				{
					component.OnDeactivated();
				}
				component.enabled = _isEnabled;
			}
		}

		private void CheckComponents()
		{
			for (var i = 0; i < Components.Count; i++)
			{
				var type = Components[i].GetType();
				if (!Serializers.Contains(type))
				{
					RemoveComponent(type);
					// Steps back so the element that shifted into slot i is checked next: removing
					// index 1 of [A, B, C] puts C at 1, and it is checked there.
					i--;
				}
			}

			foreach (var type in SerializersForced)
			{
				AddComponent(type);
			}
		}

		public T GetComponent<T>()
		{
			// Returns the first match in list order.
			return Components.Find(_t => _t is T).Cast(default(T));
		}

		public PlayerStored GetComponent(Type _type)
		{
			return Components.Find(_t => _t.GetType() == _type);
		}

		public T[] GetComponents<T>()
		{
			var result = new List<T>(Components.Count);
			foreach (var component in Components)
			{
				if (component is T)
				{
					result.Add(component.Cast(default(T)));
				}
			}
			return result.ToArray();
		}

		private TComponent AddComponent<TComponent>()
			where TComponent : PlayerStored
		{
			return (TComponent)AddComponent(typeof(TComponent));
		}

		/// <summary>
		/// The folder name comes from the type's static NameFull field; an existing component on
		/// that folder is reused, so repeated calls return the same instance.
		/// </summary>
		private PlayerStored AddComponent(Type _type)
		{
			if (_type == null || _type.IsAbstract)
				return null;

			var folderName = _type.GetStaticFieldValue<string>("NameFull");
			var folder = GetFolder(folderName);

			var component = (PlayerStored)(folder.gameObject.GetComponent(_type) ?? folder.gameObject.AddComponent(_type));

			if (component == null)
				return null;

			component.Player = this;

			if (!Components.Contains(component))
				Components.Add(component);

			return component;
		}


		private void RemoveComponent(Type _type)
		{
			var component = GetComponent(_type);
			Components.Remove(component);
			RemoveFolder(_type.Name);
		}

		/// <summary>
		/// Looks in the cache first, then for a child of that name, and creates the child only if
		/// neither exists.
		/// </summary>
		public Transform GetFolder(string _name)
		{
			Transform result;

			if (!folders.TryGetValue(_name, out result))
			{
				result = Transform.Find(_name);
				if (result == null)
				{
					result = new GameObject(_name).transform;
				}
				result.SetParent(Transform, false);
				folders.Add(_name, result);
			}
			return result;
		}

		private void RemoveFolder(string _name)
		{
			// GetFolder creates the folder if it is missing, so this always has something to
			// destroy.
			var folder = GetFolder(_name);
			DestroyImmediate(folder.gameObject);
			folders.Remove(_name);
		}

		#region Create

		/// <summary>
		/// Awake runs inside AddComponent or Instantiate, so the new Player becomes Current and
		/// starts loading only when no Current exists yet.
		/// </summary>
		public static Player Create()
		{
			Player player;

			if (Current == null || Current.PlayerPrefab == null)
			{
				player = new GameObject().AddComponent<Player>();
			}
			else
			{
				player = Instantiate(Current.PlayerPrefab).GetComponent<Player>();
			}

			player.Transform.SetParent(Group);
			return player;
		}

		#endregion

		void OnDestroy()
		{
			PlayerExperience.LevelUpEvent -= UpdateNewsList;
		}

		#region Saving
		void OnApplicationQuit()
		{
			IsQuitting = true;
			Save();
		}

		/// <summary>
		/// Saves on both pause and resume; the autosave loop stops while paused and restarts on
		/// resume.
		/// </summary>
		void OnApplicationPause(bool _isPaused)
		{
			Save();
			if (!IsCurrent())
				return;

			if (_isPaused)
			{
				AutosaveStop();
			}
			else
			{
				AutosaveBegin();
			}
		}

		private void AutosaveBegin()
		{
			if (!IsCurrent())
				return;

			// Stopping by name first means repeated calls never leave two autosave loops running.
			StopCoroutine("Autosave");
			StartCoroutine("Autosave");
		}

		private void AutosaveStop()
		{
			if (!IsCurrent())
				return;

			StopCoroutine("Autosave");
		}

		IEnumerator Autosave()
		{
			while (true)
			{
				yield return new WaitForSeconds(AutosaveInterval);
				Save();
			}
		}

		#endregion
	}
}
