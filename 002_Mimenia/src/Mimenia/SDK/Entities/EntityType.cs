/*
 * An empty enum; only the default zero value exists.
 */
namespace Mimenia.SDK.Entities
{
	public enum EntityType
	{
	}
}
