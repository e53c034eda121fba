/*
 * Keeps at most one floating tutorial marker per owner key, and groups markers by the transform
 * they point at so that one per transform is on screen. HandBegin, HandAppend and ArrowShow spawn
 * a pooled hand or arrow, Show registers it in Spawns and in the Anchor for its target, and Hide
 * undoes both. One element can hold focus: activating it marks every other element inactive,
 * except that a focused TutorialHand keeps focus over other kinds. All state is static, so every
 * change to activity or visibility is followed by refreshing each Anchor.
 */
using System.Collections.Generic;

using UnityEngine;

using Easing;

public class FloatingGUI : MonoBehaviour {
	public static FloatingGUI instance;

	/// <summary>
	/// Markers sharing one target transform, kept in the order they were shown.
	/// </summary>
	private class Anchor {
		private List<FloatingElement> Items = new List<FloatingElement>();

		public void Add(FloatingElement _element) {
			Items.Add(_element);
			Refresh();
		}
		public void Remove(FloatingElement _element) {
			Items.Remove(_element);
			Refresh();
		}

		public int Count { get { return Items.Count; } }

		/// <summary>
		/// Turns on only the first item that is both active and visible and turns off every other
		/// one; e.g. with [A inactive, B active and visible, C active and visible], only B stays
		/// on.
		/// </summary>
		public void Refresh() {
			if (Items.Count == 0) return;

			bool flag = true;
			for (int i = 0; i < Items.Count; i++)
			{
				if (Items[i].IsActive && Items[i].IsVisible)
				{
					
					Items[i].gameObject.SetActive(flag);
					flag = false;
				}
				else Items[i].gameObject.SetActive(false);
			}
		}
	}

	#region dicts
	/// <summary>
	/// Spawns holds one element per owner; Visibility is stored per owner even before any element
	/// exists; Shown holds an Anchor per target and drops it when emptied; active is the focused
	/// element, or null when all are active.
	/// </summary>
	private static readonly Dictionary<object, FloatingElement> Spawns = new Dictionary<object, FloatingElement>();
	private static readonly Dictionary<object, bool> Visibility = new Dictionary<object, bool>();
    private static readonly Dictionary<Transform, Anchor> Shown = new Dictionary<Transform, Anchor>();
	private static FloatingElement active = null;
	#endregion

	#region Unity stuff
	private void Awake() {
		instance = this;
	}

	private void OnDestroy() {
		instance = null;
	}
	#endregion


	#region core
	/// <summary>
	/// Does nothing for an owner with no element.
	/// </summary>
	public static void SetActive(object _owner) {
		FloatingElement p;
		if (Spawns.TryGetValue(_owner, out p)) {
			SetActive(p);
		}
	}

	private static void SetActive(FloatingElement _elem) {
		if (active == _elem) return;
		// While a hand holds focus, a new non-hand element is marked inactive and hidden by the
		// refresh, and the hand stays current.
		if (active is TutorialHand && !(_elem is TutorialHand)) {
			_elem.IsActive = false; 
			foreach (Anchor a in Shown.Values) a.Refresh(); 
			return;
		}
		foreach (FloatingElement p in Spawns.Values) p.IsActive = false;
		_elem.IsActive = true;
		foreach (Anchor a in Shown.Values) a.Refresh();
		active = _elem;
	}

	/// <summary>
	/// Clears focus and marks every element active, so each anchor again shows its first visible
	/// element.
	/// </summary>
	public static void SetActive() {
		active = null;
		foreach (FloatingElement p in Spawns.Values) p.IsActive = true;
		foreach (Anchor a in Shown.Values) a.Refresh();
	}

	#endregion
	#region Show / Hide API
	public static void HandBegin(object _owner, Transform _target, EaseFunction _easer = null, Vector3 _offset = default(Vector3)) {
		// A null owner falls back to the camera instance as the key, so ownerless calls share one
		// marker.
		if (_owner == null) _owner = GameCamera.instance;
		Hide(_owner);

		if (_target == null) return;
		
		TutorialHand arrow = PoolManager.Pools["gui"].Spawn("FT2Arrow").GetComponent<TutorialHand>();
		arrow.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		arrow.Show();
		arrow.Set(_target, _offset, _easer);
		Show(_owner, _target, arrow);

		// Show has just registered the hand, so this call finds it and takes the Add branch
		// instead of recursing.
		HandAppend(_owner, _target, _easer, _offset);
	}

	/// <summary>
	/// With no element for the owner yet, this falls back to HandBegin, which spawns one and comes
	/// back here once; a null target adds nothing.
	/// </summary>
	public static void HandAppend(object _owner, Transform _target, EaseFunction _easer = null, Vector3 _offset = default(Vector3)) {
		if (_owner == null) _owner = GameCamera.instance;
		FloatingElement arrow = Get(_owner);
		if (arrow != null) {
			if (_target != null) arrow.Add(_target, _offset, _easer);
		}
		else HandBegin(_owner, _target, _easer, _offset);
	}

	public static void ArrowShow(object _owner, Transform _target, Vector3 _offset = default(Vector3), float _rotation = 0) {
		if (_owner == null) _owner = GameCamera.instance;
		Hide(_owner);

		if (_target == null) return;
		
		TutorialArrow arrow = PoolManager.Pools["gui"].Spawn("TutorialArrow").GetComponent<TutorialArrow>();
		arrow.Show();
		arrow.Set(_target, _offset);
		// Rotate takes degrees about the z axis and is applied after Set has placed the arrow.
		arrow.transform.Rotate(0, 0, _rotation);
		Show(_owner, _target, arrow);
	}
	#endregion

	#region lower api

	private static FloatingElement Get(object _owner) {
		return Spawns.GetOrDefault(_owner);
	}

	private static void Show(object _owner, Transform _parent, FloatingElement _arrow) {
		// Dictionary.Add throws when the owner already has an element, which is why each public
		// entry point calls Hide(_owner) first.
		Spawns.Add(_owner, _arrow);

		// Uses any visibility set earlier with SetVisible, or true if none was set.
		_arrow.IsVisible = IsVisible(_owner);

        if (_parent != null) {
			Anchor p;
			if (!Shown.TryGetValue(_parent, out p)) {
				p = new Anchor();
				Shown.Add(_parent, p);
			}
			p.Add(_arrow);
		}
		
		// A newly shown element requests focus, subject to the hand rule in SetActive.
		SetActive(_arrow);
	}

	public static void Hide(object _owner) {
		FloatingElement a = Get(_owner);
		// ReferenceEquals skips Unity's overloaded null check, so an element whose object was
		// destroyed is still unregistered.
		if (!object.ReferenceEquals(a, null))
			Hide(_owner, a.Target, a);
	}
	private static void Hide(object _owner, Transform _parent, FloatingElement _arrow) {
		Spawns.Remove(_owner);
		Anchor p;
		if (_parent != null && Shown.TryGetValue(_parent, out p)) {
			p.Remove(_arrow);
			if (p.Count == 0) {
				Shown.Remove(_parent);
			}
		}
		_arrow.Hide();
		// Losing the focused element returns every remaining element to active.
		if (active == _arrow) SetActive();
	}

	public static void SetVisible(object _owner, bool _isVisible) {
		// Stored even when the owner has no element yet, so a later Show picks it up.
		Visibility.Replace(_owner, _isVisible);
		FloatingElement a;
		if (!object.ReferenceEquals(a = Spawns.GetOrDefault(_owner), null))
			a.IsVisible = _isVisible;

		foreach (Anchor p in Shown.Values) p.Refresh();
	}

	/// <summary>
	/// Forgets the stored preference only; an element already shown keeps its current IsVisible.
	/// </summary>
	public static void ClearVisible(object _owner) {
		Visibility.Remove(_owner);
	}

	public static bool DoesExists(object _owner) {
		return Spawns.ContainsKey(_owner);
	}

	public static Transform GetTarget(object _owner) {
		FloatingElement p = Spawns.GetOrDefault(_owner);
		return object.ReferenceEquals(p, null) ? null : p.Target;
	}

	public static bool IsVisible(object _owner) {
		return Visibility.GetOrDefault(_owner, true);
	}

	#endregion


}
