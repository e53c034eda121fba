/*
 * FadeTo stops any running fade first. It sets the alpha at once when the time is zero or less or
 * the object is inactive; otherwise it lerps from the current alpha each frame and ends exactly on
 * the target.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.HUD.Components
{
	// Fades a graphic's alpha to a target over a time; the object is off while fully faded out.
	public class GraphicFader : MonoBehaviour
	{
		[SerializeField]
		private Graphic graphic;

		public float Alpha
		{
			get { return graphic != null ? graphic.color.a : 0f; }
		}

		public void FadeTo(float _alpha, float _time)
		{
			if (graphic == null)
				graphic = GetComponent<Graphic>();

			StopAllCoroutines();
			if (_alpha > 0f)
				gameObject.SetActive(true);

			if (_time <= 0f || !gameObject.activeInHierarchy)
			{
				SetAlpha(_alpha);
				return;
			}
			StartCoroutine(Fade(_alpha, _time));
		}

		private IEnumerator Fade(float _alpha, float _time)
		{
			var start = Alpha;
			// Example: fading from 1 to 0 over 0.5 seconds gives an alpha of 0.5 at t 0.25.
			for (float t = 0f; t < _time; t += Time.deltaTime)
			{
				SetAlpha(Mathf.Lerp(start, _alpha, t / _time));
				yield return null;
			}
			SetAlpha(_alpha);
		}

		private void SetAlpha(float _alpha)
		{
			if (graphic != null)
			{
				var color = graphic.color;
				color.a = _alpha;
				graphic.color = color;
			}
			if (_alpha <= 0f)
				gameObject.SetActive(false);
		}
	}
}
