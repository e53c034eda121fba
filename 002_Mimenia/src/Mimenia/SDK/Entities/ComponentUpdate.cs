/*
 * Class attribute whose UpdateEvent flags pick the update lists that ComponentBase.Init joins.
 * Subclasses do not inherit it.
 */
using System;

namespace Mimenia.SDK.Entities
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	internal class ComponentUpdate : Attribute
	{
		public UpdateEvent events;

		public ComponentUpdate(UpdateEvent _events)
		{
			this.events = _events;
		}
	}
}
