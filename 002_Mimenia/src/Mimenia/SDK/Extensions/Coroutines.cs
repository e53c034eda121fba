using System;
using System.Collections;
using UnityEngine;

namespace Mimenia.SDK.Extensions
{
	// The routines behind the timing helpers (Extensions.CallTimeout, Extensions.SetAfter).
	public static class Coroutines
	{
		// Waits _delay seconds of game time, or one frame when _delay is not positive, then runs
		// the action.
		public static IEnumerator Timeout(Action _action, float _delay)
		{
			if (_delay > 0f) yield return new WaitForSeconds(_delay);
			else yield return null;
			if (_action != null) _action();
		}
	}
}
