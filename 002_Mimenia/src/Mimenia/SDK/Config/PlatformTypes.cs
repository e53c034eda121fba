/*
 * Platform kinds as bit flags that combine with bitwise or.
 */
using System;

namespace Mimenia.SDK.Config
{
	[Flags]
	public enum PlatformTypes
	{
	}
}
