// Stand-in for the Unity engine (UnityEngine): GameObject with its components, active state, tags, Find and messages; no rendering.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal bool m_DontDestroyOnLoad;
		internal bool m_Dying;
		string m_Tag = "Untagged";

		/// <summary>
		/// Unlike Unity, where layer is a property that rejects values outside 0 to 31, this stub
		/// keeps layer as a plain field that takes any int.
		/// </summary>
		public int layer;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, true)
		{
		}

		internal GameObject(string name, bool active)
		{
			m_Name = name;
			m_ActiveSelf = active;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			EngineScene.Register(this);
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public Transform transform
		{
			get { return m_Transform; }
		}

		public string tag
		{
			get { return m_Tag; }
			// Any string is stored here, even a tag that is not defined; Unity throws when the tag
			// is not defined.
			set { m_Tag = value; }
		}

		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!m_ActiveSelf)
					return false;
				Transform parent = m_Transform.m_Parent;
				return ReferenceEquals(parent, null) || parent.m_GameObject.activeInHierarchy;
			}
		}

		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value)
				return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			bool now = activeInHierarchy;
			if (was != now)
				EngineScene.Propagate(this, now);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			Component c = (Component)Activator.CreateInstance(componentType, true);
			Attach(c);
			if (activeInHierarchy)
				EngineScene.AwakeAndEnable(c);
			return c;
		}

		public Component AddComponent(string className)
		{
			Type t = EngineScene.FindType(className);
			if (t == null)
			{
				Debug.LogError("AddComponent: no component class named " + className);
				return null;
			}
			return AddComponent(t);
		}

		internal void Attach(Component c)
		{
			c.m_GameObject = this;
			m_Components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (!ReferenceEquals(mb, null))
				EngineScene.RegisterBehaviour(mb);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
			{
				if (type.IsInstanceOfType(c))
					return c;
			}
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_Components)
			{
				if (c is T)
					return (T)(object)c;
			}
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			List<T> result = new List<T>();
			foreach (Component c in m_Components)
			{
				if (c is T)
					result.Add((T)(object)c);
			}
			return result.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			T[] all = GetComponentsInChildren<T>(false);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(typeof(T), includeInactive, found);
			T[] result = new T[found.Count];
			for (int i = 0; i < found.Count; i++)
				result[i] = (T)(object)found[i];
			return result;
		}

		internal void CollectInChildren(Type type, bool includeInactive, List<Component> result)
		{
			if (!includeInactive && !activeInHierarchy)
				return;
			foreach (Component c in m_Components)
			{
				if (type.IsInstanceOfType(c))
					result.Add(c);
			}
			foreach (Transform child in m_Transform.m_Children)
				child.m_GameObject.CollectInChildren(type, includeInactive, result);
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = EngineMessages.SendToObject(this, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage: nothing on '" + m_Name + "' receives " + methodName);
		}

		public static GameObject Find(string name)
		{
			return EngineScene.Find(name);
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in EngineScene.AllObjects())
			{
				// A tag that is not defined gives null in this stub; Unity throws for it.
				if (go.m_Tag == tag && go.activeInHierarchy)
					return go;
			}
			return null;
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}
}
