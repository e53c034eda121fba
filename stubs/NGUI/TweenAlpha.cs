// Stand-in for NGUI's TweenAlpha: tweens the alpha of the object's CanvasGroup, else of its colour (see TweenColor).
using System.Reflection;
using UnityEngine;

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	Component target;
	PropertyInfo property;
	float own = 1f;

	public float value
	{
		get
		{
			CanvasGroup group = GetComponent<CanvasGroup>();
			if (group != null)
				return group.alpha;
			if (property == null)
				property = TweenColor.ColorProperty(this, out target);
			return property == null ? own : ((Color)property.GetValue(target)).a;
		}
		set
		{
			CanvasGroup group = GetComponent<CanvasGroup>();
			if (group != null)
			{
				group.alpha = value;
				return;
			}
			if (property == null)
				property = TweenColor.ColorProperty(this, out target);
			if (property == null)
			{
				own = value;
				return;
			}
			Color c = (Color)property.GetValue(target);
			c.a = value;
			property.SetValue(target, c);
		}
	}

	protected override void OnUpdate(float factor)
	{
		value = from + (to - from) * factor;
	}
}
