// Stand-in for Cinema Director's Cutscene: a scene component that is played. Its timeline is the list of timed events
// its settings give (each a time in seconds from the start, the scene object it calls and the method it calls there,
// as an event track's SendMessage events do); Play runs them in time order and the cutscene is Playing until the last.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CinemaDirector
{
	public class Cutscene : MonoBehaviour
	{
		public enum CutsceneState
		{
			Inactive,
			Playing
		}

		[Serializable]
		public class TimedEvent
		{
			public float time;
			public GameObject target;
			public string method;
		}

		public List<TimedEvent> events = new List<TimedEvent>();

		public CutsceneState State { get; private set; }

		public void Play()
		{
			State = CutsceneState.Playing;
			StartCoroutine(Run());
		}

		IEnumerator Run()
		{
			float start = Time.time;
			List<TimedEvent> ordered = new List<TimedEvent>(events);
			ordered.Sort((a, b) => a.time.CompareTo(b.time));
			foreach (TimedEvent e in ordered)
			{
				while (Time.time - start < e.time)
					yield return null;
				e.target.SendMessage(e.method);
			}
			State = CutsceneState.Inactive;
		}
	}
}
