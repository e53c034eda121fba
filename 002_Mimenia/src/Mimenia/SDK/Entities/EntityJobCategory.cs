/*
 * An empty enum; its only value is the default zero.
 */
namespace Mimenia.SDK.Entities
{
	public enum EntityJobCategory
	{
	}
}
