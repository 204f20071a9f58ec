// Stands in for UnityEngine.GameObject: active flags, tag, layer, components, messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal bool m_IsTemplate;
		internal bool m_DontDestroy;
		string m_Tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			Host.Register(this);
		}
		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any string is accepted here, and null becomes Untagged; Unity instead throws for a tag
		/// that is not defined in the project's tag list.
		/// </summary>
		public string tag { get { return m_Tag; } set { m_Tag = value ?? "Untagged"; } }
		/// <summary>
		/// Any int is stored here; Unity accepts only layers 0 to 31 and logs an error for others.
		/// </summary>
		public int layer { get; set; }
		public bool isStatic { get; set; }
		public bool activeSelf { get { return m_ActiveSelf; } }
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		public bool activeInHierarchy
		{
			get
			{
				if (!m_ActiveSelf || m_Destroyed) return false;
				Transform p = m_Transform.m_Parent;
				if (p == null) return !m_IsTemplate;
				return p.m_GameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			Host.ActiveChanged(this, was);
		}

		public bool CompareTag(string tag) { return m_Tag == tag; }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type componentType) { return Host.AddComponent(this, componentType); }

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public Component GetComponent(string type)
		{
			foreach (Component c in m_Components) if (c.GetType().Name == type || c.GetType().FullName == type) return c;
			return null;
		}
		public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null && !(component is Object && (Object)(object)component == null); }
		public T[] GetComponents<T>() { List<T> l = new List<T>(); GetComponents(l); return l.ToArray(); }
		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (Component c in m_Components) if (c is T) results.Add((T)(object)c);
		}
		public Component[] GetComponents(Type type)
		{
			List<Component> l = new List<Component>();
			foreach (Component c in m_Components) if (type.IsInstanceOfType(c)) l.Add(c);
			return l.ToArray();
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return null;
			Component c = GetComponent(type);
			if (c != null) return c;
			foreach (Transform child in m_Transform.m_Children)
			{
				c = child.m_GameObject.GetComponentInChildren(type, includeInactive);
				if (c != null) return c;
			}
			return null;
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { List<T> l = new List<T>(); GetComponentsInChildren(includeInactive, l); return l.ToArray(); }
		public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			CollectInChildren(typeof(T), includeInactive, results);
		}
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			List<Component> l = new List<Component>();
			CollectInChildren(type, includeInactive, l);
			return l.ToArray();
		}
		void CollectInChildren<T>(Type type, bool includeInactive, List<T> results)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in m_Components) if (type.IsInstanceOfType(c)) results.Add((T)(object)c);
			foreach (Transform child in m_Transform.m_Children) child.m_GameObject.CollectInChildren(type, includeInactive, results);
		}

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
		public T GetComponentInParent<T>(bool includeInactive) { return (T)(object)GetComponentInParent(typeof(T), includeInactive); }
		public Component GetComponentInParent(Type type) { return GetComponentInParent(type, false); }
		public Component GetComponentInParent(Type type, bool includeInactive)
		{
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				if (!includeInactive && !t.m_GameObject.activeInHierarchy) continue;
				Component c = t.m_GameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}
		public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<T> l = new List<T>();
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				if (!includeInactive && !t.m_GameObject.activeInHierarchy) continue;
				foreach (Component c in t.m_GameObject.m_Components) if (c is T) l.Add((T)(object)c);
			}
			return l.ToArray();
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Host.SendMessage(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool any = false;
			for (Transform t = m_Transform; t != null; t = t.m_Parent) any |= Host.SendMessage(t.m_GameObject, methodName, value);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool any = Broadcast(methodName, parameter);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
		bool Broadcast(string methodName, object parameter)
		{
			if (!activeInHierarchy) return false;
			bool any = Host.SendMessage(this, methodName, parameter);
			foreach (Transform child in m_Transform.m_Children.ToArray()) any |= child.m_GameObject.Broadcast(methodName, parameter);
			return any;
		}

		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			if (name.IndexOf('/') >= 0)
			{
				bool rooted = name[0] == '/';
				string path = rooted ? name.Substring(1) : name;
				int slash = path.IndexOf('/');
				string first = slash < 0 ? path : path.Substring(0, slash);
				foreach (GameObject go in Host.SceneObjects())
				{
					if (!go.activeInHierarchy || go.name != first) continue;
					if (rooted && go.m_Transform.m_Parent != null) continue;
					if (slash < 0) return go;
					Transform t = go.m_Transform.Find(path.Substring(slash + 1));
					if (t != null && t.m_GameObject.activeInHierarchy) return t.m_GameObject;
				}
				return null;
			}
			foreach (GameObject go in Host.SceneObjects()) if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}
		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in Host.SceneObjects()) if (go.m_Tag == tag && go.activeInHierarchy) return go;
			return null;
		}
	}
}
