/*
 * Fills the owning tutorial's entity target list by selecting the current player's entities by ID,
 * by database entry or by category, then optionally reorders them. Begin does the selection once,
 * makes sure each target has a view object and colliders, and completes. With AutoUpdate it also
 * registers itself in the static Listeners map, keyed by root controller. The static constructor
 * hooks entity create and destroy events, and each such event rebuilds the target list of every
 * registered action. The root's stop event removes its entry.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;
using Random = UnityEngine.Random;

public class TutorialActionSetTarget : TutorialAction
{
	public const string Name = "Targets/EntitySelect";
	public const string Description = "Выбирает сущность/сущности на карте по определённому условию. Найденные сущности используются в других функциях.";
	

	public enum SortType : byte { ByEntity, ByID, ByCategory }

	public SortType Type;

	public enum OrderType : byte { NoChanged, LeftToRight, RightToLeft, Random, Reversed }

	public OrderType Order;
	public ushort[] Data = new ushort[1];
	[Tooltip("Автоматически обновлять список целей при изменении их числа на карте")]
	public bool AutoUpdate;

	/// <summary>
	/// Keyed by root controller, so at most one auto-updating action per root is tracked at a time.
	/// </summary>
	private static readonly Dictionary<ITutorialStageController, TutorialActionSetTarget> Listeners = new Dictionary<ITutorialStageController, TutorialActionSetTarget>(32);
	
	static TutorialActionSetTarget()
	{
		EntityBase.OnEntityCreate += OnCreate;
		EntityBase.OnEntityDestroy += OnDestroy;
	}

	protected override string Autoname()
	{
		// With no data values the name gets no suffix; otherwise only the first value is shown.
		if (Data.Length == 0)
		{
			return base.Autoname();
		}
		switch (Type)
		{
			case SortType.ByID: return base.Autoname() + ": " + Data[0];
			case SortType.ByEntity: return base.Autoname() + ": " + EntityDatabase.instance[Data[0]];
			case SortType.ByCategory: return base.Autoname() + ": " + (EntityCategory)Data[0];
			default:
				return base.Autoname();
		}
	}


	protected override void Begin()
	{
		GetTargets(Owner.Targets, Type, Order, Data);
		
		foreach (EntityBase entity in Owner.Targets)
		{
			entity.ViewObjectCreate();
			ComponentMapObjectData mapObjData = entity.GetData<ComponentMapObjectData>();
			if (mapObjData != null)
			{
				mapObjData.mapObject.RequestColliders();   
			}
		}

		GameCamera.UpdateRestrictions();
		Complete();

		if (!AutoUpdate)
		{
			Root.OnStopEvent -= OnStop;
			Listeners.Remove(Root);
		}
		else
		{
			Root.OnStopEvent += OnStop;
			Listeners.Replace(Root,this);	
		}
	}
	

	private static void OnDestroy(EntityBase _entityBase, bool _b)
	{
		UpdateTargets();
	}


	private static void OnCreate(EntityBase _entityBase)
	{
		UpdateTargets();
	}


	static void OnStop(ITutorialStageController _tutorialStageController)
	{
		Listeners.Remove(_tutorialStageController);
		_tutorialStageController.OnStopEvent -= OnStop;
	}


	static void UpdateTargets()
	{
		foreach (TutorialActionSetTarget tutorialActionSetTarget in Listeners.Values)
		{
			// Rebuilds and re-sorts the list only; view objects, colliders and camera restrictions
			// are refreshed in Begin, not here.
			GetTargets(tutorialActionSetTarget.Owner.Targets,tutorialActionSetTarget.Type,tutorialActionSetTarget.Order,tutorialActionSetTarget.Data);
		}
	}
	

	/// <summary>
	/// Clears the list first, then appends the matches for each value in turn, so repeated values
	/// give duplicate entries and an empty Data array leaves the list empty. For example,
	/// ByCategory with Data {3, 5} yields all category-3 entities followed by all category-5
	/// entities.
	/// </summary>
	public static void GetTargets(List<EntityBase> _list, SortType Type, params ushort[] Data)
	{
		_list.Clear();
		foreach (ushort Value in Data)
		{
			switch (Type)
			{
				case SortType.ByID:
				{
					EntityBase e = Player.Current.Entities.GetEntityByID(Value);
					if (e != null) _list.Add(e);
					break;

				}
				case SortType.ByEntity:
				{
					List<EntityBase> e = Player.Current.Entities.GetEntities(EntityDatabase.instance[Value]);                    
					if (e != null) _list.AddRange(e);
					break;

				}
				case SortType.ByCategory:
				{
					List<EntityBase> e = Player.Current.Entities.GetEntities((EntityCategory)Value);
					if (e != null) _list.AddRange(e);
					break;
				}
			}
		}
	}


	public static void GetTargets(List<EntityBase> _list, SortType Type, OrderType _order, params ushort[] Data)
	{
		GetTargets(_list, Type, Data);
		SortTargets(_list, _order);
	}

	public static void SortTargets(List<EntityBase> _list, OrderType _order)
	{
		if (_order == OrderType.NoChanged)
		{
			return;
		}
		switch (_order)
		{
			case OrderType.Random:
				List<EntityBase> randomedList = new List<EntityBase>(_list);
				_list.Clear();
				while (randomedList.Count > 0)
				{
					// Picks a random remaining element on each pass; with three items the index
					// range shrinks from [0,3) to [0,2) to [0,1), giving a shuffled permutation.
					int ind = Random.Range(0, randomedList.Count);
					_list.Add(randomedList[ind]);
					randomedList.RemoveAt(ind);
				}
				break;

			case OrderType.Reversed:
				List<EntityBase> reversedList = new List<EntityBase> (_list);
				_list.Clear();
				for (int i = reversedList.Count-1; i >= 0; i--)
				{
					_list.Add(reversedList[i]);
				}
				break;

			case OrderType.LeftToRight:
				_list.Sort(SortL2R);
				break;
			case OrderType.RightToLeft:
				// Swapping the arguments inverts the left-to-right comparison.
				_list.Sort((EntityBase e1, EntityBase e2) => { return SortL2R(e2, e1); });
				break;
		}

		
	}

	private static int SortL2R(EntityBase _e1, EntityBase _e2)
	{
		// Orders entities by their position projected on the camera's right axis, so the result
		// depends on the current camera rotation. With right = (1,0,0) and x positions 2 and 5,
		// the difference is -3, and the sign -1 puts the first entity first.
		Vector3 right = GameCamera.instance.camera.transform.right;
		var distance = Vector3.Dot(right, _e1.ViewObjectPosition) - Vector3.Dot(right, _e2.ViewObjectPosition);
		return Math.Sign(distance);
	}
}
