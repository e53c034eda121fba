// Stand-in for UnityEngine.Debug: writes to the console and keeps what was logged, so a caller can read it back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Debug
	{
		public static readonly List<KeyValuePair<LogType, string>> Logged = new List<KeyValuePair<LogType, string>>();
		public static bool Quiet { get; set; }

		static void Write(LogType type, string text)
		{
			Logged.Add(new KeyValuePair<LogType, string>(type, text));
			if (Quiet)
				return;
			if (type == LogType.Log)
				Console.WriteLine(text);
			else
				Console.Error.WriteLine(type + ": " + text);
		}

		public static void Log(object message)
		{
			Write(LogType.Log, message == null ? "Null" : message.ToString());
		}

		/// <summary>
		/// The context is ignored here, while Unity uses it to link the log entry to that object in
		/// the Editor.
		/// </summary>
		public static void Log(object message, Object context)
		{
			Log(message);
		}

		public static void LogFormat(string format, params object[] args)
		{
			Log(string.Format(format, args));
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, message == null ? "Null" : message.ToString());
		}

		public static void LogWarning(object message, Object context)
		{
			LogWarning(message);
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, message == null ? "Null" : message.ToString());
		}

		public static void LogError(object message, Object context)
		{
			LogError(message);
		}

		public static void LogException(Exception exception)
		{
			Write(LogType.Exception, exception.ToString());
		}
	}
}
