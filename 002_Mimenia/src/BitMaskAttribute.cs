/*
 * Inspector attribute for a field that carries the Type its bitmask uses.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class BitMaskAttribute : PropertyAttribute
{
	public Type Type;

	public BitMaskAttribute(Type _type)
	{
		Type = _type;
	}
}
