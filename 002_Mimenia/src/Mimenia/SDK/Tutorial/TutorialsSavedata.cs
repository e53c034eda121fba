using System.Collections.Generic;

namespace Mimenia.SDK.Tutorial
{
	// The part of the profile that keeps how often each tutorial has been played through, by the
	// tutorial's name.
	public class TutorialsSavedata : PlayerStored
	{
		public const string NameShort = "tut";
		public const string NameFull = "Tutorials";

		private readonly Dictionary<string, int> playCounts = new Dictionary<string, int>();

		public int GetPlayCount(string _tutorial)
		{
			int count;
			return _tutorial != null && playCounts.TryGetValue(_tutorial, out count) ? count : 0;
		}

		public void SetPlayCount(string _tutorial, int _count)
		{
			if (_tutorial == null)
			{
				return;
			}
			if (_count > 0)
			{
				playCounts[_tutorial] = _count;
			}
			else
			{
				playCounts.Remove(_tutorial);
			}
		}

		public override JsonObject Serialize()
		{
			// Nothing is written while no tutorial has been played through.
			if (playCounts.Count == 0)
			{
				return null;
			}
			var counts = new JsonObject();
			foreach (KeyValuePair<string, int> pair in playCounts)
			{
				counts[pair.Key] = pair.Value;
			}
			var result = new JsonObject();
			result["pc"] = counts;
			return result;
		}

		public override void Deserialize(JsonObject _data)
		{
			playCounts.Clear();
			JsonObject counts = _data.Get<JsonObject>("pc");
			if (counts == null)
			{
				return;
			}
			foreach (string key in counts.Keys)
			{
				SetPlayCount(key, counts.Get(key, 0));
			}
		}
	}
}
