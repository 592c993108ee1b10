// Stand-in for the Unity engine (UnityEngine): the frame loop Unity runs (Start, Update, coroutines, Invoke, LateUpdate, end of frame, deferred Destroy), plus entries to drive it from a program or a test.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
	public static class EngineLoop
	{
		static readonly object postLock = new object();
		static List<Action> posted = new List<Action>();
		static int loopThreadId = -1;
		static double lastFrame = Time.RealSeconds();

		// Destroys every object (DontDestroyOnLoad ones too), drops coroutines, invokes and posted
		// actions, and restarts Time. PlayerPrefs are kept.
		public static void Reset()
		{
			loopThreadId = Thread.CurrentThread.ManagedThreadId;
			EngineScene.DestroyAll();
			lock (postLock)
			{
				posted.Clear();
			}
			Time.Reset();
			Application.Reset();
			lastFrame = Time.RealSeconds();
		}

		public static void Step()
		{
			loopThreadId = Thread.CurrentThread.ManagedThreadId;
			double now = Time.RealSeconds();
			// Real elapsed time with no upper bound, whereas Unity caps deltaTime at
			// Time.maximumDeltaTime, so after a long stall Time.time here jumps by the whole gap.
			Time.m_DeltaTime = (float)(now - lastFrame);
			Time.m_Time += Time.m_DeltaTime;
			Time.m_FrameCount++;
			lastFrame = now;

			List<Action> actions;
			lock (postLock)
			{
				actions = posted;
				posted = new List<Action>();
			}
			foreach (Action action in actions)
			{
				try
				{
					action();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}

			// The frame sends no FixedUpdate or OnGUI, both of which Unity also calls during its
			// frame.
			EngineScene.Frame();
			Thread.Sleep(5);
		}

		public static void RunFrames(int count)
		{
			for (int i = 0; i < count; i++)
				Step();
		}

		// Steps until the condition holds (true) or maxSeconds of real time pass (false).
		public static bool RunUntil(Func<bool> condition, float maxSeconds)
		{
			double start = Time.RealSeconds();
			while (true)
			{
				if (condition())
					return true;
				if (Time.RealSeconds() - start >= maxSeconds)
					return false;
				Step();
			}
		}

		// Runs until Application.Quit() or maxSeconds (no limit when <= 0); then, as when a Unity
		// player quits, OnApplicationQuit is sent to every active behaviour.
		public static void Run(float maxSeconds)
		{
			double start = Time.RealSeconds();
			while (!Application.m_QuitRequested && (maxSeconds <= 0f || Time.RealSeconds() - start < maxSeconds))
				Step();
			Application.m_QuitRequested = false;
			EngineScene.SendToAll("OnApplicationQuit", null, false);
		}

		// Thread-safe: the action runs on the loop thread at the start of the next frame.
		public static void Post(Action action)
		{
			lock (postLock)
			{
				posted.Add(action);
			}
		}

		internal static bool OnLoopThread()
		{
			return loopThreadId == -1 || loopThreadId == Thread.CurrentThread.ManagedThreadId;
		}
	}

	// The objects of the running "scene" and the work scheduled on them.
	internal static class EngineScene
	{
		class Invocation
		{
			public MonoBehaviour target;
			public string methodName;
			public float time;
			public bool cancelled;
		}

		static List<GameObject> objects = new List<GameObject>();
		static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static List<Invocation> invocations = new List<Invocation>();
		static List<Object> destroys = new List<Object>();

		internal static void Register(GameObject go)
		{
			objects.Add(go);
		}

		internal static void RegisterBehaviour(MonoBehaviour mb)
		{
			behaviours.Add(mb);
		}

		internal static GameObject[] AllObjects()
		{
			return objects.ToArray();
		}

		// ---- frame

		internal static void Frame()
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (!mb.m_Started && mb.m_Awoken && Runs(mb))
				{
					mb.m_Started = true;
					IEnumerator routine = EngineMessages.Call(mb, "Start") as IEnumerator;
					if (routine != null)
						StartCoroutine(mb, routine);
				}
			}
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (mb.m_Started && Runs(mb))
					EngineMessages.Call(mb, "Update");
			}
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (!co.m_Done && !co.m_EndOfFrame && Ready(co))
					Advance(co);
			}
			foreach (Invocation inv in invocations.ToArray())
			{
				if (inv.cancelled)
					continue;
				if (!inv.target.IsAlive())
				{
					inv.cancelled = true;
					continue;
				}
				if (Time.time >= inv.time)
				{
					inv.cancelled = true;
					if (EngineMessages.Find(inv.target.GetType(), inv.methodName, false) == null)
						Debug.LogError("Invoke: " + inv.target.GetType().Name + " has no method " + inv.methodName);
					else
						EngineMessages.Call(inv.target, inv.methodName);
				}
			}
			invocations.RemoveAll(delegate(Invocation inv) { return inv.cancelled; });
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (mb.m_Started && Runs(mb))
					EngineMessages.Call(mb, "LateUpdate");
			}
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (!co.m_Done && co.m_EndOfFrame)
				{
					co.m_EndOfFrame = false;
					Advance(co);
				}
			}
			coroutines.RemoveAll(delegate(Coroutine co) { return co.m_Done; });
			for (int pass = 0; pass < 10 && destroys.Count > 0; pass++)
			{
				List<Object> due = destroys;
				destroys = new List<Object>();
				foreach (Object obj in due)
					DestroyNow(obj);
			}
			Application.FinishLoadLevel();
		}

		static bool Runs(MonoBehaviour mb)
		{
			return !mb.m_Destroyed && mb.m_Enabled && mb.m_GameObject.activeInHierarchy;
		}

		// ---- activation

		internal static void AwakeAndEnable(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (ReferenceEquals(mb, null) || mb.m_Destroyed)
				return;
			if (!mb.m_Awoken)
			{
				mb.m_Awoken = true;
				EngineMessages.Call(mb, "Awake");
			}
			if (mb.m_Enabled && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
				Enable(mb);
		}

		internal static void Enable(MonoBehaviour mb)
		{
			if (mb.m_OnEnableCalled)
				return;
			mb.m_OnEnableCalled = true;
			EngineMessages.Call(mb, "OnEnable");
		}

		internal static void Disable(MonoBehaviour mb)
		{
			if (!mb.m_OnEnableCalled)
				return;
			mb.m_OnEnableCalled = false;
			EngineMessages.Call(mb, "OnDisable");
		}

		// Raises Awake/OnEnable or OnDisable down the hierarchy after go's activeInHierarchy changed;
		// deactivation stops the coroutines, as in Unity.
		internal static void Propagate(GameObject go, bool active)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (ReferenceEquals(mb, null) || mb.m_Destroyed)
					continue;
				if (active)
				{
					if (go.activeInHierarchy)
						AwakeAndEnable(mb);
				}
				else
				{
					Disable(mb);
					StopCoroutines(mb);
				}
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
			{
				if (child.m_GameObject.m_ActiveSelf)
					Propagate(child.m_GameObject, active);
			}
		}

		// ---- destroy

		internal static void DestroyLater(Object obj)
		{
			destroys.Add(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_Destroyed)
				return;
			GameObject go = obj as GameObject;
			if (!ReferenceEquals(go, null))
			{
				DestroyGameObject(go);
				return;
			}
			Component c = obj as Component;
			if (!ReferenceEquals(c, null))
			{
				if (c is Transform)
				{
					Debug.LogError("Destroy: the Transform of '" + c.name + "' goes only with its GameObject");
					return;
				}
				KillComponent(c);
				if (!ReferenceEquals(c.m_GameObject, null))
					c.m_GameObject.m_Components.Remove(c);
				return;
			}
			obj.m_Destroyed = true;
		}

		static void DestroyGameObject(GameObject go)
		{
			if (go.m_Dying || go.m_Destroyed)
				return;
			Kill(go);
			Transform parent = go.m_Transform.m_Parent;
			if (!ReferenceEquals(parent, null))
				parent.m_Children.Remove(go.m_Transform);
		}

		static void Kill(GameObject go)
		{
			go.m_Dying = true;
			foreach (Component c in go.m_Components.ToArray())
				KillComponent(c);
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
				Kill(child.m_GameObject);
			go.m_Destroyed = true;
			objects.Remove(go);
		}

		static void KillComponent(Component c)
		{
			if (c.m_Destroyed)
				return;
			MonoBehaviour mb = c as MonoBehaviour;
			if (!ReferenceEquals(mb, null))
			{
				Disable(mb);
				if (mb.m_Awoken)
					EngineMessages.Call(mb, "OnDestroy");
				StopCoroutines(mb);
				behaviours.Remove(mb);
			}
			c.m_Destroyed = true;
		}

		// LoadLevel: every root object not kept with DontDestroyOnLoad goes.
		internal static void DestroySceneObjects()
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (ReferenceEquals(go.m_Transform.m_Parent, null) && !go.m_DontDestroyOnLoad)
					DestroyGameObject(go);
			}
		}

		internal static void DestroyAll()
		{
			for (int pass = 0; pass < 5 && objects.Count > 0; pass++)
			{
				foreach (GameObject go in objects.ToArray())
				{
					if (ReferenceEquals(go.m_Transform.m_Parent, null))
						DestroyGameObject(go);
				}
			}
			objects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			invocations.Clear();
			destroys.Clear();
		}

		// ---- lookups

		internal static GameObject Find(string name)
		{
			if (name.IndexOf('/') < 0)
			{
				foreach (GameObject go in objects)
				{
					if (go.m_Name == name && go.activeInHierarchy)
						return go;
				}
				return null;
			}
			bool fromRoot = name.StartsWith("/");
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject go in objects)
			{
				if (go.m_Name != parts[parts.Length - 1] || !go.activeInHierarchy)
					continue;
				Transform t = go.m_Transform;
				bool match = true;
				for (int i = parts.Length - 2; i >= 0 && match; i--)
				{
					t = t.m_Parent;
					match = !ReferenceEquals(t, null) && t.m_GameObject.m_Name == parts[i];
				}
				if (match && fromRoot && !ReferenceEquals(t.m_Parent, null))
					match = false;
				if (match)
					return go;
			}
			return null;
		}

		internal static Object[] FindObjects(Type type, bool firstOnly)
		{
			List<Object> result = new List<Object>();
			foreach (GameObject go in objects)
			{
				if (!go.activeInHierarchy || go.m_Destroyed)
					continue;
				if (type.IsInstanceOfType(go))
					result.Add(go);
				foreach (Component c in go.m_Components)
				{
					if (type.IsInstanceOfType(c) && !c.m_Destroyed)
						result.Add(c);
				}
				if (firstOnly && result.Count > 0)
					break;
			}
			return result.ToArray();
		}

		internal static Type FindType(string className)
		{
			foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = assembly.GetType(className, false);
				if (t != null && typeof(Component).IsAssignableFrom(t))
					return t;
			}
			return null;
		}

		internal static void SendToAll(string methodName, object arg, bool hasArg)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (!mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
					EngineMessages.Call(mb, methodName, arg, hasArg);
			}
		}

		internal static void SendToAll(string methodName, int arg)
		{
			SendToAll(methodName, arg, true);
		}

		// ---- instantiate

		internal static Object Clone(Object original)
		{
			if (ReferenceEquals(original, null) || !original.IsAlive())
				throw new ArgumentException("Instantiate: the original is null or destroyed");
			GameObject sourceGo = original as GameObject;
			Component sourceComponent = original as Component;
			if (!ReferenceEquals(sourceComponent, null))
				sourceGo = sourceComponent.m_GameObject;
			if (ReferenceEquals(sourceGo, null))
			{
				// The copy shares every reference field with the original, lists included, where
				// Unity's Instantiate gives the copy its own serialized data.
				Object copy = (Object)typeof(object).GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(original, null);
				copy.m_Name = original.m_Name + "(Clone)";
				return copy;
			}

			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject root = CloneTree(sourceGo, null, map);
			root.m_Name = sourceGo.m_Name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component)
					CopyFields((Component)pair.Key, (Component)pair.Value, map);
			}
			if (root.activeInHierarchy)
				Propagate(root, true);
			return ReferenceEquals(sourceComponent, null) ? root : map[sourceComponent];
		}

		static GameObject CloneTree(GameObject source, GameObject parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(source.m_Name, source.m_ActiveSelf);
			go.tag = source.tag;
			go.layer = source.layer;
			if (!ReferenceEquals(parent, null))
			{
				go.m_Transform.m_Parent = parent.m_Transform;
				parent.m_Transform.m_Children.Add(go.m_Transform);
			}
			map[source] = go;
			map[source.m_Transform] = go.m_Transform;
			foreach (Component c in source.m_Components)
			{
				if (c is Transform || c.m_Destroyed)
					continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				go.Attach(copy);
				map[c] = copy;
			}
			foreach (Transform child in source.m_Transform.m_Children)
				CloneTree(child.m_GameObject, go, map);
			return go;
		}

		// Field values are copied shallowly; references to objects inside the cloned hierarchy are
		// pointed at their copies, as Unity does.
		static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
		{
			Transform st = source as Transform;
			if (!ReferenceEquals(st, null))
			{
				Transform tt = (Transform)target;
				tt.localPosition = st.localPosition;
				tt.localRotation = st.localRotation;
				tt.localScale = st.localScale;
				return;
			}
			Behaviour sb = source as Behaviour;
			if (!ReferenceEquals(sb, null))
				((Behaviour)target).m_Enabled = sb.m_Enabled;
			for (Type t = source.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				// Every instance field is copied, private and [NonSerialized] ones and
				// dictionaries included, and a [Serializable] class value is shared with the
				// source; Unity copies only serialized fields, leaves the rest at their initial
				// values and gives nested serializable objects their own copy.
				foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
				{
					object value = f.GetValue(source);
					Object uo = value as Object;
					Object mapped;
					if (!ReferenceEquals(uo, null) && map.TryGetValue(uo, out mapped))
						value = mapped;
					// Lists and arrays are serialized by value, so the copy gets its own.
					else if (value is Array)
						value = ((Array)value).Clone();
					else if (value is IList && value.GetType().IsGenericType)
						value = Activator.CreateInstance(value.GetType(), value);
					f.SetValue(target, value);
				}
			}
		}

		// ---- coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
				return null;
			if (ReferenceEquals(owner.m_GameObject, null) || owner.m_Destroyed || !owner.m_GameObject.activeInHierarchy)
			{
				Debug.LogError("StartCoroutine: '" + owner.name + "' is inactive or destroyed");
				return null;
			}
			Coroutine co = new Coroutine();
			co.m_Owner = owner;
			co.m_Routine = routine;
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		static void Advance(Coroutine co)
		{
			bool more;
			try
			{
				more = co.m_Routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (!more || co.m_Done)
			{
				co.m_Done = true;
				return;
			}
			object wait = co.m_Routine.Current;
			co.m_Wait = wait;
			co.m_Child = null;
			co.m_EndOfFrame = false;
			co.m_ResumeFrame = Time.frameCount + 1;
			if (wait is WaitForSeconds)
				co.m_WaitUntil = Time.time + ((WaitForSeconds)wait).m_Seconds;
			else if (wait is WaitForEndOfFrame)
				co.m_EndOfFrame = true;
			else if (wait is Coroutine)
				co.m_Child = (Coroutine)wait;
			else if (wait is IEnumerator)
			{
				co.m_Child = StartCoroutine(co.m_Owner, (IEnumerator)wait);
				if (co.m_Child == null)
					co.m_Done = true;
			}
		}

		static bool Ready(Coroutine co)
		{
			if (!co.m_Owner.IsAlive())
			{
				co.m_Done = true;
				return false;
			}
			object wait = co.m_Wait;
			if (wait is WaitForSeconds)
				return Time.time >= co.m_WaitUntil;
			if (co.m_Child != null)
				return co.m_Child.m_Done;
			WWW www = wait as WWW;
			if (www != null)
				return www.isDone;
			return Time.frameCount >= co.m_ResumeFrame;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine co in coroutines)
			{
				if (ReferenceEquals(co.m_Owner, owner))
					co.m_Done = true;
			}
		}

		// ---- invoke

		internal static void AddInvoke(MonoBehaviour target, string methodName, float time)
		{
			Invocation inv = new Invocation();
			inv.target = target;
			inv.methodName = methodName;
			inv.time = Time.time + time;
			invocations.Add(inv);
		}
	}

	// Unity messages found by name on the object's class hierarchy, private or public, with 0 or 1
	// parameter.
	internal static class EngineMessages
	{
		static readonly Dictionary<Type, Dictionary<string, System.Reflection.MethodInfo[]>> cache = new Dictionary<Type, Dictionary<string, System.Reflection.MethodInfo[]>>();

		internal static System.Reflection.MethodInfo Find(Type type, string name, bool hasArg)
		{
			Dictionary<string, System.Reflection.MethodInfo[]> byName;
			if (!cache.TryGetValue(type, out byName))
			{
				byName = new Dictionary<string, System.Reflection.MethodInfo[]>();
				cache[type] = byName;
			}
			System.Reflection.MethodInfo[] candidates;
			if (!byName.TryGetValue(name, out candidates))
			{
				System.Reflection.MethodInfo zero = null;
				System.Reflection.MethodInfo one = null;
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					foreach (System.Reflection.MethodInfo m in t.GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
					{
						if (m.Name != name || m.IsAbstract || m.ContainsGenericParameters)
							continue;
						int count = m.GetParameters().Length;
						if (count == 0 && zero == null)
							zero = m;
						else if (count == 1 && one == null)
							one = m;
					}
				}
				candidates = new System.Reflection.MethodInfo[] { zero, one };
				byName[name] = candidates;
			}
			if (hasArg)
				return candidates[1] ?? candidates[0];
			return candidates[0] ?? candidates[1];
		}

		internal static object Call(object target, string name)
		{
			return Call(target, name, null, false);
		}

		internal static object Call(object target, string name, object arg, bool hasArg)
		{
			System.Reflection.MethodInfo m = Find(target.GetType(), name, hasArg);
			if (m == null)
				return null;
			return Invoke(target, m, arg);
		}

		internal static bool SendToObject(GameObject go, string name, object arg)
		{
			bool received = false;
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (ReferenceEquals(mb, null) || mb.m_Destroyed)
					continue;
				System.Reflection.MethodInfo m = Find(mb.GetType(), name, arg != null);
				if (m == null)
					continue;
				received = true;
				// As in Unity, a message naming a coroutine starts it.
				IEnumerator routine = Invoke(mb, m, arg) as IEnumerator;
				if (routine != null)
					mb.StartCoroutine(routine);
			}
			return received;
		}

		static object Invoke(object target, System.Reflection.MethodInfo m, object arg)
		{
			object[] args = null;
			System.Reflection.ParameterInfo[] parameters = m.GetParameters();
			if (parameters.Length == 1)
			{
				Type pt = parameters[0].ParameterType;
				if (arg == null && pt.IsValueType)
					arg = Activator.CreateInstance(pt);
				args = new object[] { arg };
			}
			try
			{
				return m.Invoke(target, args);
			}
			catch (System.Reflection.TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (ArgumentException e)
			{
				Debug.LogException(e);
			}
			return null;
		}
	}
}
