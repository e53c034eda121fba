/*
 * Records the current player's mouse input, one entry per frame, into a compact byte log, and
 * later replays such a log to drive the game. Recording starts after the player's data loads and
 * keeps the random seed captured just before that load. When it stops, the log is zipped into a
 * Replay, and up to three replays are kept and saved with the player data. Playback loads the
 * replay's save data under the recorded seed, then feeds the logged frame times and mouse events
 * back through the SDK's manual input mode. While playback runs, saving is blocked and new
 * recordings are not started.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Mimenia.SDK;
using UnityEngine;
using Random = Mimenia.SDK.Random;

public class ReplayManager : PlayerStoredOptional
{
	public const string NameShort = "rpl";
	public const string NameFull = "Replays";
	
	/// <summary>
	/// MaxReplayCount caps the stored list, and the first UnremovedReplayCount entries are never
	/// displaced by new recordings.
	/// </summary>
	public const int MaxReplayCount = 3;
	public const int UnremovedReplayCount = 1;

	private const long msSample = 200000;

	/// <summary>
	/// Newest-kept order: the protected entries come first, followed by the most recent recordings.
	/// </summary>
	public List<Replay> Replays = new List<Replay>();
	/// <summary>
	/// One list per playback, newest first, holding every random value drawn during that playback.
	/// </summary>
	public List<List<RandomInfo>> randomValues = new List<List<RandomInfo>>();

	public override string GetNameShort()
	{
		return NameShort;
	}

	public override string GetNameFull()
	{
		return NameFull;
	}

	void Awake()
	{
		Player.OnBeforeLoad += GetLastSeed;
		Player.OnLoaded += OnLoaded;
		Player.CanSave += PlayerOnCanSave;
	}

	/// <summary>
	/// Vetoes saving through the ref flag while a replay is playing, so replayed actions don't
	/// overwrite real save data.
	/// </summary>
	private void PlayerOnCanSave(ref bool _canSave)
	{
		if (IsPlaying)
			_canSave = false;
	}

	private int lastSeed;

	/// <summary>
	/// Captures the seed before the player's own load, not during playback, so a recording started
	/// in OnLoaded can reproduce the same random sequence.
	/// </summary>
	private void GetLastSeed(Player _player, bool _b)
	{
		if (_player == Player && !IsPlaying)
		{
			lastSeed = Random.seed;
			Debug.Log("Last seed: " + lastSeed);
		}
	}

	private MemoryStream stream;

	void OnDestroy()
	{
		Player.OnBeforeLoad -= GetLastSeed;
		Player.OnLoaded -= OnLoaded;
		Player.CanSave -= PlayerOnCanSave;
	}

	private void OnLoaded(Player _player, bool _b)
	{
		if (_player == Player && Player.IsCurrent() && !IsPlaying)
		{
			StartRecording(false);
		}
	}

	/// <summary>
	/// If the game is quitting mid-recording for the current player, the recording is finished and
	/// stored first, so it is included in the serialized "r" array.
	/// </summary>
	public override JsonObject Serialize()
	{
		if (IsRecording)
		{
			if (Player.IsQuitting && Player.IsCurrent())
				SaveRecording(StopRecording());
		}
		JsonObject ret = new JsonObject();
		
		JsonArray replays = new JsonArray(Replays.Count);
		foreach (var replay in Replays)
		{
			replays.Add(replay.Serialize());
		}
		ret["r"] = replays;

		return ret;
	}

	/// <summary>
	/// Replaces the whole list; if "r" is missing, the list stays empty.
	/// </summary>
	public override void Deserialize(JsonObject _data)
	{
		Replays.Clear();

		var replays = JSONHelper.Get<JsonArray>(_data, "r");
		if (replays != null)
		{
			foreach (JsonObject replayData in replays)
			{
				var replay = new Replay();
				replay.Deserialize(replayData);
				Replays.Add(replay);
			}
		}
	}

	/// <summary>
	/// With Replays [A,B,C], the new replay R goes in at index 1, giving [A,R,B,C]; that exceeds 3,
	/// so C is dropped, leaving [A,R,B]. An empty list simply gets R at index 0.
	/// </summary>
	private void SaveRecording(Replay _replay)
	{
		if (_replay == null)
			return;
		Replays.Insert(Replays.Count < UnremovedReplayCount ? 0 : UnremovedReplayCount, _replay);
		if (Replays.Count > MaxReplayCount)
			Replays.RemoveAt(Replays.Count - 1);
	}

	#region Input

	enum InputType : byte
	{
		Frame,
		MousePosition,
		MouseClick,
		MouseWheel
	}

	public bool IsRecording { get; private set; }
	private Replay replay;

	public bool IsPlaying { get; private set; }

	private long timeStart;

	/// <summary>
	/// With the default argument it only logs and returns, so OnLoaded's call with false is the
	/// path that actually records.
	/// </summary>
	public void StartRecording(bool _autosave = true)
	{
		if (_autosave)
		{
			Debug.Log("Can't start a recording - saving is disabled");
			return;
		}
		
		IsRecording = true;
		if (_autosave)
			Player.Current.Save();

		replay = new Replay();
		replay.ReadSettings();

		if (!_autosave)
			replay.RandomSeed = lastSeed;

		// Snapshots the current mouse state so that Update logs only changes from here on.
		mousePos = UnityEngine.Input.mousePosition;
		mouseClick = UnityEngine.Input.GetMouseButton(0);
		touchCount = UnityEngine.Input.touchCount;
		for (int i = touchCount - 1; i >= 0; i--)
		{
			touches[i] = UnityEngine.Input.GetTouch(i);
		}

		stream = new MemoryStream();
		timeStart = DateTime.Now.Ticks;
	}

	/// <summary>
	/// Zips the log so far without ending the recording. The raw bytes are base64-encoded under
	/// entry "log", and the zip itself is base64-encoded into replay.Stream.
	/// </summary>
	public Replay GetRecording()
	{
		if (!IsRecording)
		{
			return null;
		}
		var z = new zipLoader();

		var loaded = z.getZip("CityBuilderFile",
			new Dictionary<string, string>()
			{
				{"log", Convert.ToBase64String(stream.ToArray())}
			});
		Debug.Log("Zipped size: " + loaded.Length + "bytes");
		replay.Stream = Convert.ToBase64String(loaded);

		return replay;
	}

	public Replay StopRecording()
	{
		if (!IsRecording)
		{
			return null;
		}
		
		var ret = GetRecording();

		IsRecording = false;
		stream.Close();
		stream = null;

		return ret;
	}

	private Replay replayPlaying;

	/// <summary>
	/// Any recording in progress is stopped and discarded, not saved, before playback starts.
	/// </summary>
	public void Play(Replay _replay)
	{
		StopRecording();
		StartCoroutine(CPlay(_replay));
	}
	
	public class RandomInfo
	{
		public float Value;
		public string StackTrace;
		public int Seed;
	}

	private void UpdateMouseState()
	{
		switch (Mimenia.SDK.Input.GetMouseButtonState(0))
		{
			case Mimenia.SDK.Input.MouseState.Down:
				Debug.Log("Mouse state: Held");
				Mimenia.SDK.Input.SetMouseButton(0, Mimenia.SDK.Input.MouseState.Held);
				break;
			case Mimenia.SDK.Input.MouseState.Up:
				Debug.Log("Mouse state: NotPressed");
				Mimenia.SDK.Input.SetMouseButton(0, Mimenia.SDK.Input.MouseState.NotPressed);
				break;
		}
	}

	private System.Collections.IEnumerator CPlay(Replay _replay)
	{
		zipLoader z = new zipLoader();

		var loadFrom = Convert.FromBase64String(_replay.Stream);
		bool doneNorm = z.LoadZip(loadFrom, "CityBuilderFile");
		if (!doneNorm)
		{
			Debug.LogError("Error loading steam!");
			yield break;
		}
		var strm = Convert.FromBase64String(z.loaded["log"]);
		loadFrom = Convert.FromBase64String(_replay.Savedata);
		// The save data is unpacked under "CityBuilderFile" for the current player, otherwise
		// under the player's UserId, and the same key is used for Player.Load below.
		doneNorm = z.LoadZip(loadFrom, Player.IsCurrent() ? "CityBuilderFile" : Player.UserId);
		if (!doneNorm)
		{
			Debug.LogError("Error loading replay savedata!");
			yield break;
		}

		Debug.Log("Loading replay savegame");
		
		replayPlaying = _replay;

		IsPlaying = true;
		Mimenia.SDK.Input.ManualInputMode = true;

		currentValuesList = new List<RandomInfo>();
		randomValues.Insert(0, currentValuesList);

		StartCoroutine(GameCamera.instance.Start());

		Debug.Log("Setting seed before load");
		// SetSeed is subscribed only around this load, so the recorded seed is applied just before
		// loading and random draws are logged from then on.
		Player.OnBeforeLoad += SetSeed;
		yield return Player.Load(z.loaded, Player.IsCurrent() ? "CityBuilderFile" : Player.UserId);
		Player.OnBeforeLoad -= SetSeed;
		
		Debug.Log("Loaded");

		long startTime = DateTime.Now.Ticks/msSample;
		int pos = 0;
		// Each record is a one-byte InputType tag followed by its payload, and records are
		// consumed in the same order Update wrote them.
		while (pos < strm.Length)
		{
			var code = (InputType) strm[pos++];
			switch (code)
			{
				case InputType.Frame:
					float dt = StreamReadFloat(strm, ref pos);
				
					// Waits one frame and then applies the recorded delta time; events that follow
					// this tag take effect during that frame.
					yield return null;
					UpdateMouseState();
					Debug.Log("Overriding delta time from " + Time.deltaTime + " to " + dt);
					Time.deltaTime = dt;
					Time.smoothDeltaTime = dt;
					Time.unscaledDeltaTime = dt;
				
					break;
				case InputType.MouseClick:
					var newState = (Mimenia.SDK.Input.MouseState) (strm[pos++] > 0 ? 0 : 2);
					Debug.Log("Mouse state: " + newState);
					Mimenia.SDK.Input.SetMouseButton(0, newState);
					break;
				case InputType.MousePosition:
					ushort xx = StreamReadUShort(strm, ref pos);
					ushort yy = StreamReadUShort(strm, ref pos);
					Mimenia.SDK.Input.mousePosition = new Vector3(xx, yy, 0);
					Debug.Log("Mouse pos: " + xx + ", " + yy);
					break;
				case InputType.MouseWheel:
					float val = StreamReadFloat(strm, ref pos);
					Mimenia.SDK.Input.SetAxis("Mouse ScrollWheel", val);
					Debug.Log("Mouse wheel: " + val);
					break;
			}
		}
		
		Random.OnNext -= OnNext;
		IsPlaying = false;
		Mimenia.SDK.Input.ManualInputMode = false;
	}

	/// <summary>
	/// Runs from OnBeforeLoad during playback and starts logging each random draw into
	/// currentValuesList.
	/// </summary>
	private void SetSeed(Player _player, bool _b)
	{
		Debug.Log("Setting seed");
		Random.seed = replayPlaying.RandomSeed;
		Random.OnNext += OnNext;
	}

	private void OnNext(float _f, string _trace)
	{
		currentValuesList.Add(new RandomInfo()
		{
			Value = _f,
			StackTrace = _trace,
			Seed = Random.seed
		});
	}

	/// <summary>
	/// Returns the value at the old position and advances by 4; for example, position 1 reads bytes
	/// 1 to 4 and leaves position at 5.
	/// </summary>
	private float StreamReadFloat(byte[] _stream, ref int _position)
	{
		return BitConverter.ToSingle(_stream, (_position += 4) - 4);
	}

	private ushort StreamReadUShort(byte[] _stream, ref int _position)
	{
		return BitConverter.ToUInt16(_stream, (_position += 2) - 2);
	}

	private int StreamReadInt(byte[] _stream, ref int _position)
	{
		return BitConverter.ToInt32(_stream, (_position += 4) - 4);
	}

	/// <summary>
	/// Each frame record is 5 bytes: the tag plus a 4-byte float delta time.
	/// </summary>
	private void WriteFrameInfo()
	{
		stream.WriteByte((byte) InputType.Frame);
		stream.Write(Time.deltaTime);
	}

	#region Mouse Position

	private static Vector3 mousePos;

	/// <summary>
	/// Writes the tag and two ushort coordinates (5 bytes), so coordinates are truncated to whole
	/// numbers.
	/// </summary>
	private void WriteMousePos()
	{
		if (!UnityEngine.Input.GetMouseButton(0))
			return;
		stream.WriteByte((byte)(InputType.MousePosition));
		stream.Write((ushort)(mousePos.x));
		stream.Write((ushort)(mousePos.y));
		Debug.Log("Wrote mouse positon. Took 5 bytes. Total: " + stream.Length);
	}

	#endregion
	#region Mouse Click

	private static bool mouseClick;

	private void WriteMouseClick()
	{
		stream.WriteByte((byte) InputType.MouseClick);
		stream.WriteByte((byte) (mouseClick ? 1 : 0));
		Debug.Log("Wrote mouse pressed: " + mouseClick + ". Took 2 bytes. Total: " + stream.Length);
	}

	#endregion
	#region Mouse Scroll

	private static float wheelAxis = 0;

	#endregion
	#region Touch

	private static int touchCount = 0;
	private static Touch[] touches = new Touch[5];

	#endregion

	/// <summary>
	/// Runs every frame while recording. Mouse position is logged only while the button is held and
	/// the pointer has moved more than about 2.2 pixels (squared distance over 5). A click record
	/// is written only when the button state changes.
	/// </summary>
	void Update()
	{
		if (!IsRecording)
			return;

		WriteFrameInfo();

		bool mouseButtonPressed = UnityEngine.Input.GetMouseButton(0);
		if (mouseButtonPressed)
		{
			if ((mousePos - UnityEngine.Input.mousePosition).sqrMagnitude > 5)
			{
				mousePos = UnityEngine.Input.mousePosition;
				WriteMousePos();
			}
		}
		if (mouseClick != mouseButtonPressed)
		{
			mouseClick = mouseButtonPressed;
			WriteMouseClick();
		}

	}

	#endregion

	private List<RandomInfo> currentValuesList;
}

public static class _MemoryStreamHelper
{
	/// <summary>
	/// Writes the low byte first, then the high byte.
	/// </summary>
	public static void Write(this MemoryStream _stream, ushort _value)
	{
		_stream.WriteByte((byte) _value);
		_stream.WriteByte((byte) (_value >> 8));
	}

	/// <summary>
	/// Writes 4 bytes, lowest first, shifting the value by 8 bits for each following byte.
	/// </summary>
	public static void Write(this MemoryStream _stream, int _value)
	{
		_stream.WriteByte((byte) _value);
		for (int i = 0; i < 3; i++)
		{
			_stream.WriteByte((byte) (_value >>= 8));
		}
	}

	public static void Write(this MemoryStream _stream, float _value)
	{
		_stream.Write(BitConverter.GetBytes(_value), 0, sizeof(float));
	}
}
