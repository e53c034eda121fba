using Mimenia.SDK.Data;
using UnityEngine;
using UnityEngine.UI;

// The population counter of the HUD. Besides the flying people it flashes a colour: StartTween
// tints the counter and fades back to its own colour.
public class PeopleIndicator : ResourceIndicator
{
	public float TweenTime = 0.5f;

	private Color baseColor = Color.white;

	protected override void Awake()
	{
		base.Awake();
		if (valueText != null)
		{
			baseColor = valueText.color;
		}
	}

	public void StartTween(Color _color)
	{
		if (valueText == null)
		{
			return;
		}
		StopAllCoroutines();
		StartCoroutine(Tween(_color));
	}

	private System.Collections.IEnumerator Tween(Color _color)
	{
		for (float t = 0; t < TweenTime; t += Time.deltaTime)
		{
			valueText.color = Color.Lerp(_color, baseColor, t / TweenTime);
			yield return null;
		}
		valueText.color = baseColor;
	}
}
