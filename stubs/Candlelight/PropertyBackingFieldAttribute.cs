// Stand-in for Candlelight's PropertyBackingFieldAttribute: marks a serialized field as the backing field of a property
// (in the Unity editor, inspector edits go through the property); at run time it only keeps the property's name.
using System;
using UnityEngine;

namespace Candlelight
{
	[AttributeUsage(AttributeTargets.Field)]
	public class PropertyBackingFieldAttribute : PropertyAttribute
	{
		public PropertyBackingFieldAttribute(string propertyName)
		{
			PropertyName = propertyName;
		}

		public string PropertyName { get; private set; }
	}
}
