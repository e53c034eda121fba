/*
 * Properties every object placed on the map must expose.
 */
using UnityEngine;

public interface IMapObject
{
	GameObject gameObject { get; }

	Transform transform { get; }

	bool IsDynamic { get; }

	Vector3 Size { get; }

	bool IsClickable { get; }
}
