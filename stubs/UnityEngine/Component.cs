// Stand-in for the Unity engine (UnityEngine): Component and Behaviour, forwarding to their GameObject.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_GameObject;

		internal override bool IsAlive()
		{
			return !m_Destroyed && !ReferenceEquals(m_GameObject, null);
		}

		internal override string GetName()
		{
			return ReferenceEquals(m_GameObject, null) ? m_Name : m_GameObject.name;
		}

		internal override void SetName(string value)
		{
			if (ReferenceEquals(m_GameObject, null))
				m_Name = value;
			else
				m_GameObject.name = value;
		}

		public GameObject gameObject
		{
			// A destroyed component still answers this and the forwarding members below through
			// its GameObject, where Unity throws MissingReferenceException.
			get { return m_GameObject; }
		}

		public Transform transform
		{
			get { return m_GameObject.m_Transform; }
		}

		// Unity 3's obsolete per-component shortcut for the GameObject's active state.
		public bool active
		{
			get { return m_GameObject.active; }
			set { m_GameObject.active = value; }
		}

		public AudioSource audio
		{
			get { return GetComponent<AudioSource>(); }
		}

		public Collider collider
		{
			get { return GetComponent<Collider>(); }
		}

		public Component GetComponent(Type type)
		{
			return m_GameObject.GetComponent(type);
		}

		public T GetComponent<T>()
		{
			return m_GameObject.GetComponent<T>();
		}

		public T[] GetComponents<T>()
		{
			return m_GameObject.GetComponents<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return m_GameObject.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return m_GameObject.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return m_GameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public void SendMessage(string methodName)
		{
			m_GameObject.SendMessage(methodName);
		}

		public void SendMessage(string methodName, object value)
		{
			m_GameObject.SendMessage(methodName, value);
		}
	}

	public class Behaviour : Component
	{
		internal bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value)
					return;
				m_Enabled = value;
				MonoBehaviour mb = this as MonoBehaviour;
				if (!ReferenceEquals(mb, null) && !ReferenceEquals(m_GameObject, null) && mb.m_Awoken && m_GameObject.activeInHierarchy)
				{
					if (value)
						EngineScene.Enable(mb);
					else
						EngineScene.Disable(mb);
				}
			}
		}
	}
}
