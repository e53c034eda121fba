using System;
using UnityEngine;

/// <summary>
/// Holds only data: the base type to filter by and whether that type itself is offered. IncludeBase
/// defaults to false.
/// </summary>
public class TypeSerialisedFilterAttribute : PropertyAttribute {
    public Type FilterType;
    public bool IncludeBase = false;

    /// <summary>
    /// Declares this serialisable class as being filtered by a Type filter, e.g. TypeSerialisedFilter&lt;Trait&gt;
    /// Traits having no children classes will be ignored.
    /// </summary>
    /// <param name="_baseType">Base type of the filter.</param>
    /// <param name="_includeBase">Whether the base type itself is included.</param>
    public TypeSerialisedFilterAttribute(Type _baseType, bool _includeBase = false) {
        this.FilterType = _baseType;
        this.IncludeBase = _includeBase;
    }
}
