/*
 * Field marker attribute with no data, like HideInEditorAttribute.
 */
using System;
using UnityEngine;

namespace Mimenia.SDK.Tools
{
	[AttributeUsage(AttributeTargets.Field)]
	public class HideInPlayAttribute : PropertyAttribute
	{
	}
}
