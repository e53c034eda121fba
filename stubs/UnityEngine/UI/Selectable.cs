// Stand-in for UnityEngine.UI.Selectable: the base of the controls the player presses (Button, InputField). It is
// interactable unless switched off on itself or on a CanvasGroup above it, and as in Unity it takes the pointer-down
// itself, so a press on a control does not go to a pointer-down handler further up.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		[SerializeField] bool m_Interactable = true;

		public bool interactable
		{
			get { return m_Interactable; }
			set { m_Interactable = value; }
		}

		public virtual bool IsInteractable()
		{
			if (!m_Interactable)
				return false;
			for (Transform t = transform; t != null; t = t.parent)
				foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
					if (!group.interactable)
						return false;
			return true;
		}

		// Unity changes the control's pressed look here; nothing is drawn in this stand-in.
		public virtual void OnPointerDown(PointerEventData eventData)
		{
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
		}
	}
}
