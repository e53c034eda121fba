/*
 * Tutorial animation names; only Settings is declared.
 */
namespace Mimenia.SDK.Tutorial
{
	public enum TraningAnimationEnum
	{
		Settings
	}
}
