using Mimenia.SDK;
using Mimenia.SDK.Items;
using UnityEngine;

// Where the resources that change hands are shown: a drop flies from an object of the map into
// its HUD counter, a use flies out of the counter to this container's place on the HUD. It only
// shows them; the items are added or taken by whoever pays. The current player's gains are shown as their end
// effects ask (PlayerItems.ItemUpdatedEventEnd): from the object they come from (Normal, Drop), from that object's
// place with no projection to the screen (DropNoProject), or not at all (Hidden, Special).
public class DropContainer : MonoBehaviour
{
	public static DropContainer Instance;

	private void Awake()
	{
		Instance = this;
		PlayerItems.ItemUpdatedEventEndGlobal += OnItemUpdated;
	}

	private void OnDestroy()
	{
		PlayerItems.ItemUpdatedEventEndGlobal -= OnItemUpdated;
		if (Instance == this)
		{
			Instance = null;
		}
	}

	private void OnItemUpdated(Player _player, int _id, int _count, GameObject _object, DisplayType _type, bool _isFirstItem)
	{
		if (!_player.IsCurrent() || _count <= 0 || _type == DisplayType.Hidden || _type == DisplayType.Special)
		{
			return;
		}
		if (_object != null && _type != DisplayType.DropNoProject)
		{
			Drop(_id, _count, _object);
		}
		else if (HUD.instance != null)
		{
			HUD.instance.SetupResourceParticles(_id, (_object != null ? _object.transform : transform).position, _count, _player.Items.ItemCount(_id));
		}
	}

	// The point of a HUD object as the HUD's camera sees it, on the HUD's plane.
	public static Vector3 GetCameraPoint(Transform _target)
	{
		if (HUD.rect == null)
		{
			return _target.position;
		}
		Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(HUD.Camera, _target.position);
		Vector3 point;
		if (!RectTransformUtility.ScreenPointToWorldPointInRectangle(HUD.rect, screenPoint, HUD.Camera, out point))
		{
			return _target.position;
		}
		return point;
	}

	public void Drop(int _itemId, int _count, GameObject _from)
	{
		if (HUD.instance == null || _count == 0 || _from == null)
		{
			return;
		}
		HUD.instance.SetupResourceParticlesToWorldPoint(_itemId, _from.transform.position, _count, Player.Current.Items.ItemCount(_itemId));
	}

	// A negative count is an amount taken, a positive one an amount given.
	public void Use(int _itemId, int _count)
	{
		if (HUD.instance == null || _count == 0)
		{
			return;
		}
		if (_count < 0)
		{
			HUD.instance.SetupResourceParticles(_itemId, transform.position, -_count);
		}
		else
		{
			HUD.instance.SetupResourceParticles(_itemId, transform.position, _count, Player.Current.Items.ItemCount(_itemId));
		}
	}
}
