using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using UnityEngine;

// The wharf, a part of its building's view: the steamship docks there, and tourists come ashore
// at its navigation point and walk back to its entity when they are done. OnWharfLoad tells the
// ship and the spawner that the wharf's view is there.
public class Wharf : MonoBehaviour, IEntityView
{
	public static Wharf Instance;

	public static event Action OnWharfLoad;

	// Where tourists step ashore and head for; the wharf's own position when not set.
	[SerializeField]
	private Transform navigatePoint;

	public EntityBase EntityWharf { get; private set; }

	public static Vector3 PointNavigateToWharf
	{
		get
		{
			if (Instance == null)
				return Vector3.zero;
			if (Instance.navigatePoint != null)
				return Instance.navigatePoint.position;
			return Instance.transform.position;
		}
	}

	#region IEntityView implementation

	public void Init(EntityBase _base, EntityData _data)
	{
		Instance = this;
		EntityWharf = _base;
		_base.GetData<ComponentMapObjectData>().OnSelectFirst += OnTap;
		OnWharfLoad.Execute();
	}

	#endregion

	// A tap on the wharf: the ship is repaired first (the boat quests' repair), then the ship's
	// next crate is loaded with its goods.
	private bool OnTap(bool _isCurrent)
	{
		QuestManagerBoat boat = Player.Current.GetComponent<QuestManagerBoat>();
		if (!_isCurrent || !boat.TryRepair() || !boat.isReady)
			return _isCurrent;
		QuestInfo crate = boat.ActiveQuests.Find(q => q != null && q.state != QuestState.Complete);
		if (crate != null)
			Payment.Pay(crate.tasks.ToItems(), StatisticTag.QUEST_SHIP, () => boat.complete(crate));
		return true;
	}

	private void OnDestroy()
	{
		if (EntityWharf != null)
			EntityWharf.GetData<ComponentMapObjectData>().OnSelectFirst -= OnTap;
		if (Instance == this)
			Instance = null;
	}
}
