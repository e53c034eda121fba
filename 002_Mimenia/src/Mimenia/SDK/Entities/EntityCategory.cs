/*
 * Entity kinds stored in one byte; EntityConnections reads None as no parent category.
 */
namespace Mimenia.SDK.Entities
{
	public enum EntityCategory : byte
	{
		None,
		House,
		Factory,
		Farm,
		Field,
		Decoration,
		Fence,
		Road,
		Administration,
		Firestation,
		Garbage,
		Clicker,
		Citizen,
		Customer,
		Other
	}
}
