/*
 * Attributes that tag fields with a display name, with one subclass per value kind: object, int
 * and Vector3. The abstract base holds the name, so only the subclasses can be applied.
 */
using UnityEngine;

namespace Mimenia.SDK.Tools
{
	public abstract class ReadOnlyPropertyAttribute : PropertyAttribute
	{
		/// <summary>
		/// Set only through the constructor.
		/// </summary>
		public string Displayname { get; private set; }
		public ReadOnlyPropertyAttribute(string displayName)
		{
			Displayname = displayName;
		}
	}

	//===============================================================
	
	public class ReadOnlyObjectAttribute : ReadOnlyPropertyAttribute
	{
		public ReadOnlyObjectAttribute(string displayName) : base(displayName)
		{
		}
	}
	
	//===============================================================

	public class ReadOnlyInt32Attribute : ReadOnlyPropertyAttribute
	{
		public ReadOnlyInt32Attribute(string displayName) : base(displayName)
		{
		}
	}
	
	public class ReadOnlyVector3Attribute : ReadOnlyPropertyAttribute
	{
		public ReadOnlyVector3Attribute(string displayName) : base(displayName)
		{
		}
	}
}
