using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.HUD.MainHUD.Bubbles
{
	// The bubble prefabs, loaded on first use from Resources "Bubbles/<type name>" (BubbleGroup,
	// TextBubble, ProgressBubble, ...) and kept.
	public static class BubblePrefabs
	{
		public const string Folder = "Bubbles/";

		private static readonly Dictionary<Type, Component> prefabs = new Dictionary<Type, Component>();

		public static T Get<T>() where T : Component
		{
			Component prefab;
			if (!prefabs.TryGetValue(typeof(T), out prefab) || prefab == null)
			{
				prefab = Resources.Load<T>(Folder + typeof(T).Name);
				prefabs[typeof(T)] = prefab;
			}
			return (T)prefab;
		}

		// A new copy of the prefab, or null when there is none.
		public static T Create<T>() where T : Component
		{
			var prefab = Get<T>();
			return prefab != null ? UnityEngine.Object.Instantiate(prefab) : null;
		}
	}
}
