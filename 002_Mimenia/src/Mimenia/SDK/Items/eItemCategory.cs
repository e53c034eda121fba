namespace Mimenia.SDK.Items
{
	public enum eItemCategory
	{
		Equipment
	}
}
