// Stand-ins for UnityEngine's Animator, Animation and ParticleSystem. No clips are here: they keep the state,
// parameters and play calls the game makes; an Animator has the states its data names, and a bool set or a trigger
// named as one of them plays that state (the controller's transitions are not here).
using System.Collections.Generic;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		public float length { get; internal set; }
		public float normalizedTime { get; internal set; }
		public int shortNameHash { get; internal set; }

		public bool IsName(string name)
		{
			return shortNameHash == Animator.StringToHash(name);
		}
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
		int currentState;

		// The names of the controller's states, from the view's data ("states": ["Idle", "Work"]).
		[SerializeField]
		List<string> states = new List<string>();

		// The name of the state it plays, for the host to show; null until a play.
		public string playing { get; private set; }

		// The controller the view's data names ("m_Controller": its asset path), as Unity serializes it.
		[SerializeField]
		RuntimeAnimatorController m_Controller;

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_Controller; }
			set { m_Controller = value; }
		}
		public float speed { get; set; } = 1f;

		public bool isInitialized
		{
			get { return gameObject.activeInHierarchy && runtimeAnimatorController != null; }
		}

		public static int StringToHash(string name)
		{
			unchecked
			{
				int h = (int)2166136261;
				foreach (char c in name)
					h = (h ^ c) * 16777619;
				return h;
			}
		}

		public bool HasState(int layerIndex, int stateID)
		{
			return states.Exists(s => StringToHash(s) == stateID);
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
		{
			Play(StringToHash(stateName), layer, normalizedTime);
			playing = stateName;
		}

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
		{
			currentState = stateNameHash;
			playing = states.Find(s => StringToHash(s) == stateNameHash);
		}

		public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = 0f)
		{
			Play(stateName, layer, normalizedTime);
		}

		public void CrossFadeInFixedTime(string stateName, float transitionDuration)
		{
			Play(stateName);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo { shortNameHash = currentState };
		}

		public void SetBool(string name, bool value)
		{
			SetBool(StringToHash(name), value);
		}

		public void SetBool(int id, bool value)
		{
			parameters[id] = value;
			if (value && HasState(0, id))
				Play(id);
		}

		public bool GetBool(string name)
		{
			object v;
			return parameters.TryGetValue(StringToHash(name), out v) && (bool)v;
		}

		public void SetFloat(int id, float value)
		{
			parameters[id] = value;
		}

		public void SetTrigger(string name)
		{
			SetTrigger(StringToHash(name));
		}

		public void SetTrigger(int id)
		{
			parameters[id] = true;
			if (HasState(0, id))
				Play(id);
		}

		public void ResetTrigger(int id)
		{
			parameters.Remove(id);
		}
	}

	public class Animation : Behaviour
	{
		string playing;

		public bool isPlaying
		{
			get { return playing != null; }
		}

		public bool Play(string animation)
		{
			playing = animation;
			return true;
		}

		public void Stop()
		{
			playing = null;
		}
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
		}

		public void Clear(bool withChildren = true)
		{
		}

		public bool IsAlive(bool withChildren = true)
		{
			return isPlaying;
		}
	}
}
