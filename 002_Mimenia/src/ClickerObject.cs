using System.Collections.Generic;
using UnityEngine;

// A collectable spawned by a ClickerArea for a prefab group of the ClickerManager (a bee, a
// mushroom, a lost item). A tap hands it to ClickerManager.DoClick, which counts the click, gives
// the drop and frees it from its area.
public class ClickerObject : ClickerObjectBase, IClickable
{
	private static readonly List<ClickerObject> existing = new List<ClickerObject>();

	// Every clicker object now on the map.
	public static IEnumerable<ClickerObject> Existing
	{
		get { return existing; }
	}

	public ClickerManager.PrefabGroup Group { get; private set; }

	public ClickerManager.ClickerObjectInfo Info { get; private set; }

	public ClickerArea Area { get; private set; }

	// Links the object to its group, entry and area; an item entry shows the entry's icon.
	public void Init(ClickerManager.PrefabGroup _group, ClickerManager.ClickerObjectInfo _info, ClickerArea _area)
	{
		Group = _group;
		Info = _info;
		Area = _area;
		if (_info != null && _info.ObjectMode == ClickerManager.ClickerObjectInfo.Mode.Item && _info.Icon != null)
		{
			SpriteRenderer sprite = GetComponentInChildren<SpriteRenderer>();
			if (sprite != null) sprite.sprite = _info.Icon;
		}
	}

	protected virtual void OnEnable()
	{
		if (!existing.Contains(this)) existing.Add(this);
	}

	protected virtual void OnDisable()
	{
		existing.Remove(this);
	}

	public void OnTap()
	{
		if (ClickerManager.Instance == null) return;
		Vector3 position = transform.position;
		if (ClickerManager.Instance.DoClick(this)) PlayPuff(position, "Puff");
	}
}
