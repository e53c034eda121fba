using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Road
{
	// Inside Mimenia.SDK the name Extensions means the namespace Mimenia.SDK.Extensions, so the
	// road code's static calls (Path: Extensions.MouseRay, Extensions.First) reach this class,
	// which hands them to the global helpers.
	public static class Extensions
	{
		public static Ray MouseRay(Camera _camera)
		{
			return global::Extensions.MouseRay(_camera);
		}

		public static T First<T>(IEnumerable<T> _source, T _default = default(T))
		{
			return global::Extensions.First(_source, _default);
		}
	}
}
