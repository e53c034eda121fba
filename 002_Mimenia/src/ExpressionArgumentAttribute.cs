using System;
using UnityEngine;

// Names an argument of an Expression field, with a value and a description for the inspector.
[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class ExpressionArgumentAttribute : PropertyAttribute
{
	public string Name;
	public int Value;
	public string Description;

	public ExpressionArgumentAttribute(string _name, int _value, string _description)
	{
		Name = _name;
		Value = _value;
		Description = _description;
	}
}
