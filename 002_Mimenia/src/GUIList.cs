/*
 * Pools instances of a prefab under this transform as GUIItem entries, reusing hidden ones before
 * creating new ones. RefreshList and Clear switch the first N entries on and the rest off, while
 * GetItem and getElement hand out single entries; nothing here removes entries, so the list only
 * grows.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class GUIItem : MonoBehaviour {
[HideInInspector]
	public int index;
}

public class GUIList : MonoBehaviour {

	public List<GUIItem> entries = new List<GUIItem>();
	[SerializeField]
	private Transform prefab;
	public Transform grid;

	public GUIItem this[int index] {
		get { return entries[index]; }
	}

	public int count {
		get { return entries.Count; }
	}

	public void RefreshList(int amount) {
		ActivateAvailableObjects(amount);
		// Creates the shortfall after all existing entries are on; e.g. 3 entries with amount 5
		// adds two active items with index 3 and 4.
		if (entries.Count < amount) for (int i = amount - entries.Count; i-- > 0; ) AddItemObject();
	}
	
	private void ActivateAvailableObjects(int amount) {
		// Clamped to the list length; e.g. 3 entries and amount 1 leaves entry 0 on and entries 1
		// and 2 off.
		if (entries.Count < amount) amount = entries.Count;

		for (int i = 0; i < amount; i++) entries[i].gameObject.SetActive(true);
		for (int i = amount; i < entries.Count; i++) if (entries[i] != null) entries[i].gameObject.SetActive(false);
	}
	
	private GUIItem AddItemObject(bool gameObjActive = true) {
		// Parented to this object, not to grid, with scale and position reset.
		Transform t = Instantiate(prefab) as Transform;

		t.SetParent(this.transform);
		t.localScale = Vector3.one;
		t.localPosition = Vector3.zero;

		GUIItem item = t.gameObject.GetComponent<GUIItem>();
		// The index equals the item's position in entries.
		item.index = entries.Count;
		item.gameObject.SetActive(gameObjActive);
		entries.Add(item);
		return item;
	}

	public GUIItem GetItem() {
		// The first entry not active in the hierarchy counts as free.
		GUIItem freeElem = entries.Find(e => e.gameObject.activeInHierarchy == false);

		if (freeElem == null) {
			freeElem = AddItemObject();
		} else {
			freeElem.gameObject.SetActive(true);
		}

		return freeElem;
	}

	public GUIItem getHiddenElement(int pNo, bool gameObjActive = true) {
		// An index past the end throws; a null slot is answered with a new item appended at the
		// end, not placed at pNo.
		GUIItem _item = entries[pNo];

		if (_item == null) {
			return AddItemObject(gameObjActive);
		} else {
			_item.gameObject.SetActive(gameObjActive);
			return _item;
		}
	}

	public GUIItem getElement(int pNo, bool gameObjActive = true) {
		if (entries.Count > pNo) return getHiddenElement(pNo, gameObjActive);
		else return AddItemObject(gameObjActive);
	}

	public void Clear(int amount = 0) {
		if (amount > 0 & entries.Count <= 0)
			amount = 0;
		ActivateAvailableObjects(amount);
	}
}
