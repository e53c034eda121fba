/*
 * Drives a storage fill bar. It shows "current/capacity" text and moves an arrow between local x
 * positions min and max in proportion to the fill ratio, either at once or step by step from a
 * coroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class StorageProgressBar : MonoBehaviour {
	[SerializeField]
	private Text count;
	[SerializeField]
	private Transform arrow;
	public float min;
	public float max;
	private float mProgress;
	private float progressWidth;
	private void Awake(){
		progressWidth = max - min;
	}

	public void calcProgress(int current, int capacity) {
		progress = Mathf.Clamp(current / (float) capacity, 0, 1);
		count.text = current + "/" + capacity;
	}


	public IEnumerator CalcCorotuineProgress(int current, int capacity)
	{
		count.text = current + "/" + capacity;
		float max = Mathf.Clamp(current / (float)capacity, 0, 1);
		// Steps of 1/(10·capacity) every 0.01 s; for capacity 50, each step is 0.002.
		float step = 1.0f / (10 * capacity);
		if (this.progress > max)
		{
			while (progress > max)
			{
				progress -= step;
				yield return new WaitForSeconds(0.01f);
			}
			yield return null;
		}
		else
		{
			while (progress < max)
			{
				progress += step;
				yield return new WaitForSeconds(0.01f);
			}
			yield return null;
		}
	}


	public float progress {
		get {
			return mProgress;
		}
		set {
			// Recomputes the width if the value is set before Awake has run.
			if (progressWidth == 0) {
				Awake();
			}
			mProgress = value > 1 ? 1 : value < 0 ? 0 : value;

			if (arrow!= null)
				arrow.localPosition = new Vector3(mProgress * progressWidth + min, arrow.localPosition.y);
		}
	}
}
