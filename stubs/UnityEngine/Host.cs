// The engine's player loop and object bookkeeping, driven by the host program (host/): not an engine type.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
	public static class Host
	{
		// ---- public API for the host program and tests ----
		public static readonly ConcurrentQueue<Action> MainThread = new ConcurrentQueue<Action>();
		public static Action<string> BuildScene;
		public static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();
		public static readonly List<string> SceneNames = new List<string>();
		public static readonly List<string> Errors = new List<string>();
		public static bool QuitRequested { get; internal set; }
		public static Vector3 MousePosition { get { return Input.s_MousePosition; } set { Input.s_MousePosition = value; } }
		public static Vector2 ScrollDelta { get { return Input.s_Scroll; } set { Input.s_Scroll = value; } }
		public static void SetKey(KeyCode key, bool down) { Input.Press(key, down); }
		public static void SetMouseButton(int button, bool down) { Input.Press(KeyCode.Mouse0 + button, down); }
		public static void TypeText(string text) { Input.s_InputString += text; }

		// Physics2D hooks its step here from its static constructor.
		internal static event Action<float> FixedStep;

		static readonly Stopwatch s_Clock = Stopwatch.StartNew();
		internal static float RealTime { get { return (float)s_Clock.Elapsed.TotalSeconds; } }

		static readonly List<GameObject> s_Objects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly List<Component> s_Deferred = new List<Component>();
		internal static readonly List<AsyncOperation> s_AsyncOps = new List<AsyncOperation>();
		internal static string s_PendingScene;
		static int s_Suspend;
		static int s_Removed;
		static bool s_PhysicsHooked;

		class InvokeEntry { public MonoBehaviour owner; public string method; public float time; public float repeat; }

		// ---- frame loop ----
		public static void Frame(float dt)
		{
			if (!s_PhysicsHooked)
			{
				s_PhysicsHooked = true;
				Type phys = typeof(Host).Assembly.GetType("UnityEngine.Physics2D");
				if (phys != null) System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(phys.TypeHandle);
			}
			Action a;
			while (MainThread.TryDequeue(out a)) Guard(a);

			Time.s_FrameCount++;
			// Game time advances only by the dt the host passes in, never by the wall clock as in
			// Unity; Unity's maximumDeltaTime cap and timeScale still apply.
			Time.s_DeltaTime = Mathf.Min(dt, Time.maximumDeltaTime) * Time.timeScale;
			Time.s_Time += Time.s_DeltaTime;

			RunPendingStarts();

			if (Time.fixedDeltaTime > 0f)
			{
				while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time + 1E-5f)
				{
					Time.s_FixedTime += Time.fixedDeltaTime;
					Time.s_InFixed = true;
					try
					{
						ForEachBehaviour("FixedUpdate");
						if (FixedStep != null) Guard(() => FixedStep(Time.fixedDeltaTime));
						RunCoroutines(2);
					}
					finally { Time.s_InFixed = false; }
				}
			}

			ForEachBehaviour("Update");
			RunCoroutines(0);
			RunInvokes();
			RunAsyncOps();
			ForEachBehaviour("LateUpdate");
			RunCoroutines(1);
			RunDestroyQueue();
			if (s_PendingScene != null) { string s = s_PendingScene; s_PendingScene = null; LoadScene(s); }
			Input.EndFrame();
			Compact();
		}

		static void Guard(Action a)
		{
			try { a(); }
			catch (Exception e) { Debug.LogException(e); }
		}

		// ---- logging ----
		internal static void Log(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			if (type == LogType.Exception && message is Exception)
			{
				Exception e = (Exception)message;
				text = e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace;
			}
			string line;
			switch (type)
			{
				case LogType.Warning: line = "Warning: " + text; break;
				case LogType.Error: case LogType.Assert: line = "Error: " + text; break;
				case LogType.Exception: line = "Exception: " + text; break;
				default: line = text; break;
			}
			if (type == LogType.Error || type == LogType.Assert || type == LogType.Exception) lock (Errors) Errors.Add(line);
			Console.Out.WriteLine(line);
			Console.Out.Flush();
		}

		// ---- objects ----
		internal static void Register(GameObject go)
		{
			s_Objects.Add(go);
		}

		internal static IEnumerable<GameObject> SceneObjects()
		{
			for (int i = 0; i < s_Objects.Count; i++)
			{
				GameObject go = s_Objects[i];
				if (!go.m_Destroyed && !IsTemplate(go)) yield return go;
			}
		}

		public static bool IsSerializable(Type t) { return Cloner.Serializable(t); }

		/// <summary>True for a prefab template and everything under it.</summary>
		public static bool IsTemplate(GameObject go)
		{
			Transform t = go.m_Transform;
			while (t.m_Parent != null) t = t.m_Parent;
			return t.m_GameObject.m_IsTemplate;
		}

		/// <summary>Every live GameObject, prefab templates included.</summary>
		public static List<GameObject> AllObjects() { return s_Objects.FindAll(g => !g.m_Destroyed); }

		/// <summary>The scene's root objects, in creation order (templates excluded).</summary>
		public static List<GameObject> Roots()
		{
			List<GameObject> l = new List<GameObject>();
			foreach (GameObject go in SceneObjects()) if (go.m_Transform.m_Parent == null) l.Add(go);
			return l;
		}

		internal static int RootIndex(Transform t) { return Roots().IndexOf(t.m_GameObject); }

		/// <summary>Scene objects (templates excluded) that are of the type; GameObjects when type is GameObject.</summary>
		public static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
		{
			bool wantGo = type == typeof(GameObject);
			foreach (GameObject go in SceneObjects())
			{
				if (!includeInactive && !go.activeInHierarchy) continue;
				if (wantGo) { yield return go; continue; }
				for (int i = 0; i < go.m_Components.Count; i++)
				{
					Component c = go.m_Components[i];
					if (type.IsInstanceOfType(c) && !c.m_Destroyed) yield return c;
				}
			}
		}

		/// <summary>Marks a GameObject as a prefab template: kept out of the scene, never awoken, never updated.</summary>
		public static void MakeTemplate(GameObject go) { go.m_IsTemplate = true; }
		public static void RegisterPrefab(string path, GameObject template) { MakeTemplate(template); Prefabs[path] = template; }

		/// <summary>Between BeginBuild and EndBuild components added get no Awake/OnEnable; EndBuild runs them (as a scene load does).</summary>
		public static void BeginBuild() { s_Suspend++; }
		public static void EndBuild()
		{
			if (--s_Suspend > 0) return;
			List<Component> list = new List<Component>(s_Deferred);
			s_Deferred.Clear();
			foreach (Component c in list)
				if (!c.m_Destroyed && c.m_GameObject.activeInHierarchy) ActivateComponent(c);
		}

		internal static void Deferred(Component c) { if (s_Suspend > 0) s_Deferred.Add(c); }

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (type == null) throw new ArgumentNullException("componentType");
			if (type == typeof(Transform)) return go.m_Transform;
			if (type == typeof(RectTransform))
			{
				if (go.m_Transform is RectTransform) return go.m_Transform;
				return ToRectTransform(go);
			}
			if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type)) { Debug.LogError("AddComponent: cannot add " + type); return null; }
			if (type.IsDefined(typeof(DisallowMultipleComponent), true) && go.GetComponent(type) != null) return null;
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (req != null && go.GetComponent(req) == null && !req.IsAbstract) AddComponent(go, req);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = go;
			go.m_Components.Add(c);
			if (s_Suspend > 0) s_Deferred.Add(c);
			else if (go.activeInHierarchy) ActivateComponent(c);
			return c;
		}

		static RectTransform ToRectTransform(GameObject go)
		{
			Transform old = go.m_Transform;
			RectTransform rt = new RectTransform();
			rt.m_GameObject = go;
			rt.m_Parent = old.m_Parent;
			rt.m_Children = old.m_Children;
			rt.m_LocalRotation = old.m_LocalRotation;
			rt.m_LocalScale = old.m_LocalScale;
			if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
			foreach (Transform c in rt.m_Children) c.m_Parent = rt;
			go.m_Components[go.m_Components.IndexOf(old)] = rt;
			go.m_Transform = rt;
			rt.localPosition = old.m_LocalPosition;
			return rt;
		}

		internal static void ActivateComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null) return;
			if (!mb.m_Awoken)
			{
				mb.m_Awoken = true;
				s_Behaviours.Add(mb);
				CallMethod(mb, "Awake", null, false);
				if (mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy) return;
			}
			if (mb.m_Enabled && !mb.m_EnabledCalled) Enable(mb);
		}

		static void Enable(MonoBehaviour mb)
		{
			mb.m_EnabledCalled = true;
			CallMethod(mb, "OnEnable", null, false);
			if (!mb.m_Started && !mb.m_StartQueued) { mb.m_StartQueued = true; s_PendingStart.Add(mb); }
		}

		static void Disable(MonoBehaviour mb)
		{
			mb.m_EnabledCalled = false;
			CallMethod(mb, "OnDisable", null, false);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || !mb.m_Awoken || mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy) return;
			if (mb.m_Enabled && !mb.m_EnabledCalled) Enable(mb);
			else if (!mb.m_Enabled && mb.m_EnabledCalled) Disable(mb);
		}

		internal static void ActiveChanged(GameObject go, bool wasActive)
		{
			bool now = go.activeInHierarchy;
			if (now == wasActive) return;
			if (now) Activate(go);
			else Deactivate(go);
		}

		static void Activate(GameObject go)
		{
			if (!go.activeInHierarchy || go.m_Destroyed) return;
			foreach (Component c in go.m_Components.ToArray())
			{
				if (c.m_Destroyed) continue;
				if (s_Suspend > 0) { if (!s_Deferred.Contains(c)) s_Deferred.Add(c); }
				else ActivateComponent(c);
			}
			foreach (Transform t in go.m_Transform.m_Children.ToArray()) Activate(t.m_GameObject);
		}

		static void Deactivate(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null) continue;
				StopCoroutines(mb, x => true);
				if (mb.m_EnabledCalled) Disable(mb);
			}
			foreach (Transform t in go.m_Transform.m_Children.ToArray())
				if (t.m_GameObject.m_ActiveSelf) Deactivate(t.m_GameObject);
		}

		static void RunPendingStarts()
		{
			while (s_PendingStart.Count > 0)
			{
				MonoBehaviour[] list = s_PendingStart.ToArray();
				s_PendingStart.Clear();
				foreach (MonoBehaviour mb in list)
				{
					mb.m_StartQueued = false;
					if (mb.m_Destroyed || mb.m_Started || !mb.m_EnabledCalled) continue;
					mb.m_Started = true;
					IEnumerator e = CallMethod(mb, "Start", null, false) as IEnumerator;
					if (e != null && !mb.m_Destroyed) StartCoroutine(mb, e, null);
				}
			}
		}

		static void ForEachBehaviour(string message)
		{
			int n = s_Behaviours.Count;
			for (int i = 0; i < n; i++)
			{
				MonoBehaviour mb = s_Behaviours[i];
				if (mb.m_Destroyed || !mb.m_Started || !mb.m_EnabledCalled) continue;
				MethodInfo m = FindMethod(mb.GetType(), message, 0);
				if (m == null) continue;
				try { m.Invoke(mb, null); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			}
		}

		static void Compact()
		{
			if (s_Removed < 256) return;
			s_Removed = 0;
			s_Objects.RemoveAll(o => o.m_Destroyed);
			s_Behaviours.RemoveAll(b => b.m_Destroyed);
		}

		// ---- reflection messages ----
		static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> s_Methods = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

		static MethodInfo FindMethod(Type type, string name, int paramCount)
		{
			MethodInfo[] ms = Methods(type, name);
			foreach (MethodInfo m in ms) if (m.GetParameters().Length == paramCount) return m;
			return null;
		}

		static MethodInfo[] Methods(Type type, string name)
		{
			Dictionary<string, MethodInfo[]> byName;
			lock (s_Methods)
			{
				if (!s_Methods.TryGetValue(type, out byName)) s_Methods[type] = byName = new Dictionary<string, MethodInfo[]>();
				MethodInfo[] found;
				if (byName.TryGetValue(name, out found)) return found;
				List<MethodInfo> list = new List<MethodInfo>();
				HashSet<string> sigs = new HashSet<string>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == name && !m.IsGenericMethodDefinition && sigs.Add(m.ToString()))
							list.Add(m);
				found = list.ToArray();
				byName[name] = found;
				return found;
			}
		}

		/// <summary>Calls a method by name the way the engine calls messages (0 or 1 argument); returns its result.</summary>
		public static object CallMethod(object target, string name, object value, bool logMissing)
		{
			MethodInfo[] ms = Methods(target.GetType(), name);
			MethodInfo m = null;
			foreach (MethodInfo x in ms) if (m == null && x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType.IsInstanceOfType(value)) m = x;
			if (m == null) foreach (MethodInfo x in ms) if (x.GetParameters().Length == 0) m = x;
			if (m == null) foreach (MethodInfo x in ms) if (x.GetParameters().Length == 1) m = x;
			if (m == null)
			{
				if (logMissing) Debug.LogError("Trying to call method " + target.GetType().Name + "." + name + " which does not exist.");
				return null;
			}
			try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { value }); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (ArgumentException e) { Debug.LogException(e); }
			return null;
		}

		internal static bool SendMessage(GameObject go, string name, object value)
		{
			bool any = false;
			if (!go.activeInHierarchy) return false;
			foreach (Component c in go.m_Components.ToArray())
			{
				if (!(c is MonoBehaviour) || c.m_Destroyed) continue;
				if (Methods(c.GetType(), name).Length == 0) continue;
				any = true;
				CallMethod(c, name, value, false);
			}
			return any;
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!owner.m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
			c.m_Stack.Push(routine);
			s_Coroutines.Add(c);
			Step(c);
			return c;
		}

		static void Step(Coroutine c)
		{
			c.m_Wait = null;
			while (c.m_Stack.Count > 0)
			{
				if (c.m_Done) return;
				IEnumerator e = c.m_Stack.Peek();
				bool moved;
				try { moved = e.MoveNext(); }
				catch (Exception ex) { Debug.LogException(ex); Finish(c); return; }
				if (c.m_Done) return;
				if (!moved) { c.m_Stack.Pop(); continue; }
				object y = e.Current;
				if (y is IEnumerator && !(y is CustomYieldInstruction)) { c.m_Stack.Push((IEnumerator)y); continue; }
				c.m_Wait = y;
				c.m_YieldFrame = Time.s_FrameCount;
				WaitForSeconds w = y as WaitForSeconds;
				if (w != null) c.m_ResumeTime = Time.s_Time + w.m_Seconds;
				return;
			}
			Finish(c);
			// A coroutine waiting on this one goes on at once, as in the engine.
			foreach (Coroutine waiter in s_Coroutines.ToArray())
				if (waiter.m_Wait == c && !waiter.m_Done && !waiter.m_Owner.m_Destroyed) Step(waiter);
		}

		static void Finish(Coroutine c) { c.m_Done = true; c.m_Stack.Clear(); s_Coroutines.Remove(c); }

		// phase 0: after Update, 1: end of frame, 2: after a fixed step
		static void RunCoroutines(int phase)
		{
			Coroutine[] list = s_Coroutines.ToArray();
			foreach (Coroutine c in list)
			{
				if (c.m_Done) continue;
				if (c.m_Owner.m_Destroyed) { Finish(c); continue; }
				object w = c.m_Wait;
				bool ready;
				if (w is WaitForEndOfFrame) ready = phase == 1;
				else if (w is WaitForFixedUpdate) ready = phase == 2;
				else if (phase != 0) ready = false;
				else if (c.m_YieldFrame >= Time.s_FrameCount) ready = false;
				else if (w is WaitForSeconds) ready = Time.s_Time >= c.m_ResumeTime;
				else if (w is Coroutine) ready = ((Coroutine)w).m_Done;
				else if (w is AsyncOperation) ready = ((AsyncOperation)w).isDone;
				else if (w is CustomYieldInstruction) ready = !((CustomYieldInstruction)w).keepWaiting;
				else ready = true;
				if (ready) Step(c);
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
				if (c.m_Owner == (object)owner && match(c)) Finish(c);
		}

		// ---- Invoke ----
		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			s_Invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.s_Time + time, repeat = repeat });
		}
		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			s_Invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
		}
		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			return s_Invokes.Exists(i => i.owner == (object)owner && (method == null || i.method == method));
		}
		static void RunInvokes()
		{
			foreach (InvokeEntry i in s_Invokes.ToArray())
			{
				if (!s_Invokes.Contains(i)) continue;
				if (i.owner.m_Destroyed) { s_Invokes.Remove(i); continue; }
				if (Time.s_Time < i.time) continue;
				if (i.repeat > 0f) i.time += i.repeat; else s_Invokes.Remove(i);
				CallMethod(i.owner, i.method, null, true);
			}
		}

		// ---- scenes ----
		static void RunAsyncOps()
		{
			foreach (AsyncOperation op in s_AsyncOps.ToArray())
			{
				// Progress jumps straight to 0.9 on an operation's first frame, and the operation
				// completes on the next frame that allows activation, unlike Unity, where progress
				// rises as loading proceeds.
				if (op.m_Progress < 0.9f) { op.m_Progress = 0.9f; continue; }
				if (!op.allowSceneActivation) continue;
				s_AsyncOps.Remove(op);
				if (op.m_OnActivate != null) op.m_OnActivate();
				op.Complete();
			}
		}

		/// <summary>Loads a scene now: destroys what is not kept, builds the named scene through BuildScene, runs Awake/OnEnable, raises sceneLoaded.</summary>
		public static void LoadScene(string name)
		{
			foreach (GameObject go in Roots())
				if (!go.m_DontDestroy) DestroyNow(go);
			SceneManagement.SceneManager.SetActive(name);
			BeginBuild();
			try
			{
				if (BuildScene != null) BuildScene(name);
				else Debug.LogError("Scene '" + name + "' couldn't be loaded: no host builds scenes.");
			}
			catch (Exception e) { Debug.LogException(e); }
			finally { EndBuild(); }
			Time.s_LevelLoadTime = Time.s_Time;
			SceneManagement.SceneManager.RaiseLoaded();
		}

		// ---- destroy ----
		internal static void QueueDestroy(Object obj, float t)
		{
			s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.s_Time + t));
		}

		static void RunDestroyQueue()
		{
			if (s_DestroyQueue.Count == 0) return;
			var list = s_DestroyQueue.ToArray();
			s_DestroyQueue.Clear();
			foreach (var p in list)
			{
				if (p.Value > Time.s_Time) { s_DestroyQueue.Add(p); continue; }
				if (!p.Key.m_Destroyed) DestroyNow(p.Key);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_Destroyed) return;
			GameObject go = obj as GameObject;
			if (go != null) { DestroyGameObject(go); return; }
			Component c = obj as Component;
			if (c != null)
			{
				if (c is Transform) { DestroyGameObject(c.m_GameObject); return; }
				DestroyComponent(c);
				c.m_GameObject.m_Components.Remove(c);
				return;
			}
			if (obj is ScriptableObject) CallMethod(obj, "OnDestroy", null, false);
			obj.m_Destroyed = true;
		}

		static void DestroyGameObject(GameObject go)
		{
			if (go.activeInHierarchy) Deactivate(go);
			Transform parent = go.m_Transform.m_Parent;
			if (parent != null) parent.m_Children.Remove(go.m_Transform);
			go.m_Transform.m_Parent = null;
			MarkDestroyed(go);
		}

		static void MarkDestroyed(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray()) if (!(c is Transform)) DestroyComponent(c);
			foreach (Transform t in go.m_Transform.m_Children.ToArray()) MarkDestroyed(t.m_GameObject);
			go.m_Transform.m_Destroyed = true;
			go.m_Destroyed = true;
			s_Removed++;
		}

		static void DestroyComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				if (mb.m_EnabledCalled && c.m_GameObject.activeInHierarchy) Disable(mb);
				StopCoroutines(mb, x => true);
				CancelInvoke(mb, null);
				if (mb.m_Awoken) CallMethod(mb, "OnDestroy", null, false);
			}
			c.m_Destroyed = true;
			s_Removed++;
		}

		/// <summary>Sends OnApplicationQuit to every awoken behaviour, then destroys every object (Application.Quit calls it).</summary>
		internal static void SendQuit()
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				if (!mb.m_Destroyed) CallMethod(mb, "OnApplicationQuit", null, false);
			// Then the program's objects are destroyed: OnDisable and OnDestroy, as a scene unload sends them.
			foreach (GameObject go in Roots()) DestroyNow(go);
		}

		/// <summary>Drops every object and queue: a clean engine for the next test.</summary>
		public static void Reset()
		{
			// The previous run ends as a quitting program does: its behaviours get OnDestroy.
			foreach (MonoBehaviour mb in s_Behaviours.ToArray()) if (mb.m_Awoken && !mb.m_Destroyed) CallMethod(mb, "OnDestroy", null, false);
			foreach (GameObject go in s_Objects.ToArray()) if (!go.m_Destroyed) { go.m_Destroyed = true; go.m_Transform.m_Destroyed = true; foreach (Component c in go.m_Components) c.m_Destroyed = true; }
			s_Objects.Clear(); s_Behaviours.Clear(); s_PendingStart.Clear(); s_Coroutines.Clear(); s_Invokes.Clear();
			s_DestroyQueue.Clear(); s_Deferred.Clear(); s_AsyncOps.Clear(); s_PendingScene = null; s_Suspend = 0; Resources.s_Cache.Clear(); UnityEngine.SceneManagement.SceneManager.ClearHandlers();
			Prefabs.Clear(); Errors.Clear(); QuitRequested = false; Application.ClearQuitHandlers();
			Input.s_Held.Clear(); Input.EndFrame();
			Action a; while (MainThread.TryDequeue(out a)) { }
			Time.s_Time = Time.s_DeltaTime = Time.s_FixedTime = Time.s_LevelLoadTime = 0f;
			Time.s_FrameCount = 0; Time.timeScale = 1f;
			Screen.Load();
			Application.Reset();
		}
	}

	/// <summary>A listener set the way a scene file sets one: a target object, a method name and an optional fixed argument.
	/// Make a UnityAction from it with Delegate.CreateDelegate on Invoke / Invoke1&lt;T&gt; / Invoke2&lt;T0,T1&gt;; Instantiate rebinds it to the copy.</summary>
	public sealed class PersistentCall
	{
		public Object target;
		public string method;
		public object argument;
		public bool hasArgument;

		public void Invoke() { Run(null); }
		public void Invoke1<T>(T arg0) { Run(arg0); }
		/// <summary>
		/// Only arg0 is passed on and arg1 is dropped, unlike a Unity event's dynamic persistent
		/// call, which passes every argument.
		/// </summary>
		public void Invoke2<T0, T1>(T0 arg0, T1 arg1) { Run(arg0); }
		void Run(object dynamicArg)
		{
			if (target == null) return;
			Host.CallMethod(target, method, hasArgument ? argument : dynamicArg, true);
		}
	}
}
