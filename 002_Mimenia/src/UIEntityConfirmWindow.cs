using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

// Asks before something is done to a building dropped on a button: shows the building; OK does it,
// closing keeps the building as it is. TWindow is the window itself, which Show finds among the windows.
public abstract class UIEntityConfirmWindow<TWindow> : WindowBase where TWindow : UIEntityConfirmWindow<TWindow>
{
	[SerializeField]
	private Image icon;

	[SerializeField]
	private Button okButton;

	[SerializeField]
	private Button closeButton;

	private EntityBase entity;

	public static void Show(EntityBase _entity)
	{
		TWindow window = GUIManager.Instance.GetWindow<TWindow>();
		if (window != null && _entity != null)
		{
			window.Open(_entity);
		}
	}

	public override bool Open(EntityBase _entity)
	{
		entity = _entity;
		if (icon != null)
		{
			icon.sprite = _entity.EntityData.icon;
		}
		return Open();
	}

	public override void OnOpen()
	{
		okButton.onClick.AddListener(Confirm);
		closeButton.onClick.AddListener(() => Close(false));
		base.OnOpen();
	}

	// Closed without the deed, the building dragged onto the button goes back to where its drag began.
	public override void OnClose()
	{
		okButton.onClick.RemoveAllListeners();
		closeButton.onClick.RemoveAllListeners();
		UIMainInterface.MainInterface.StartCoroutine(UIMainInterface.MainInterface.ResetObject(entity != null));
		entity = null;
		base.OnClose();
	}

	private void Confirm()
	{
		EntityBase confirmed = entity;
		entity = null;
		Close(false);
		if (confirmed != null)
		{
			Confirm(confirmed);
		}
	}

	protected abstract void Confirm(EntityBase _entity);
}
