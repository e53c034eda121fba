using System;
using Mimenia.SDK.Entities;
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
		OnWharfLoad.Execute();
	}

	#endregion

	private void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}
}
