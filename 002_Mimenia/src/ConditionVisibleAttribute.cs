using System;
using UnityEngine;

// Shows the field only while the field named Field holds Value.
[AttributeUsage(AttributeTargets.Field)]
public class ConditionVisibleAttribute : PropertyAttribute
{
	public string Field;
	public string Value;

	public ConditionVisibleAttribute(string _field, string _value)
	{
		Field = _field;
		Value = _value;
	}
}
