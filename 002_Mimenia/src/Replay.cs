using System;
using Mimenia.SDK;
using UnityEngine;

// A recorded session: the save it started from, the random seed and the recorded input, each
// zipped and base64-encoded.
[Serializable]
public class Replay
{
	public string Savedata;
	public string Stream;
	public int RandomSeed;
	public long Time;

	// Takes the start point from the current player: its last save and the current seed.
	public void ReadSettings()
	{
		var player = Player.Current;
		Savedata = player != null ? Convert.ToBase64String(player.ToByte(Player.Sole)) : null;
		RandomSeed = UnityEngine.Random.seed;
		Time = DateTime.Now.Ticks;
	}

	public JsonObject Serialize()
	{
		var result = new JsonObject();
		result["d"] = Savedata;
		result["s"] = Stream;
		result["r"] = RandomSeed;
		result["t"] = Time;
		return result;
	}

	public void Deserialize(JsonObject _data)
	{
		if (_data == null)
			return;
		Savedata = JSONHelper.Get(_data, "d", (string)null);
		Stream = JSONHelper.Get(_data, "s", (string)null);
		RandomSeed = JSONHelper.Get(_data, "r", 0);
		Time = JSONHelper.Get(_data, "t", 0L);
	}
}
