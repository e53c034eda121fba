/*
 * Tweens this object's color over 0.5 and, when the tween ends, refreshes the population readout
 * of the main interface.
 */
using Mimenia.SDK;
using UnityEngine;

public class PeopleTween : MonoBehaviour
{
    private TweenColor tweenColor;

	private void Awake()
    {
		if (!tweenColor)
        {
			tweenColor = gameObject.AddComponent<TweenColor>();
        }
    }

	public void StartTween(Color color)
    {
		if (!tweenColor)
        {
			return;
        }

		// Clearing before adding keeps one refresh callback per tween, however often StartTween is
		// called.
		tweenColor.onFinished.Clear();
		tweenColor.onFinished.Add(new EventDelegate(() =>
			{
				UIMainInterface.MainInterface.Population_OnValuesGlobalChanged();
			}));

		TweenColor.Begin(gameObject, 0.5f, color);
    }
}
