/*
 * Singleton registry of all zones that hands out zone ids, looks zones up by id through
 * areasOrdered and reapplies their states. It also turns clicks on empty map space into zone
 * selection. A click is mapped through MapSimple to a zone id: the first click on a clickable zone
 * selects and highlights it, a second click on the same zone raises OnActivate, and any other
 * click clears the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using UnityEngine;
using Random = UnityEngine.Random;

[ExecuteInEditMode]
public class AreaManager : MonoBehaviour
{
	public static AreaManager instance;
	public static Action OnActivate;
	[NonSerialized]
	public List<Area> AreasUnlocked;

	private Area selectedArea;

	[SerializeField]
	private int maxID = -1;
	public int MaxID { get { return maxID; } }
	/// <summary>
	/// Pre-increments the serialized counter, so from the initial -1 ids start at 0, and nothing
	/// here hands one out twice.
	/// </summary>
	public int GetFreeID() { return maxID += 1; }

	[SerializeField]
	private List<Area> allAreas = new List<Area>();

	[SerializeField]
	private List<Area> areas = new List<Area>();
	public List<Area> Areas { get { return areas; } }

	[SerializeField]
	private Area[] areasOrdered = new Area[0];

	[SerializeField]
	private List<Area> blockers = new List<Area>();
	public List<Area> Blockers { get { return blockers; } }
	public List<Area> AllAreas { get { return allAreas; } }

	public string[] Groups = {"Default"};

	/// <summary>
	/// Поиск территории по указанному ID
	/// </summary>
	public Area this[int _index] { get { return areasOrdered.IsInRange(_index) ? areasOrdered[_index] : null; } }

	public static Area GetArea(int _index) { return instance[_index]; }
	/// <summary>
	/// A missing zone id counts as unlocked.
	/// </summary>
	public static bool GetUnlocked(int _index) { var area = instance[_index]; return area == null || area.Unlocked; }

	private void Awake()
	{
		instance = this;
		AreasUnlocked = new List<Area>(AllAreas.Count);
		GameCamera.OnEmptyClick += OnEmptyClick;
	}

	private void OnDestroy()
	{
		GameCamera.OnEmptyClick -= OnEmptyClick;
	}

	/// <summary>
	/// Обновить состояние визуальной части территорий
	/// </summary>
	public void Apply()
	{
		// Every zone's state is set first, without applying, and only then is clickability
		// recomputed, because EnabledForOpen reads neighbours' states that must already be
		// current.
		foreach (var a in Areas) a.Set(a.Unlocked || a.UnlockedByDefault, false);
		foreach (var a in Blockers) a.Set(a.Unlocked || a.UnlockedByDefault, false);
		foreach (var a in AllAreas) a.Apply(false);
	}

	public void Activate(int areaIndex)
	{
		if (selectedArea == this[areaIndex])
		{
			if (OnActivate != null) OnActivate();
		}
		else
		{
			Select(areaIndex);
		}
	}

	private void Select(int areaIndex)
	{
		if (selectedArea != null)
		{
			Deselect();
		}

		selectedArea = this[areaIndex];
		selectedArea.ToggleHighlight(true);
	}

	private void Deselect()
	{
		if (selectedArea != null)
		{
			selectedArea.ToggleHighlight(false);
			selectedArea = null;
		}
	}

	private void OnEmptyClick()
	{
		// Clicks are ignored unless the active player is the current one.
		if (!Player.Active.IsCurrent()) return;
		var selectionPos = GameCamera.instance.ScreenPointToNavCoord();
		var selected = MapSimple.Instance.AreaGet(selectionPos);

		var area = this[selected];

		// A click outside the areas that can be opened clears the selection; on one it selects it, or
		// activates it when it is the selected one.
		if (area != null && area.IsClickable)
		{
			Activate(selected);
			GUIManager.Instance.OnAreaSelect(area);
		}
		else
		{
			Deselect();
		}
	}

	public static Area FindArea(Vector3 _position)
	{
		return instance[MapSimple.Instance.AreaGet(_position)];
	}
}
