/*
 * Item kinds stored in one byte; None is the default value.
 */
namespace Mimenia.SDK.Items
{
	public enum ItemCategory : byte
	{
		None,
		Currency,
		Resource,
		Equipment
	}
}
