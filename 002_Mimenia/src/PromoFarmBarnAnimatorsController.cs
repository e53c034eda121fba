/*
 * Drives the crop or animal animators under one farm or barn object in reaction to production job
 * events. For plots that are not animals, animators under the pointer react while the mouse button
 * is held, and on release a wave spreads outward ring by ring from the last animator. Animal barns
 * instead start each animator in turn. OnProduceUpdate maps job progress to a growth stage for
 * every animator, and most handlers first stop all running coroutines, so a new event cancels any
 * wave or sequence still running.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using UnityEngine;
using Input = Mimenia.SDK.Input;

public class PromoFarmBarnAnimatorsController : MonoBehaviour
{
	public bool IsAnimal;
	public string AnimatorName;
	public PromoFarmBarnAnimator[] animators;

	public Vector3 YardSize;
	public float speed = 1;

	/// <summary>
	/// Static, so every controller shares it; true while an animal start sequence is running.
	/// </summary>
	public static bool inProcess = false;

	private void Reset()
	{
		FindIcons();
	}

	private void OnEnable()
	{
		Event();
	}

	private void Event()
	{
		foreach (var a in animators)
		{
			a.Owner = this;
		}

		// On enable, animals are scattered over the yard, each placed away from the others.
		if(IsAnimal)
			foreach (var a in animators)
				a.transform.localPosition = GetYardPosition(a);
	}

	private void InProcessAll(FarmBarmAnimState nextState, bool _inProcess = true)
	{
		StopAllCoroutines();
		
		foreach(var a in animators)
		{
			// Animators already in nextState keep their flag.
			if(a.currentState != nextState)
				a.inProcess = _inProcess;
		}
	}

	private void ClearAll()
	{
		StopAllCoroutines();

		foreach(var a in animators)
			a.StopAnimation();
	}

	private bool CheckPos(Vector3 a, Vector3 b, float distance = 1.5f)
	{
		// For a distance above 1 the test is a ring of width 1, so 3 accepts distances in (2, 3];
		// for 1 or less it is a plain disk.
		var leftPart = distance - 1f;

		if(leftPart > 0)
		{
			var dist = Vector3.Distance(a, b); 
			return dist <= distance && dist > leftPart;
		}
		else
			return Vector3.Distance(a, b) <= distance;

	}

	public void StartGrowAnim(FarmBarmAnimState state, PromoFarmBarnAnimator currentAnim)
	{
	    StartCoroutine(StartAnimation(state, currentAnim));
	}

    IEnumerator StartAnimation(FarmBarmAnimState state, PromoFarmBarnAnimator currentAnim)
	{
		currentAnim.StartAnimation(state, 1);
		var nextOnes = Neighbors(currentAnim);

		foreach(var curLevel in nextOnes)
		{
			foreach(var near in curLevel)
			{
				near.StartAnimation(state, 1);
			}
			
			// The 0.2-second pause between rings makes the animation spread outward as a wave.
			yield return new WaitForSeconds(0.2f);
		}
	}

	public List<List<PromoFarmBarnAnimator>> Neighbors(PromoFarmBarnAnimator currentAnim)
	{
		var result = new List<List<PromoFarmBarnAnimator>>();
		var firstDist = Vector3.Distance(currentAnim.myPosition, animators[0].myPosition);
		var lastDist = Vector3.Distance(currentAnim.myPosition, animators[animators.Length - 1].myPosition);
		var dist = 1f;
		// Rings grow by 1 up to the farther of the first and last animator plus 2.5, so a max of 3
		// gives rings at 1, 2, 3, 4 and 5. The rings do not overlap, so each other animator
		// appears at most once.
		var max = firstDist > lastDist ? firstDist : lastDist;
		
		while(dist <= max + 2.5f)
		{
			var newNear = new List<PromoFarmBarnAnimator>();

			foreach(var a in animators)
			{
				if(a == currentAnim)
					continue;

				if(CheckPos(currentAnim.myPosition, a.myPosition, dist))
					newNear.Add(a);
			}

			dist += 1f;

			result.Add(newNear);
		}

		return result;
	}

	IEnumerator StartAnimation(FarmBarmAnimState state)
	{
		foreach(var anims in animators)
		{
			inProcess = true;
			// Waits half a second after each animator that started, and one frame after one that
			// did not.
			if(!anims.TryStartAnimation(state, 1))
				yield return null;
			else
				yield return new WaitForSeconds(0.5f);
		}

		inProcess = false;
	}

	public void OnDropUpdate (ComponentJobQueueData arg1, EntityDrop arg2)
	{
		InProcessAll(FarmBarmAnimState.harvest, false);

		if(IsAnimal)
		{
			StopAllCoroutines();
			StartCoroutine(StartAnimation(FarmBarmAnimState.harvest));
		}

		if(!IsAnimal)
			CheckStartAnim(FarmBarmAnimState.harvest);
	}

	public void OnProduceFinish(ComponentJobQueueData arg1, Mimenia.SDK.Entities.EntityJob arg2)
	{
		StopAllCoroutines();
		foreach(var a in animators)a.StartAnimation(FarmBarmAnimState.ready, 1);
	}

	void OnProduceUpdate(ComponentJobQueueData jobData, Mimenia.SDK.Entities.EntityJob arg2)
	{
		// Maps the time left on the current job to a stage using the first recipe's duration; for
		// a 30-unit recipe with 16 units left, 3*15/30 = 1.5 truncates to 1, giving stage 2.
		var stage = 3 - (int)(3f * (jobData.GetCurrentJob().endingTime - Clocks.time - 1) / (float)jobData.Settings.RecipeList[0].Time);

		foreach(var a in animators)
		{
			a.TryStartAnimation(stage);
		}
	} 

	void CheckStartAnim(FarmBarmAnimState state = FarmBarmAnimState.grow)
	{
		StopCoroutine(CheckAnimation(state));
		StartCoroutine(CheckAnimation(state));
	}

	IEnumerator CheckAnimation(FarmBarmAnimState state)
	{
	    // A distance of 0.5 uses the disk test, so animators within half a unit of the pointer's
	    // navigation coordinate react; the loop ends when the button is released.
	    while(Input.GetMouseButton(0))
 		{
 			var currentPos = GameCamera.instance.ScreenPointToNavCoord(Input.mousePosition);

 			foreach(var anims in animators)
	 		{
	 			if(CheckPos(anims.myPosition, currentPos, 0.5f))
	 			{
	 				anims.MouseEnter(state == FarmBarmAnimState.grow);
	 			}
	 		}

			yield return null;
		}

		var start = animators.Length - 1;
		// The wave starts from the last animator in the array.
		StartGrowAnim(state, animators[start]);	
		StopCoroutine(CheckAnimation(state));
	}
		
	void OnProduceBegin(ComponentJobQueueData arg1, Mimenia.SDK.Entities.EntityJob arg2)
	{		
		InProcessAll(FarmBarmAnimState.grow, false);
		ClearAll();

		if(IsAnimal)
		{
			StopAllCoroutines();
			StartCoroutine(StartAnimation(FarmBarmAnimState.grow));
		}

		if(!IsAnimal)
			CheckStartAnim(FarmBarmAnimState.grow);
	}

	public void FindIcons()
	{
		animators = GetComponentsInChildren<PromoFarmBarnAnimator>();

		foreach (var a in animators)
		{
			a.Owner = this;
		}
	}

	public UnitPath GetPath()
	{
		var path = GetComponentInChildren<UnitPathMono>();
		return path != null ? path.Path : null;
	}

	

	public Vector3 GetYardPosition(PromoFarmBarnAnimator _except = null)
	{
		var path = GetPath();
		// Without a UnitPathMono child, the position comes from Extensions.RandomXZ over YardSize.
		if (path == null)
			return Extensions.RandomXZ(YardSize, -0.4f, 0.4f);

		int count = 0;
		var pos = UnityEngine.Vector3.zero;
		// Tries up to five random points from the path and rejects any point within sqrt(0.8),
		// about 0.89, of another animator's local position; the last try is returned even if it is
		// crowded.
		while (count++ < 5)
		{
			var box = path.GetRandom().Point;
			pos = box.GetRandomPoint(true, true, transform);
							
			bool isNearExists = false;

			foreach (var a in animators)
			{
				if (_except == a) continue;

                if ((a.transform.localPosition - pos).sqrMagnitude < 0.8f)
				{
					isNearExists = true;
					break;
				}
			}

			if (!isNearExists) break;
		}

		return pos;
	}
}
