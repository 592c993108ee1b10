// Stand-in for the Unity engine (UnityEngine): the base Object, with Unity's "destroyed objects equal null" rule, Destroy, Instantiate and FindObjectOfType.
using System;

namespace UnityEngine
{
	public class Object
	{
		internal string m_Name = string.Empty;
		internal bool m_Destroyed;

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName()
		{
			return m_Name;
		}

		internal virtual void SetName(string value)
		{
			m_Name = value;
		}

		// A component made with "new" has no object in the engine, so it counts as null, as in Unity.
		internal virtual bool IsAlive()
		{
			return !m_Destroyed;
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = ReferenceEquals(x, null);
			bool yNull = ReferenceEquals(y, null);
			if (xNull && yNull)
				return true;
			if (yNull)
				return !x.IsAlive();
			if (xNull)
				return !y.IsAlive();
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public static void Destroy(Object obj)
		{
			if (ReferenceEquals(obj, null))
				return;
			EngineScene.DestroyLater(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (ReferenceEquals(obj, null))
				return;
			EngineScene.DestroyNow(obj);
		}

		public static void DestroyObject(Object obj)
		{
			Destroy(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			Component c = target as Component;
			if (!ReferenceEquals(c, null))
				go = c.gameObject;
			if (!ReferenceEquals(go, null))
				go.transform.root.gameObject.m_DontDestroyOnLoad = true;
		}

		public static Object Instantiate(Object original)
		{
			return EngineScene.Clone(original);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)EngineScene.Clone(original);
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] found = EngineScene.FindObjects(type, true);
			return found.Length > 0 ? found[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return EngineScene.FindObjects(type, false);
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.m_Name = string.Empty;
			EngineMessages.Call(so, "Awake");
			EngineMessages.Call(so, "OnEnable");
			return so;
		}
	}
}
