/*
 * Small serializable left-and-right holders: a generic Pair<T> and non-generic float and int
 * versions. All derive from the empty _Pair class, so they share one base type.
 */
using System;

public class _Pair {}

[Serializable]
public class Pair<T> : _Pair
{
	public T Left;
	public T Right;

	public Pair(T _left, T _right)
	{
		Left = _left;
		Right = _right;
	}
}
[Serializable]
public class FloatPair : _Pair
{
	public float Left;
	public float Right;
	
	public FloatPair(float _left, float _right)
	{
		Left = _left;
		Right = _right;
	}
}

[Serializable]
public class IntPair : _Pair
{
	public int Left;
	public int Right;
	
	public IntPair(int _left, int _right)
	{
		Left = _left;
		Right = _right;
	}
}
