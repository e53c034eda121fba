namespace Mimenia.SDK.GUI
{
	// A view of the PooledScrollPanel: it shows the data entry it is given.
	public interface IPooledScrollPanelItem
	{
		object Entry { get; }

		void Set(object _info, int _index);
	}
}
