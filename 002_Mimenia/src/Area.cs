/*
 * Represents one unlockable map zone and keeps the pathfinding grid, the simple map and its owned
 * entities in step with its lock state. Set stores the state. On its first call it also claims the
 * grid nodes inside ZoneBorder and stamps them with Index. Apply then recomputes clickability here
 * and in neighbours, and raises OnUnlocked and the static OnGlobalUnlocked; the static constructor
 * hooks ReenableEntities to the latter.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Pathfinding;
using UnityEngine;

[ExecuteInEditMode]
public class Area : MonoBehaviour
{
	public enum AreaMode
	{
		Normal,
		Frozen,
		Blocker
	}

	public static readonly Dictionary<ushort, Area> entity2area;
	[NonSerialized]
	public Transform Transform;

	private List<GridNode> nodes;

	public AreaMode Mode;
	[Tooltip("Если проставлена, то зона будет открыта по-умолчанию.")]
	public bool UnlockedByDefault;
	[Tooltip("По зоне можно кликать, даже если соседи не открыты")]
	public bool EnabledForClick;

	public Vector3 Size;

	[SerializeField, HideInInspector, Obsolete]
	public BoxCollider zoneBorder;

	[SerializeField]
	private int index = -1;
	[Tooltip("Минимальный уровень для покупки")]
	public byte Level = 1;
	[Tooltip("Стоимость разблокирования зон в монетах")]
	public int Price = 100;
	[HideInInspector]
	[Tooltip("Группы, к которым относится территория")]
	public uint GroupMask = 1;
	[SerializeField, Tooltip("Связанные зоны, которые не контактируют напрямую")]
	private Area[] CustomNeighbours = new Area[0];
	public List<Area> Neighbours = new List<Area>(0);
	public ushort[] OwnedEntities = new ushort[0];

	static Area()
	{
		entity2area = new Dictionary<ushort, Area>(200);
		OnGlobalUnlocked += ReenableEntities;
	}

	public event Action<bool> OnUnlocked;
	public static event Action<Area, bool> OnGlobalUnlocked;

	public static AreaManager AreaManager { get { return global::AreaManager.instance; } }
	/// <summary>
	/// -1 means no id yet: the first read takes the manager's next free id and keeps it in the
	/// serialized field.
	/// </summary>
	public int Index { get { if (index == -1) index = global::AreaManager.instance.GetFreeID(); return index; } }

	/// <summary>
	/// Only a locked zone next to an unlocked neighbour can be opened; Find returns that neighbour
	/// or null, which Unity converts to bool.
	/// </summary>
	public bool EnabledForOpen { get { return !Unlocked && Neighbours.Find(_a => _a.Unlocked); } }
	public static Area GetDefaultArea(ushort _istanceId) { return entity2area.GetOrDefault(_istanceId); }

	/// <summary>
	/// Получение территории со статуса "разблокирована"/"закрыто на замок"
	/// </summary>
	public bool Unlocked { get; private set; }

	public Item[] ItemPrice { get { return new[] { new Item(ItemDatabase.instance.basicCurrency, Price) }; } }

	public List<GridNode> Nodes { get { return nodes; } }

	public Vector3 Center { get { return Transform.position; } set { Transform.position = value; } }
	public Bounds ZoneBorder { get { return new Bounds(Transform.position, Size); } set { Transform.position = value.center; Size = value.size; } }

	/// <summary>
	/// Можно ли раскрыть эту зону
	/// </summary>
	public bool IsClickable { get; private set; }

	private void Awake()
	{
		Transform = transform;

		foreach (var id in OwnedEntities) entity2area.Replace(id, this);
	}

	private static void ReenableEntities(Area _area, bool _b)
	{
		var entities = Player.Active.Entities;
		foreach (var id in _area.OwnedEntities)
		{
			var e = entities.GetEntityByID(id);
			if (e == null) continue;
			var c = e.GetData<ComponentMapObjectData>();
			if (c == null) continue;

			c.IsClickableSet(_area, _b);
			// Frozen zones leave their entities non-draggable whichever state was passed.
			if (_area.Mode == AreaMode.Frozen) c.IsDraggable = false;
		}
	}

	/// <summary>
	/// Изменение состояния зоны
	/// </summary>
	public void Set(bool _unlocked, bool _applyColliders = true)
	{
		Unlocked = _unlocked;

		// Nodes are gathered and stamped only on the first Set; later calls just change the state.
		if (nodes == null)
		{
			GetNodes();
			ApplyNavArea(Index);
		}
		if (_applyColliders) Apply();
	}

	public void ToggleHighlight(bool show)
	{
		if (show) AreaHighlight.instance.ShowHighlight(nodes);
		else AreaHighlight.instance.HideHighlight();
	}

	/// <summary>
	/// Применить состояния территории на карте
	/// </summary>
	public void Apply(bool _recursive = true)
	{
		ApplyUnlockStatus();

		// Neighbours are refreshed because their EnabledForOpen reads this zone's state; they get
		// ApplyUnlockStatus only, so the update spreads no further.
		if (_recursive) foreach (var neighbour in Neighbours) neighbour.ApplyUnlockStatus();
	}

	private void ApplyUnlockStatus()
	{
		// && binds before ||, so an unlocked zone is never clickable and its object is
		// deactivated; a locked one is clickable if EnabledForClick is set or a neighbour is open.
		IsClickable = !Unlocked && EnabledForClick || EnabledForOpen;
		gameObject.SetActive(IsClickable);
		// Frozen and Blocker zones never enter AreasUnlocked.
		if (Mode == AreaMode.Normal)
		{
			if (Unlocked) global::AreaManager.instance.AreasUnlocked.AddOnce(this);
			else global::AreaManager.instance.AreasUnlocked.Remove(this);
		}
		OnUnlocked.Execute(Unlocked);
		OnGlobalUnlocked.Execute(this, Unlocked);
	}

	private void GetNodes()
	{
		var gridNodes = AstarPath.active.astarData.gridGraph.GetNodesInArea(ZoneBorder);

		nodes = new List<GridNode>(gridNodes.Count);
		foreach (var pNode in gridNodes) nodes.Add(pNode as GridNode);
	}

	private void ApplyNavArea(int index)
	{
		foreach (var node in nodes)
			node.area = index;

		MapSimple.Instance.AreaSet(ZoneBorder, index);
	}

	public bool IsInside(Vector3 _position)
	{
		return _position.IsInside(ZoneBorder);
	}

	public bool IsInside(Bounds _bounds)
	{
		// Shrinking by 0.05 per axis means bounds that only touch the zone edge do not count as
		// inside.
		return ZoneBorder.Intersects(new Bounds(_bounds.center, _bounds.size - Vector3.one * 0.05f));
	}
}
