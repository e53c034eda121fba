using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Curious container for information about a particular Type.
///
/// Provides a list of strings (for interface) and a index lookup of valid subtypes.
/// </summary>
public class ScriptInfo {
    /// <summary>
    /// This is the source class, not any of the derived types.
    /// </summary>
    public Type BaseClass;
    /// <summary>
    /// This list corresponds to the type array, providing UI lists.
    /// </summary>
    public List<Type> Subtypes;
    /// <summary>
    /// This list corresponds to the subtypes, with the proper names in all their decorated glory.
    /// </summary>
    public GUIContent[] Names;

    /// <summary>
    /// Scans only the assembly that defines _baseClass, so subtypes in other assemblies are not
    /// listed. Open generics, interfaces and abstract types are skipped.
    /// </summary>
    private ScriptInfo(Type _baseClass, bool _includeBase, bool _includeNull) {
        BaseClass = _baseClass;

        Type[] types = Assembly.GetAssembly(_baseClass).GetTypes();
        Subtypes = new List<Type>();

        foreach (var type in types) {
            if (_baseClass.IsAssignableFrom(type) &&
                    !type.ContainsGenericParameters &&
                    !type.IsAbstract) { // Filtering traits
                Subtypes.Add(type);
            }
        }

        if ( _includeNull )
        {
            // A null slot at index 0 stands for "none" and is labelled "noone" below.
            Subtypes.Insert(0, null);
        }
        // If the base is abstract or generic it was never added, and Remove does nothing.
        if ( !_includeBase )
        {
            // BaseClass should be in .Subtypes right now, since BaseClass.IsAssignableFrom(BaseClass) should be true.
            // Providing that slot is available, remove it.
            Subtypes.Remove(_baseClass);
        }

        // Names parallels Subtypes index for index.
        Names = new GUIContent[Subtypes.Count];
        for (int i = Subtypes.Count - 1; i >= 0; --i) {
            if (Subtypes[i] != null) {
                Names[i] = new GUIContent(Subtypes[i].Name);
            } else {
                Names[i] = new GUIContent("noone");
            }
        }
    }
    /// <summary>
    /// Cache keyed only by type, so the first Get call's includeBase decides the list for every
    /// later call.
    /// </summary>
    static Dictionary<Type, ScriptInfo> scriptSearchIndexer = new Dictionary<Type, ScriptInfo>();

    /// <summary>
    /// Retreives the Type of a specific subclass
    /// </summary>
    /// <param name="_i">Index</param>
    public Type this[int _i] {
        get {
            // Out-of-range indices return null, the same as the null slot.
            if (_i < 0 || _i >= Subtypes.Count)
                return null;
            return Subtypes[_i];
        }
    }

    /// <summary>
    /// Finds the index of a specific type within the accepted list of subtypes.
    /// </summary>
    /// <param name="_targetClass">Type to find.</param>
    /// <returns>Index or -1 if none found.</returns>
    public int FindIndex(Type _targetClass) {
        return Subtypes.IndexOf(_targetClass);
    }

    /// <summary>
    /// Finds or creates the associated ScriptInfo for a specific type.
    /// </summary>
    /// <param name="_baseClass">Type to search for.</param>
    /// <returns>ScriptInfo (existing or created).</returns>
    public static ScriptInfo Get(Type _baseClass, bool includeBase = false) {
        if (scriptSearchIndexer.ContainsKey(_baseClass))
            return scriptSearchIndexer[_baseClass];
        // Cached entries always include the null slot.
        var newScriptInfo = new ScriptInfo(_baseClass, includeBase, true);
        scriptSearchIndexer.Add(_baseClass, newScriptInfo);
        return newScriptInfo;
    }

    public static ScriptInfo GetOnce(Type _baseClass, bool includeBase, bool includeNull) {
        // Builds a fresh, uncached ScriptInfo on every call.
        return new ScriptInfo(_baseClass, includeBase, includeNull);
    }
}
