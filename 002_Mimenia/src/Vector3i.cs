using System;
using UnityEngine;

// A whole-number map position: each axis of a world position rounded to the nearest integer.
[Serializable]
public struct Vector3i
{
	public int x;
	public int y;
	public int z;

	public Vector3i(Vector3 _position)
	{
		x = Mathf.RoundToInt(_position.x);
		y = Mathf.RoundToInt(_position.y);
		z = Mathf.RoundToInt(_position.z);
	}

	public static implicit operator Vector3(Vector3i _value)
	{
		return new Vector3(_value.x, _value.y, _value.z);
	}
}
