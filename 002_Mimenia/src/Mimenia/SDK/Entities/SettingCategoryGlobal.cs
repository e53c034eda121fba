/*
 * A field marker attribute with no members, placed on ObjectType and SpecifyEntrance in the
 * map-object settings.
 */
using System;

namespace Mimenia.SDK.Entities
{
	[AttributeUsage(AttributeTargets.Field)]
	internal class SettingCategoryGlobal : Attribute { }
}
