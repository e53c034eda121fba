/*
 * Marker attribute for fields that holds no data of its own.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class VectorPositionerAttribute : PropertyAttribute
{
}
