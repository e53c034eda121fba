// Stand-in for UnityEngine.GameObject: components, active state, tags and layers, messages by name, and the scene searches.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> components = new List<Component>();
		[NonSerialized] internal bool isAsset;
		[NonSerialized] Transform m_Transform;
		bool m_Active = true;

		/// <summary>
		/// Any int is kept as the layer here, while Unity accepts only 0 to 31 and logs an error
		/// for any other value.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string is accepted as a tag here, while Unity throws a UnityException when the tag
		/// is not defined in the project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false, typeof(Transform))
		{
		}

		public GameObject(string name, params Type[] components) : this(name, false, new[] { typeof(Transform) }.Concat(components).ToArray())
		{
		}

		internal GameObject(string name, bool asAsset, params Type[] componentTypes)
		{
			this.name = name;
			isAsset = asAsset;
			Type transformType = componentTypes.LastOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
			m_Transform = (Transform)Engine.CreateComponent(this, transformType);
			if (!isAsset)
				Engine.Register(this);
			foreach (Type t in componentTypes)
				if (!typeof(Transform).IsAssignableFrom(t))
					AddComponent(t);
		}

		internal GameObject(string name, Transform transform, bool asAsset)
		{
			this.name = name;
			isAsset = asAsset;
			m_Transform = transform;
		}

		public Transform transform
		{
			get { return m_Transform; }
			internal set { m_Transform = value; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf
		{
			get { return m_Active; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (destroyed || isAsset)
					return false;
				for (Transform t = m_Transform; t != null; t = t.parentInternal)
					if (!t.owner.m_Active)
						return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (m_Active == value)
				return;
			bool was = activeInHierarchy;
			m_Active = value;
			Engine.OnActiveChanged(this, was);
		}

		internal void SetActiveSilently(bool value)
		{
			m_Active = value;
		}

		public bool CompareTag(string tag)
		{
			return this.tag == tag;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (t != null && typeof(Component).IsAssignableFrom(t) && GetComponent(t) == null)
						AddComponent(t);
			Component c = Engine.CreateComponent(this, componentType);
			Engine.OnComponentAdded(c);
			return c;
		}

		IEnumerable<Component> Alive()
		{
			return components.Where(c => !c.destroyed);
		}

		public T GetComponent<T>()
		{
			return Alive().OfType<T>().FirstOrDefault();
		}

		public Component GetComponent(Type type)
		{
			return Alive().FirstOrDefault(type.IsInstanceOfType);
		}

		public Component GetComponent(string type)
		{
			return Alive().FirstOrDefault(c => c.GetType().Name == type);
		}

		public T[] GetComponents<T>()
		{
			return Alive().OfType<T>().ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			results.AddRange(Alive().OfType<T>());
		}

		public Component[] GetComponents(Type type)
		{
			return Alive().Where(type.IsInstanceOfType).ToArray();
		}

		internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
				yield break;
			yield return this;
			foreach (Transform child in m_Transform.children.ToArray())
				foreach (GameObject go in child.owner.SelfAndDescendants(includeInactive))
					yield return go;
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return SelfAndDescendants(includeInactive).SelectMany(go => go.Alive().OfType<T>()).ToArray();
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			results.AddRange(GetComponentsInChildren<T>(includeInactive));
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			return SelfAndDescendants(includeInactive).SelectMany(go => go.Alive().Where(type.IsInstanceOfType)).ToArray();
		}

		public T GetComponentInParent<T>()
		{
			return GetComponentsInParent<T>().FirstOrDefault();
		}

		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			List<T> found = new List<T>();
			for (Transform t = m_Transform; t != null; t = t.parentInternal)
				if (includeInactive || t.owner.activeInHierarchy)
					found.AddRange(t.owner.Alive().OfType<T>());
			return found.ToArray();
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!Engine.SendMessage(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			for (Transform t = m_Transform; t != null; t = t.parentInternal)
				received |= Engine.SendMessage(t.owner, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			foreach (GameObject go in SelfAndDescendants(false).ToArray())
				received |= Engine.SendMessage(go, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			if (name.Contains('/'))
			{
				string[] path = name.TrimStart('/').Split('/');
				foreach (GameObject root in Engine.Roots())
					if (root.name == path[0] && root.activeInHierarchy)
					{
						Transform t = path.Length == 1 ? root.transform : root.transform.Find(string.Join("/", path.Skip(1)));
						if (t != null && t.gameObject.activeInHierarchy)
							return t.gameObject;
					}
				return null;
			}
			return Engine.AllGameObjects().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
		}

		public static GameObject FindWithTag(string tag)
		{
			return FindGameObjectWithTag(tag);
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			return FindGameObjectsWithTag(tag).FirstOrDefault();
		}

		/// <summary>
		/// A tag that is not defined just matches nothing here and gives an empty array, while
		/// Unity throws a UnityException for it.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return Engine.AllGameObjects().Where(go => go.tag == tag && go.activeInHierarchy).ToArray();
		}
	}

}
