// Stand-in for UnityEngine.UI.LayoutElement: marks a RectTransform as an element of a layout (the game's pooled list
// rows); the game sets none of its sizes.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class LayoutElement : UIBehaviour
	{
	}
}
