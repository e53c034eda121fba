// Stand-in for NGUI's TweenColor: tweens the colour of the first component on the object that has a settable
// colour (a UI graphic, a SpriteRenderer...).
using System;
using System.Reflection;
using UnityEngine;

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	Component target;
	PropertyInfo property;
	Color own = Color.white;

	internal static PropertyInfo ColorProperty(Component c, out Component found)
	{
		foreach (Component candidate in c.GetComponents<Component>())
		{
			if (candidate is UITweener)
				continue;
			PropertyInfo p = candidate.GetType().GetProperty("color", BindingFlags.Public | BindingFlags.Instance, null, typeof(Color), Type.EmptyTypes, null);
			if (p != null && p.CanRead && p.CanWrite)
			{
				found = candidate;
				return p;
			}
		}
		found = null;
		return null;
	}

	public Color value
	{
		get
		{
			if (property == null)
				property = ColorProperty(this, out target);
			return property == null ? own : (Color)property.GetValue(target);
		}
		set
		{
			if (property == null)
				property = ColorProperty(this, out target);
			if (property == null)
				own = value;
			else
				property.SetValue(target, value);
		}
	}

	protected override void OnUpdate(float factor)
	{
		value = Color.Lerp(from, to, factor);
	}

	// Tweens the object's colour from its current value to the given one; with no duration it is set at once.
	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor comp = Begin<TweenColor>(go, duration);
		comp.from = comp.value;
		comp.to = color;
		if (duration <= 0f)
		{
			comp.Sample(1f);
			comp.enabled = false;
		}
		return comp;
	}
}
