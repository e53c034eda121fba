using UnityEngine.EventSystems;

// A long press held to its end on a map object: GameCamera sends it through ExecuteEvents.
public interface IClickChargeable : IEventSystemHandler
{
	void OnLongPress();
}
