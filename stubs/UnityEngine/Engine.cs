// The engine's own loop (what Unity's player does and the game never sees): the scene's objects, the messages by name,
// the frame (Start, Update, coroutines, Invoke, LateUpdate, end of frame, destruction), and application quit and pause.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal sealed class Invocation
		{
			internal readonly string method;
			internal float time;
			internal readonly float repeat;

			internal Invocation(string method, float time, float repeat)
			{
				this.method = method;
				this.time = time;
				this.repeat = repeat;
			}
		}

		static readonly List<GameObject> roots = new List<GameObject>();
		static readonly List<GameObject> gameObjects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<ScriptableObject> scriptables = new List<ScriptableObject>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

		// Runs one frame of the given length in seconds.
		public static void Step(float deltaTime)
		{
			Time.Advance(deltaTime);
			Input.BeginFrame();
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (!mb.started && mb.awoken && mb.isActiveAndEnabled)
				{
					mb.started = true;
					Call(mb, "Start");
				}
			// This frame runs no FixedUpdate and no physics step, while Unity calls FixedUpdate at
			// a fixed rate before Update.
			ForEachActive("Update");
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.invocations.Count > 0 && mb.gameObject.activeInHierarchy)
					foreach (Invocation inv in mb.invocations.ToArray())
						if (inv.time <= Time.time && !mb.destroyed)
						{
							if (inv.repeat < 0f)
								mb.invocations.Remove(inv);
							else
								inv.time += Mathf.Max(inv.repeat, 0.0001f);
							Call(mb, inv.method);
						}
			RunCoroutines(false);
			ForEachActive("LateUpdate");
			RunCoroutines(true);
			foreach (KeyValuePair<Object, float> d in destroyQueue.ToArray())
				if (d.Value <= Time.time)
				{
					destroyQueue.Remove(d);
					DestroyNow(d.Key);
				}
			SceneManagement.SceneManager.LoadPending();
			Input.EndFrame();
		}

		// Runs frames of the given step until that much game time has passed. Game time runs without real time, so before
		// each frame the requests to this machine get their replies, and a reply lands at the same frame on every run.
		public static void Run(float seconds, float step = 1f / 30f)
		{
			for (float t = 0f; t < seconds - 1e-4f; t += step)
			{
				WWW.WaitForPending();
				Step(Mathf.Min(step, seconds - t));
			}
		}

		public static void ApplicationPause(bool paused)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.isActiveAndEnabled)
					Call(mb, "OnApplicationPause", paused);
		}

		// OnApplicationQuit to every live script, then the scene is torn down as Unity does on exit.
		public static void Quit()
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.awoken && !mb.destroyed)
					Call(mb, "OnApplicationQuit");
			Reset();
		}

		internal static void DestroyScene()
		{
			foreach (GameObject go in roots.ToArray())
				DestroyNow(go);
		}

		// Destroys every object of the scene, for a fresh start; data objects (ScriptableObjects) live on, as assets
		// outlive a scene in Unity.
		public static void Reset()
		{
			DestroyScene();
			roots.Clear();
			gameObjects.Clear();
			behaviours.Clear();
			destroyQueue.Clear();
			Time.Reset();
			Input.Reset();
		}

		static void ForEachActive(string message)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.started && mb.isActiveAndEnabled && FindMethod(mb.GetType(), message, 0) != null)
					Call(mb, message);
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.coroutines.Count > 0)
					foreach (Coroutine c in mb.coroutines.ToArray())
						if (!mb.destroyed && c.WaitsForEndOfFrame == endOfFrame && (endOfFrame || c.Ready))
							c.Step();
		}

		internal static void Register(GameObject go)
		{
			gameObjects.Add(go);
			roots.Add(go);
		}

		internal static void AddRoot(GameObject go)
		{
			if (!go.isAsset && !roots.Contains(go))
				roots.Add(go);
		}

		internal static void RemoveRoot(GameObject go)
		{
			roots.Remove(go);
		}

		public static IEnumerable<GameObject> Roots()
		{
			return roots.Where(go => !go.destroyed).ToArray();
		}

		internal static IEnumerable<GameObject> AllGameObjects()
		{
			return gameObjects.Where(go => !go.destroyed).ToArray();
		}

		internal static void RegisterScriptable(ScriptableObject so)
		{
			scriptables.Add(so);
		}

		internal static IEnumerable<Object> FindObjects(Type type)
		{
			if (typeof(ScriptableObject).IsAssignableFrom(type))
				return scriptables.Where(s => !s.destroyed && type.IsInstanceOfType(s)).ToArray();
			if (type == typeof(GameObject))
				return AllGameObjects().Where(go => go.activeInHierarchy).ToArray();
			return AllGameObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.GetComponents(type)).ToArray();
		}

		internal static Component CreateComponent(GameObject go, Type type)
		{
			if (typeof(RectTransform).IsAssignableFrom(type) && go.transform != null && !(go.transform is RectTransform))
				return ReplaceTransform(go, type);
			Component c = (Component)Activator.CreateInstance(type, true);
			Cloner.SerializedDefaults(c, 0);
			c.owner = go;
			go.components.Add(c);
			if (c is Transform && go.transform == null)
				go.transform = (Transform)c;
			if (c is MonoBehaviour && !go.isAsset)
				behaviours.Add((MonoBehaviour)c);
			return c;
		}

		// A UI component turns the object's Transform into a RectTransform, keeping its place in the hierarchy.
		static Component ReplaceTransform(GameObject go, Type type)
		{
			Transform old = go.transform;
			Transform rt = (Transform)Activator.CreateInstance(type, true);
			rt.owner = go;
			rt.parentInternal = old.parentInternal;
			if (old.parentInternal != null)
				old.parentInternal.children[old.parentInternal.children.IndexOf(old)] = rt;
			foreach (Transform child in old.children)
			{
				child.parentInternal = rt;
				rt.children.Add(child);
			}
			old.children.Clear();
			rt.localPosition = old.localPosition;
			rt.localRotation = old.localRotation;
			rt.localScale = old.localScale;
			go.components[go.components.IndexOf(old)] = rt;
			go.transform = rt;
			old.destroyed = true;
			return rt;
		}

		// Brings an object made as an asset (a prefab's copy, a placeholder) into the scene, with its hierarchy.
		internal static void Adopt(GameObject go)
		{
			foreach (GameObject d in go.SelfAndDescendants(true))
			{
				d.isAsset = false;
				gameObjects.Add(d);
				foreach (Component c in d.components)
					if (c is MonoBehaviour)
						behaviours.Add((MonoBehaviour)c);
			}
			if (go.transform.parent == null)
				roots.Add(go);
		}

		internal static void OnComponentAdded(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && c.gameObject.activeInHierarchy)
				Wake(mb);
		}

		static void Wake(MonoBehaviour mb)
		{
			if (!mb.awoken)
			{
				mb.awoken = true;
				Call(mb, "Awake");
			}
			if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy)
				Call(mb, "OnEnable");
		}

		internal static void OnActiveChanged(GameObject go, bool was)
		{
			bool now = go.activeInHierarchy;
			if (now != was)
				Propagate(go, now, true);
		}

		static void Propagate(GameObject go, bool now, bool first)
		{
			if (!first && !go.activeSelf)
				return;
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed)
					continue;
				if (now)
					Wake(mb);
				else
				{
					if (mb.awoken && mb.enabled)
						Call(mb, "OnDisable");
					mb.StopAllCoroutines();
				}
			}
			foreach (Transform child in go.transform.children.ToArray())
				Propagate(child.gameObject, now, false);
		}

		internal static void OnEnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || !mb.awoken || mb.destroyed || !mb.gameObject.activeInHierarchy)
				return;
			Call(mb, mb.enabled ? "OnEnable" : "OnDisable");
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		internal static void DestroyNow(Object obj)
		{
			if (Object.IsNull(obj))
				return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				bool active = go.activeInHierarchy;
				foreach (Transform child in go.transform.children.ToArray())
					DestroyNow(child.gameObject);
				foreach (Component c in go.components.ToArray())
					DestroyComponent(c, active);
				if (go.transform.parentInternal != null)
					go.transform.parentInternal.children.Remove(go.transform);
				roots.Remove(go);
				gameObjects.Remove(go);
				go.destroyed = true;
				return;
			}
			Component comp = obj as Component;
			if (comp is Transform)
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (comp != null)
			{
				DestroyComponent(comp, comp.gameObject.activeInHierarchy);
				comp.gameObject.components.Remove(comp);
			}
			else
			{
				if (obj is ScriptableObject)
				{
					Call(obj, "OnDisable");
					Call(obj, "OnDestroy");
					scriptables.Remove((ScriptableObject)obj);
				}
				obj.destroyed = true;
			}
		}

		static void DestroyComponent(Component c, bool active)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				if (active && mb.awoken && mb.enabled)
					Call(mb, "OnDisable");
				if (mb.awoken)
					Call(mb, "OnDestroy");
				mb.StopAllCoroutines();
				mb.CancelInvoke();
				behaviours.Remove(mb);
			}
			c.destroyed = true;
		}

		// A message of that name (and that many arguments) on the type or one of its bases, public or not.
		internal static MethodInfo FindMethod(Type type, string name, int argCount)
		{
			(Type, string, int) key = (type, name, argCount);
			MethodInfo found;
			if (methods.TryGetValue(key, out found))
				return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition);
			methods[key] = found;
			return found;
		}

		// Calls a message by name as Unity does: a missing method is no error, an exception is logged and the frame goes on.
		internal static bool Call(Object target, string name, params object[] args)
		{
			MethodInfo m = FindMethod(target.GetType(), name, args.Length);
			if (m == null)
			{
				m = FindMethod(target.GetType(), name, args.Length > 0 ? 0 : 1);
				args = args.Length > 0 ? new object[0] : new object[1];
			}
			if (m == null)
				return false;
			try
			{
				object result = m.Invoke(target, args);
				MonoBehaviour mb = target as MonoBehaviour;
				if (result is IEnumerator && mb != null)
					mb.StartCoroutine((IEnumerator)result);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			return true;
		}

		internal static bool SendMessage(GameObject go, string name, object value)
		{
			bool received = false;
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour && !c.destroyed)
					received |= value == null ? Call(c, name) : Call(c, name, value);
			return received;
		}
	}
}
