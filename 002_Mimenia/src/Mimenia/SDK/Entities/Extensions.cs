using System;

namespace Mimenia.SDK.Entities
{
	// Null-safe invoke of bool-returning events, whose subscribers each vote.
	public static class Extensions
	{
		public enum FuncMode
		{
			// True when any subscriber returns true.
			Any,
			// True when every subscriber returns true.
			All,
		}

		// Every subscriber runs; with none, the result is _default.
		public static bool Execute<T>(this Func<T, bool> _func, T _arg, FuncMode _mode = FuncMode.All, bool _default = true)
		{
			if (_func == null) return _default;
			Delegate[] list = _func.GetInvocationList();
			bool[] results = new bool[list.Length];
			for (int i = 0; i < list.Length; i++) results[i] = ((Func<T, bool>)list[i])(_arg);
			return Combine(results, _mode);
		}

		public static bool Execute<T1, T2, T3>(this Func<T1, T2, T3, bool> _func, T1 _arg1, T2 _arg2, T3 _arg3, FuncMode _mode = FuncMode.All, bool _default = true)
		{
			if (_func == null) return _default;
			Delegate[] list = _func.GetInvocationList();
			bool[] results = new bool[list.Length];
			for (int i = 0; i < list.Length; i++) results[i] = ((Func<T1, T2, T3, bool>)list[i])(_arg1, _arg2, _arg3);
			return Combine(results, _mode);
		}

		private static bool Combine(bool[] _results, FuncMode _mode)
		{
			if (_mode == FuncMode.Any)
			{
				for (int i = 0; i < _results.Length; i++) if (_results[i]) return true;
				return false;
			}
			for (int i = 0; i < _results.Length; i++) if (!_results[i]) return false;
			return true;
		}
	}
}
