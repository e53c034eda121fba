using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// An item of a building's or a customer's panel that the player drags onto the map (a recipe's
// good, a basket, a tool for garbage, the goods a customer asks for). Starting a drag raises
// UIEventManager.onReciepeDragStart with the item id, the item follows the pointer, and letting
// go puts it back and raises onReciepeDragEnd.
public class DragItemPrefab : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	public Image itemImage;

	[SerializeField]
	private Text countText;

	// The highlight behind the item while it is held.
	[SerializeField]
	private GameObject background;

	// True while the item is being dragged.
	[System.NonSerialized]
	public bool isDrug;

	private int itemId = -1;

	private bool draggable;

	private Vector3 startPosition;

	public int ItemId
	{
		get { return itemId; }
	}

	public void Init(Sprite _icon, EntityCategory _category, bool _draggable, int _itemId)
	{
		Set(_icon, _draggable, _itemId);
		if (countText != null)
		{
			countText.gameObject.SetActive(false);
		}
	}

	// A tool for garbage shows how many of it the player holds.
	public void InitGarbage(Sprite _icon, EntityCategory _category, int _count, bool _draggable, int _itemId)
	{
		Set(_icon, _draggable, _itemId);
		if (countText != null)
		{
			countText.gameObject.SetActive(true);
			countText.text = _count.ToString();
		}
	}

	// The goods of a customer's task: held against asked.
	public void Init(Item _item, QuestTask _task)
	{
		Set(_item.Data.icon, true, _item.id);
		if (countText != null)
		{
			countText.gameObject.SetActive(true);
			countText.text = Player.Current.Items.ItemCount(_item.id) + "/" + _task.itemCount;
		}
	}

	public void ActiveBG(bool _active)
	{
		if (background != null)
		{
			background.SetActive(_active);
		}
	}

	public void OnBeginDrag(PointerEventData _eventData)
	{
		if (!draggable || isDrug)
		{
			return;
		}
		isDrug = true;
		startPosition = transform.localPosition;
		ActiveBG(true);
		UIEventManager.onReciepeDragStart.Execute(itemId);
	}

	public void OnDrag(PointerEventData _eventData)
	{
		if (!isDrug || _eventData == null)
		{
			return;
		}
		RectTransform parent = transform.parent as RectTransform;
		Vector3 point;
		if (parent != null && RectTransformUtility.ScreenPointToWorldPointInRectangle(parent, _eventData.position, _eventData.pressEventCamera, out point))
		{
			transform.position = point;
		}
	}

	// Also called with null when the panel closes during a drag.
	public void OnEndDrag(PointerEventData _eventData)
	{
		if (!isDrug)
		{
			return;
		}
		isDrug = false;
		transform.localPosition = startPosition;
		ActiveBG(false);
		UIEventManager.onReciepeDragEnd.Execute();
	}

	// The building's category comes with the recipe items; the item looks the same for each.
	private void Set(Sprite _icon, bool _draggable, int _itemId)
	{
		itemId = _itemId;
		draggable = _draggable;
		gameObject.SetActive(true);
		if (itemImage != null)
		{
			itemImage.sprite = _icon;
		}
		if (!isDrug)
		{
			ActiveBG(false);
		}
	}
}
