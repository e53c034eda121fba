using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.Data
{
	// A counter of the HUD that the flying resources reach: the value on show runs towards the
	// target value one step at each particle that arrives, and the counter pulses.
	public class ResourceIndicator : MonoBehaviour
	{
		// Where the particles fly to.
		public Transform target;

		[SerializeField]
		protected Text valueText;

		public float PulseScale = 1.2f;

		// The value on show and the one it runs to.
		public int Value { get; protected set; }
		public int TargetValue { get; private set; }
		public bool IsAnimating { get; private set; }
		public int Pulses { get; private set; }

		private int steps;

		protected virtual void Awake()
		{
			if (target == null)
			{
				target = transform;
			}
		}

		public void Pulse()
		{
			Pulses++;
			target.localScale = Vector3.one * PulseScale;
		}

		public void FinalPulse()
		{
			Pulses++;
			target.localScale = Vector3.one;
		}

		// The value runs to _value over _steps arrivals.
		public void SetTargetValue(int _value, int _steps)
		{
			TargetValue = _value;
			steps = Mathf.Max(1, _steps);
		}

		// One arrival: one step of the way to the target value.
		public void ValueTweenProgress()
		{
			if (steps <= 1)
			{
				Value = TargetValue;
			}
			else
			{
				Value += (TargetValue - Value) / steps;
			}
			steps = Mathf.Max(1, steps - 1);
			ShowValue();
		}

		public void AnimationStart()
		{
			IsAnimating = true;
		}

		public void AnimationEnd()
		{
			IsAnimating = false;
			target.localScale = Vector3.one;
		}

		protected virtual void ShowValue()
		{
			if (valueText != null)
			{
				valueText.text = Value.ToString();
			}
		}
	}
}
