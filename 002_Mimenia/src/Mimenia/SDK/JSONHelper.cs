using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Numerics;
using Newtonsoft.Json;

namespace Mimenia.SDK
{
	// Reads typed values out of a JsonObject, which may be null. Parsed integers are long (ulong or
	// double past its range) and other numbers double; any stored number or enum converts to the
	// numeric or enum type asked for, and a missing, null or unconvertible value gives the default.
	public static class JSONHelper
	{
		public static T Get<T>(this JsonObject _data, string _key)
		{
			return Get(_data, _key, default(T));
		}

		public static T Get<T>(this JsonObject _data, string _key, T _default)
		{
			object value;
			if (_data == null || _key == null || !_data.TryGetValue(_key, out value)) return _default;
			return ConvertTo(value, _default);
		}

		// Leaves _value as it is when the key is missing or unconvertible.
		public static void Get<T>(this JsonObject _data, string _key, ref T _value)
		{
			_value = Get(_data, _key, _value);
		}

		// A new T when the value is missing, so the result is never null.
		public static T GetForced<T>(this JsonObject _data, string _key) where T : new()
		{
			T value = Get(_data, _key, default(T));
			return value != null ? value : new T();
		}

		internal static T ConvertTo<T>(object _value, T _default)
		{
			if (_value is T) return (T)_value;
			if (_value == null) return _default;
			Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			try
			{
				if (type.IsEnum)
				{
					if (_value is string) return (T)Enum.Parse(type, (string)_value, true);
					return (T)Enum.ToObject(type, Convert.ToInt64(_value, CultureInfo.InvariantCulture));
				}
				if (_value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
					return (T)Convert.ChangeType(_value, type, CultureInfo.InvariantCulture);
			}
			catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
			{
			}
			return _default;
		}

		// JsonObject, JsonArray, string, long, double, bool or null; null also for null, empty or
		// invalid text.
		internal static object Parse(string _json)
		{
			if (string.IsNullOrEmpty(_json)) return null;
			try
			{
				using (var reader = new JsonTextReader(new StringReader(_json)))
				{
					reader.DateParseHandling = DateParseHandling.None;
					reader.FloatParseHandling = FloatParseHandling.Double;
					reader.MaxDepth = null;
					object result = ReadValue(reader, Next(reader));
					// Throws on anything but comments after the root value.
					while (reader.Read()) { }
					return result;
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		private static JsonToken Next(JsonReader _reader)
		{
			do
			{
				if (!_reader.Read()) throw new JsonReaderException("Unexpected end of JSON");
			}
			while (_reader.TokenType == JsonToken.Comment);
			return _reader.TokenType;
		}

		private static object ReadValue(JsonReader _reader, JsonToken _token)
		{
			switch (_token)
			{
				case JsonToken.StartObject:
					var obj = new JsonObject();
					while (Next(_reader) == JsonToken.PropertyName)
					{
						var key = (string)_reader.Value;
						obj[key] = ReadValue(_reader, Next(_reader));
					}
					return obj;
				case JsonToken.StartArray:
					var array = new JsonArray();
					for (JsonToken token = Next(_reader); token != JsonToken.EndArray; token = Next(_reader))
						array.Add(ReadValue(_reader, token));
					return array;
				case JsonToken.Integer:
					if (!(_reader.Value is BigInteger)) return _reader.Value;
					var big = (BigInteger)_reader.Value;
					return big >= ulong.MinValue && big <= ulong.MaxValue ? (object)(ulong)big : (double)big;
				case JsonToken.Float:
				case JsonToken.String:
				case JsonToken.Boolean:
					return _reader.Value;
				case JsonToken.Null:
				case JsonToken.Undefined:
					return null;
				default:
					throw new JsonReaderException("Unexpected token " + _token);
			}
		}

		// Null when a value cannot be written.
		internal static string ToJson(object _value)
		{
			try
			{
				using (var text = new StringWriter(CultureInfo.InvariantCulture))
				{
					using (var writer = new JsonTextWriter(text)) WriteValue(writer, _value);
					return text.ToString();
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		private static void WriteValue(JsonWriter _writer, object _value)
		{
			if (_value == null || _value is string)
				_writer.WriteValue((string)_value);
			else if (_value is Enum)
				_writer.WriteValue(Convert.ChangeType(_value, Enum.GetUnderlyingType(_value.GetType()), CultureInfo.InvariantCulture));
			else if (_value is IDictionary)
			{
				_writer.WriteStartObject();
				foreach (DictionaryEntry pair in (IDictionary)_value)
				{
					_writer.WritePropertyName(Convert.ToString(pair.Key, CultureInfo.InvariantCulture));
					WriteValue(_writer, pair.Value);
				}
				_writer.WriteEndObject();
			}
			else if (_value is IEnumerable)
			{
				_writer.WriteStartArray();
				foreach (object item in (IEnumerable)_value) WriteValue(_writer, item);
				_writer.WriteEndArray();
			}
			// Numbers, bool and char; an unsupported type throws JsonWriterException.
			else _writer.WriteValue(_value);
		}
	}
}
