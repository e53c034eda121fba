// Stand-in for ClockStone Audio Toolkit's PoolableReference: a reference that reads as null once its object is gone.
using UnityEngine;

public class PoolableReference<T> where T : Component
{
	readonly T reference;

	public PoolableReference(T reference)
	{
		this.reference = reference;
	}

	public T Get()
	{
		return reference == null ? null : reference;
	}
}
