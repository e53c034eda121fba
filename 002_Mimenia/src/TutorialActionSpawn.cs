/*
 * Places entities or plain game objects at a configured position for a tutorial, optionally making
 * them the new targets. For entities, it tops up the player's count of the given entry to Count
 * and creates the existing ones' view objects at the position. Spawned game objects are recorded
 * per root controller in SpawnPool, and RootOnStop destroys them when that root stops.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;


public class TutorialActionSpawn : TutorialAction
{
	public const string Name = "Entities/Spawn";
	public enum Option
	{
		Entity, GameObject
	}

	public Option SpawnType;
	public bool SetTarget;

	private static Dictionary<ITutorialStageController,List<GameObject>> SpawnPool = new Dictionary<ITutorialStageController,List<GameObject>>(); 
	
	[DatabaseEntryFilter]
	public EntityData Entity;
	public GameObject Object;
	[VectorPositioner]
	public Vector3 Position;
	[Tooltip("Количество сущностей, которые должны быть на карте.")]
	public byte Count = 1;
	
	protected override void Begin()
	{
		Vector3 resultPosition = Position;

		if (SetTarget)
		{
			Owner.Targets.Clear();
			Owner.UITargets.Clear();
		}
		

		switch (SpawnType)
		{
			case Option.Entity:
				List<EntityBase> entities = Player.Current.Entities.GetEntities(Entity);
				// Creates only the shortfall: Count 3 with 1 existing runs i = 2 and 1, creating
				// 2. If Count is not above the existing number, nothing is created.
				for (int i = Count-1; i >= entities.Count ;i--)
				{
					var entityBase = EntityBase.Create(Entity, resultPosition, null, null);
					if (SetTarget) Owner.Targets.Add(entityBase);
					entityBase.ViewObjectCreate();
				}

				foreach (var entityBase in entities)
				{
					entityBase.ViewObjectCreate(resultPosition);
					if (SetTarget) Owner.Targets.Add(entityBase);
				}
				
				break;
			
			case Option.GameObject:
				// Removing the handler before adding it keeps a single subscription per root even
				// when several spawns run.
				Root.OnStopEvent -= RootOnStop;
				Root.OnStopEvent += RootOnStop;
				var obj = SpawnPool.GetOrNew(Root);
				for (int i = Count-1; i >= 0; i--)
				{
					var go = UnityEngine.Object.Instantiate(Object);
					go.transform.position = resultPosition;
					obj.Add(go);
					if (SetTarget) Owner.UITargets.Add(go);
				}
				break;
		}

		if (SetTarget)
		{
			GameCamera.UpdateRestrictions();
		}
		Complete();
	}

	private static void RootOnStop(ITutorialStageController _tutorialStageController)
	{
		_tutorialStageController.OnStopEvent -= RootOnStop;
		var spawned = SpawnPool.GetOrDefault(_tutorialStageController);
		if (spawned == null)
		{
			return;
		}
		foreach (var go in spawned)
		{
			if (go != null)
			{
				UnityEngine.Object.Destroy(go);
			}
		}
		SpawnPool.Remove(_tutorialStageController);
	}
}
