/*
 * Per-player store of arbitrary keyed values, saved as one JSON object. Other code can register a
 * pair of callbacks under a key. On save each serializer writes a fresh value into the store, and
 * on load each deserializer receives its key's value, or null. Registrations are static and shared
 * by all players, while the data lives on each player's PlayerData component.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Mimenia.SDK;
using UnityEngine;

public class PlayerData : PlayerStored
{
	public const string NameShort = "cdt";
	public const string NameFull = "Custom Data";

	private class Serializator
	{
		public SerializatorDelegate<object> Serialize;
		public DeserializatorDelegate<object> Deserialize;

		public Serializator(SerializatorDelegate<object> _serialize, DeserializatorDelegate<object> _deserialize)
		{
			Serialize = _serialize;
			Deserialize = _deserialize;
		}
	}

	public delegate void DeserializatorDelegate<in T>(Player _player, T _data);
	public delegate T SerializatorDelegate<out T>(Player _player);

	private static readonly Dictionary<string, Serializator> CustomSerializers = new Dictionary<string, Serializator>();

	private JsonObject currentData = new JsonObject();

	public static bool SerializationSubscribe<T>(string _key, SerializatorDelegate<T> _onSerialize, DeserializatorDelegate<T> _onDeserialize)
	{
		// A key registers once; a duplicate returns false until the key is unsubscribed.
		if (CustomSerializers.ContainsKey(_key)) return false;

		// Typed callbacks are wrapped as object callbacks, converting the loaded value with
		// Cast<T>; a null callback stays null, so that direction is skipped.
		SerializatorDelegate<object> serialize = _onSerialize != null ? _player => _onSerialize.Invoke(_player) : (SerializatorDelegate<object>)null;
		DeserializatorDelegate<object> deserialize = _onDeserialize != null ? (_player, _data) => _onDeserialize.Invoke(_player, _data.Cast<T>()) : (DeserializatorDelegate<object>)null;
		CustomSerializers.Add(_key, new Serializator(serialize, deserialize));
		return true;
	}

	public static void SerializationUnsubscribe(string _key)
	{
		CustomSerializers.Remove(_key);
	}

	protected static PlayerData Get(Player _player = null)
	{
		if (_player == null) _player = Player.Current;
		return _player.GetComponent<PlayerData>();
	}

	public static void ClearData(string _key = null, Player _player = null)
	{
		var self = Get(_player);
		if (self != null)
		{
			if (_key != null) self.currentData.Remove(_key);
			else self.currentData.Clear();
		}
	}

	/// <summary>
	/// Получить из сохранения
	/// </summary>
	[CanBeNull]
	public static T Get<T>(string _key, bool _refresh = false, Player _player = null)
	{
		if (_player == null) _player = Player.Current;
		var self = Get(_player);
		if (self != null)
		{
			if (!_refresh) return self.currentData.Get<T>(_key);
			else
			{
				var serializer = CustomSerializers.ContainsKey(_key) ? CustomSerializers[_key] : null;
				// With _refresh, a registered serializer is asked for the live value instead of
				// the last stored one.
				return serializer != null && serializer.Serialize != null ? serializer.Serialize(_player).Cast<T>() : self.currentData.Get<T>(_key);
			}
		}
		return default(T);
	}
	public static void Set(string _key, object _object, Player _player = null)
	{
		var self = Get(_player);
		if (self == null) return;
		self.currentData[_key] = _object;
	}

	public override JsonObject Serialize()
	{
		foreach (KeyValuePair<string, Serializator> pair in CustomSerializers)
		{
			// Live values are written into currentData itself, so Get sees them afterwards too.
			if (pair.Value.Serialize != null) currentData.Replace(pair.Key, pair.Value.Serialize(Player));
		}
		return currentData;
	}

	public override void Deserialize(JsonObject _data)
	{
		currentData = _data;

		foreach (KeyValuePair<string, Serializator> pair in CustomSerializers)
		{
			if (pair.Value.Deserialize != null) pair.Value.Deserialize(Player, _data != null && _data.ContainsKey(pair.Key) ? _data[pair.Key] : null);
		}

		// The callbacks above see the data as given, possibly null; only afterwards is an empty
		// object put in place so that later Set and Get calls have a store.
		if (currentData == null) currentData = new JsonObject();
	}
}
