using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

// Asks before a building dropped on the storage button is packed: OK takes it off the map into
// the storage (which may ask for a larger storage first), closing keeps it where it is.
public class UIMoveBuildingsInStorage : WindowBase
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
		UIMoveBuildingsInStorage window = GUIManager.Instance.GetWindow<UIMoveBuildingsInStorage>();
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
		okButton.onClick.AddListener(MoveToStorage);
		closeButton.onClick.AddListener(() => Close(false));
		base.OnOpen();
	}

	public override void OnClose()
	{
		okButton.onClick.RemoveAllListeners();
		closeButton.onClick.RemoveAllListeners();
		entity = null;
		base.OnClose();
	}

	private void MoveToStorage()
	{
		EntityBase moved = entity;
		Close(false);
		if (moved != null)
		{
			Player.Current.Entities.AddEntityInStorage(moved);
		}
	}
}
