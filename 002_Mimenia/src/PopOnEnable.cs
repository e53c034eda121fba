/*
 * Pops the object on enable with a squash-and-stretch scale tween. DoScaling scales the Billboard
 * child if there is one, or the object itself otherwise, and turns the 2D keyframes into 3D scales
 * for TweenScaleMulti.
 */
using UnityEngine;

public class PopOnEnable : MonoBehaviour
{
    protected virtual void OnEnable()
    {
        DoScaling(transform, 0.3f,
            Vector2.one * 0.2f,
            new Vector2(1.1f, 0.8f),
            new Vector2(0.95f, 1.1f),
            Vector2.one);
    }

    public static TweenScaleMulti DoScaling(Transform _target, float _time, params Vector2[] _sizes)
    {
        var Is2DRoot = false;
        GameObject scalingObject;
        Vector3 baseScale;
        // A billboard child starts from its absolute current scale, while a plain object starts
        // from Vector3.one.
        var bb = _target.GetComponentInChildren<Billboard>();
        if (bb != null)
        {
            Is2DRoot = true;
            scalingObject = bb.gameObject;
            baseScale = scalingObject.transform.localScale.Abs();
        }
        else
        {
            scalingObject = _target.gameObject;
            baseScale = Vector3.one;
        }
        // Each 2D size becomes a Vector3 whose z is 1.0 for billboards and copies x otherwise. For
        // example, (1.1, 0.8) becomes (1.1, 0.8, 1.0) or (1.1, 0.8, 1.1).
        var scales = new Vector3[_sizes.Length];
        for (int i = _sizes.Length - 1; i >= 0; --i)
        {
            var scale = _sizes[i];
            scales[i] = new Vector3(scale.x, scale.y, Is2DRoot ? 1.0f : scale.x);
        }
        return TweenScaleMulti.Begin(scalingObject, _time, baseScale, scales);
    }
}
