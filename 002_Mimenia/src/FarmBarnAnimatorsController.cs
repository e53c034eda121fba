using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using UnityEngine;

// Drives the crop or animal animators under a farm's view, from the farm's job queue: a job
// starting makes the crops grow (a wave that spreads from the one under the finger, or from the
// last one) or the animals wander their pen; the job's progress moves the crops through their
// grow stages; a finished job shows them ready; collecting the drop plays the harvest. The
// in-game counterpart of PromoFarmBarnAnimatorsController.
public class FarmBarnAnimatorsController : MonoBehaviour, IEntityView
{
	public bool IsAnimal;
	public string AnimatorName;
	public FarmBarnAnimator[] animators = new FarmBarnAnimator[0];
	public float speed = 1;

	private ComponentJobQueueData jobs;

	public EntityFarm Farm { get; private set; }

	// The farm's view this controller sits in.
	public EntityView View
	{
		get { return GetComponentInParent<EntityView>(); }
	}

	private void Awake()
	{
		if (animators == null || animators.Length == 0) animators = GetComponentsInChildren<FarmBarnAnimator>();
		foreach (FarmBarnAnimator a in animators)
			a.Owner = this;
	}

	public void Init(EntityBase _base, EntityData _data)
	{
		Unsubscribe();
		Farm = _base as EntityFarm;
		if (Farm == null) return;

		jobs = Farm.jobs;
		if (jobs != null)
		{
			jobs.OnProduceBegin += OnProduceBegin;
			jobs.OnProduceUpdate += OnProduceUpdate;
			jobs.OnProduceFinish += OnProduceFinish;
			jobs.OnDropsClaimed += OnDropsClaimed;
		}
		ShowCurrentState();
	}

	private void OnDestroy()
	{
		Unsubscribe();
	}

	private void Unsubscribe()
	{
		if (jobs == null) return;
		jobs.OnProduceBegin -= OnProduceBegin;
		jobs.OnProduceUpdate -= OnProduceUpdate;
		jobs.OnProduceFinish -= OnProduceFinish;
		jobs.OnDropsClaimed -= OnDropsClaimed;
		jobs = null;
	}

	// A view built while a job runs or a drop waits shows that at once.
	private void ShowCurrentState()
	{
		if (Farm.IsWorking())
			foreach (FarmBarnAnimator a in animators) a.StartAnimation(FarmBarmAnimState.grow, 1);
		else if (Farm.IsReady())
			foreach (FarmBarnAnimator a in animators) a.StartAnimation(FarmBarmAnimState.ready, 1);
		else if (IsAnimal)
			foreach (FarmBarnAnimator a in animators) a.StartAnimation(FarmBarmAnimState.harvest, 1);
	}

	public void StartGrowAnim(FarmBarmAnimState _state, FarmBarnAnimator _currentAnim)
	{
		StartCoroutine(Wave(_state, _currentAnim));
	}

	// The state spreads in rings one unit wide, 0.2 s apart, from the animator it starts at.
	private IEnumerator Wave(FarmBarmAnimState _state, FarmBarnAnimator _start)
	{
		_start.StartAnimation(_state, 1);
		float max = 0f;
		foreach (FarmBarnAnimator a in animators)
			max = Mathf.Max(max, Vector3.Distance(_start.myPosition, a.myPosition));

		for (float ring = 1f; ring <= max + 1f; ring += 1f)
		{
			foreach (FarmBarnAnimator a in animators)
			{
				if (a == _start) continue;
				float distance = Vector3.Distance(_start.myPosition, a.myPosition);
				if (distance <= ring && distance > ring - 1f) a.StartAnimation(_state, 1);
			}
			yield return new WaitForSeconds(0.2f);
		}
	}

	// Animals take the state one after another, half a second apart.
	private IEnumerator OneByOne(FarmBarmAnimState _state)
	{
		foreach (FarmBarnAnimator a in animators)
		{
			if (a.TryStartAnimation(_state, 1))
				yield return new WaitForSeconds(0.5f);
		}
	}

	// While the pointer is held the crops under it react; on release the rest follow in a wave
	// from the last animator.
	private IEnumerator FollowPointer(FarmBarmAnimState _state)
	{
		while (Mimenia.SDK.Input.GetMouseButton(0) && GameCamera.instance != null)
		{
			Vector3 position = GameCamera.instance.ScreenPointToNavCoord(Mimenia.SDK.Input.mousePosition);
			foreach (FarmBarnAnimator a in animators)
			{
				if (Vector3.Distance(a.myPosition, position) <= 0.5f)
					a.MouseEnter(_state == FarmBarmAnimState.grow);
			}
			yield return null;
		}
		if (animators.Length > 0) StartGrowAnim(_state, animators[animators.Length - 1]);
	}

	private void Play(FarmBarmAnimState _state)
	{
		StopAllCoroutines();
		foreach (FarmBarnAnimator a in animators)
			if (a.currentState != _state) a.inProcess = false;

		if (animators.Length == 0) return;
		if (IsAnimal)
			StartCoroutine(OneByOne(_state));
		else
			StartCoroutine(FollowPointer(_state));
	}

	private void OnProduceBegin(ComponentJobQueueData _jobs, EntityJob _job)
	{
		foreach (FarmBarnAnimator a in animators) a.StopAnimation();
		Play(FarmBarmAnimState.grow);
	}

	// Remaining time mapped to grow stages 1..3: a 300 s job with 151 s left is at stage 2.
	private void OnProduceUpdate(ComponentJobQueueData _jobs, EntityJob _job)
	{
		if (IsAnimal || _job == null || _job.Length <= 0) return;
		int stage = Mathf.Clamp(3 - (int) (3f * (_job.endingTime - Clocks.time - 1) / _job.Length), 1, 3);
		foreach (FarmBarnAnimator a in animators)
			a.TryStartAnimation(stage);
	}

	private void OnProduceFinish(ComponentJobQueueData _jobs, EntityJob _job)
	{
		StopAllCoroutines();
		foreach (FarmBarnAnimator a in animators)
			a.StartAnimation(FarmBarmAnimState.ready, 1);
	}

	private void OnDropsClaimed(ComponentJobQueueData _jobs)
	{
		Play(FarmBarmAnimState.harvest);
	}
}
