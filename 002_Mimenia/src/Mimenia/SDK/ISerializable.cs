/*
 * Something that is saved to and loaded from a value of type T.
 */
namespace Mimenia.SDK
{
	public interface ISerializable<T>
	{
		T Serialize();
		void Deserialize(T _data);
	}
}
