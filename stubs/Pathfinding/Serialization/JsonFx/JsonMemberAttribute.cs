// Stand-in for Pathfinding.Serialization.JsonFx.JsonMemberAttribute: marks a graph setting that A* writes into its saved graph data.
using System;

namespace Pathfinding.Serialization.JsonFx
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class JsonMemberAttribute : Attribute
	{
	}
}
