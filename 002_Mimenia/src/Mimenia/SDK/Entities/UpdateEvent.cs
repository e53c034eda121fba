/*
 * Flags, so PerFrame | PerSecond (3) asks for both kinds of update.
 */
using System;

namespace Mimenia.SDK.Entities
{
	[Flags]
	public enum UpdateEvent
	{
		PerFrame = 1,
		PerSecond = 2
	}
}
