/*
 * Small serializable data types and attributes: Stack pairs an id with an amount, Stat pairs an
 * Identifier and Modifier with an amount, and two PropertyAttribute subclasses store Type values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]public class Stack
{
	public int id;
	public int amount;
	public Stack(int id = 0, int amount = 0)
	{
		this.id = id;
		this.amount = amount;
	}
}


public class IdAttribute : PropertyAttribute
{
	public Type type;
	public IdAttribute(Type type){this.type = type;}
}
[Serializable] public class Stat
{
	public enum Modifier {Add, Add_Percent}
	public enum Identifier {None, Health, Damage, Range, DamageReduction, DamageMultiplier}

	public Stat(Identifier identifier, Modifier modifier, int amount)
	{
		this.identifier = identifier;
		this.modifier = modifier;
		this.amount = amount;
	}

	public Identifier identifier;
	public Modifier modifier;
	public int amount; 

	/// <summary>
	/// Builds a new Stat from the same three fields, so edits to the copy leave this one unchanged.
	/// </summary>
	public Stat GetCopy()
	{
		return new Stat(identifier, modifier, amount);
	}
}

public class TypeSwitchAttribute : PropertyAttribute
{
	public Type[] types;
	public TypeSwitchAttribute(params Type[] types){this.types = types;}
}
