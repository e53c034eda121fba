using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// A progress bar: value is the share done (0 to 1); CalcCorotuineProgress runs the bar to
// progress out of required over AnimationTime.
public class ProgressSlider : MonoBehaviour
{
	// The bar, filled to the value.
	[SerializeField]
	private Image fill;

	[SerializeField]
	private Text progressText;

	public float AnimationTime = 0.5f;

	private float current;

	public float value
	{
		get { return current; }
		set
		{
			current = Mathf.Clamp01(value);
			if (fill != null)
			{
				fill.fillAmount = current;
			}
		}
	}

	public IEnumerator CalcCorotuineProgress(float _progress, float _required)
	{
		float target = _required > 0 ? _progress / _required : 0;
		float start = current;
		if (progressText != null)
		{
			progressText.text = Mathf.FloorToInt(_progress) + "/" + Mathf.FloorToInt(_required);
		}
		for (float t = 0; t < AnimationTime; t += Time.deltaTime)
		{
			value = Mathf.Lerp(start, target, t / AnimationTime);
			yield return null;
		}
		value = target;
	}
}
