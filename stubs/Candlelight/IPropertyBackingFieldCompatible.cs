// Stand-in for Candlelight's IPropertyBackingFieldCompatible: a cloneable value whose serialized properties have a hash.
using System;

namespace Candlelight
{
	public interface IPropertyBackingFieldCompatible : ICloneable
	{
		int GetSerializedPropertiesHash();
	}
}
