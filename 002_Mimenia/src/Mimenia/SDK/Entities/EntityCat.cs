/*
 * Gives an entity a run-away timer: StartRunTimer sets a deadline RunDelay ahead of Clocks.time
 * and starts one coroutine on Controller. That coroutine checks once a second, then moves the
 * entity to the REPAIRABLE state and raises OnRunAway. Destroy stops it.
 */
using System;
using System.Collections;
using Mimenia.SDK.Tools;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	public class EntityCat : EntityBase
	{
		public static event Action<EntityCat> OnRunAway;

		public long RunDelay = 3600;

		private Coroutine runTimer;

		public long TimeToRun { get; set; }

		// A walker: the girl spawner brings it at each start, so it is not saved.
		protected override void Init()
		{
			base.Init();
			IsTemporary = true;
		}

		public void StartRunTimer()
		{
			// A repeat call only moves the deadline, because the running coroutine rereads
			// TimeToRun each second.
			TimeToRun = Clocks.time + RunDelay;
			if (runTimer == null)
				runTimer = Controller.StartCoroutine(RunTimer());
		}

		private IEnumerator RunTimer()
		{
			while (this != null && Clocks.time < TimeToRun)
				yield return new WaitForSeconds(1f);

			runTimer = null;
			if (this == null)
				yield break;

			StateChange(EntityState.REPAIRABLE);
			if (OnRunAway != null)
				OnRunAway(this);
		}

		public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
		{
			if (runTimer != null && Controller != null)
				Controller.StopCoroutine(runTimer);
			runTimer = null;
			base.Destroy(_isClearing, _removeViewObject);
		}
	}
}
