// Stand-in for NGUI's EventDelegate: a callback kept in a tweener's onFinished list.
public class EventDelegate
{
	public delegate void Callback();

	readonly Callback callback;

	public EventDelegate(Callback call)
	{
		callback = call;
	}

	public bool Execute()
	{
		if (callback == null)
			return false;
		callback();
		return true;
	}
}
