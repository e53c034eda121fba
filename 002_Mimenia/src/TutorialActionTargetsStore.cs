/*
 * Saves the owning tutorial's entity and UI targets into one of five numbered slots and loads them
 * back later. Slots live either in a per-root-controller store, which is dropped when that root
 * stops, or in a static global store that outlives it. Clear empties a slot, while Replace, Add
 * and Load create the slot on first use.
 */
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionTargetsStore : TutorialAction
{
    public const string Name = "Targets/StoreTargets";
	
	const int StoreSize = 5;

	public enum StoreAction
	{
		Replace,
		Add,
		Clear,
		Load
	}

	/// <summary>
	/// The range applies only in the inspector; Begin indexes the slot array directly.
	/// </summary>
	[Range(0,StoreSize-1)]
	public int Slot;
	public StoreAction Action;
	public bool UseGlobalStorage;

	private static readonly Dictionary<ITutorialStageController, StoredData[]> Store = new Dictionary<ITutorialStageController, StoredData[]>();
	private static readonly StoredData[] GlobalStore = new StoredData[StoreSize];

	protected override string Autoname()
	{
		return base.Autoname() + ": " + Action + ", Slot " + Slot;
	}

	protected override void Begin()
	{
		Root.OnStopEvent -= OnOwnerStopped;
		Root.OnStopEvent += OnOwnerStopped;

		StoredData[] store;
		if (Action == StoreAction.Clear)
		{
			if (!UseGlobalStorage)
			{
				// A root without a store has nothing to clear, so no store is created here.
				if (Store.TryGetValue(Root, out store))
				{
					store[Slot] = null;
				}
			}
			else
			{
				GlobalStore[Slot] = null;
			}
			Complete();
			return;
		}
		if (!UseGlobalStorage)
		{
			if (!Store.TryGetValue(Root, out store))
			{
				store = new StoredData[StoreSize];
				Store.Add(Root, store);
			}
		}
		else
		{
			store = GlobalStore;
		}
		StoredData storedData = store[Slot];
		if (storedData == null)
		{
			storedData = new StoredData();
			store[Slot] = storedData;
		}

		switch (Action)
		{
			case StoreAction.Replace:
				storedData.Entities.Clear();
				storedData.UI.Clear();
				storedData.Entities.AddRange(Owner.Targets);
				storedData.UI.AddRange(Owner.UITargets);
				break;

			case StoreAction.Add:
				// Appends without removing duplicates: a slot holding A,B plus targets B,C gives
				// A,B,B,C.
				storedData.Entities.AddRange(Owner.Targets);
				storedData.UI.AddRange(Owner.UITargets);
				break;

			case StoreAction.Load:
				Owner.Targets.Clear();
				Owner.UITargets.Clear();

				// The owner lists receive copies of the references, so later changes to them leave
				// the slot intact. Loading a slot that was never filled clears the targets.
				Owner.Targets.AddRange(storedData.Entities);
				Owner.UITargets.AddRange(storedData.UI);
				GameCamera.UpdateRestrictions();

				break;
		}
		Complete();
	}

	private void OnOwnerStopped(ITutorialStageController _tutorialStageController)
	{
		if (!ReferenceEquals(_tutorialStageController, null))
		{
			Store.Remove(_tutorialStageController);
		}
	}

	private class StoredData
	{
		public List<EntityBase> Entities = new List<EntityBase>();
		public List<GameObject> UI = new List<GameObject>();
	}
}
