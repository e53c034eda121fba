// Stand-in for UnityEngine.AnimationCurve: keyed float curve, evaluated piecewise-linearly and clamped at the ends.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public class AnimationCurve
	{
		private readonly List<float> m_Times = new List<float>();
		private readonly List<float> m_Values = new List<float>();

		public AnimationCurve()
		{
		}

		// Returns the index of the new key, or -1 if a key already exists at that time.
		public int AddKey(float time, float value)
		{
			int i = 0;
			while (i < m_Times.Count && m_Times[i] < time)
			{
				i++;
			}
			if (i < m_Times.Count && m_Times[i] == time)
			{
				return -1;
			}
			m_Times.Insert(i, time);
			m_Values.Insert(i, value);
			return i;
		}

		public float Evaluate(float time)
		{
			int n = m_Times.Count;
			if (n == 0)
			{
				return 0f;
			}
			if (time <= m_Times[0])
			{
				return m_Values[0];
			}
			if (time >= m_Times[n - 1])
			{
				return m_Values[n - 1];
			}
			int i = 1;
			while (m_Times[i] < time)
			{
				i++;
			}
			float t0 = m_Times[i - 1], t1 = m_Times[i];
			return Mathf.LerpUnclamped(m_Values[i - 1], m_Values[i], (time - t0) / (t1 - t0));
		}
	}
}
