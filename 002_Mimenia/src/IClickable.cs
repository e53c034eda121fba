using UnityEngine.EventSystems;

// A tap on a map object: GameCamera sends it through ExecuteEvents to the picked object.
public interface IClickable : IEventSystemHandler
{
	void OnTap();
}
