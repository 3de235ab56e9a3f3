// Stand-in for the Unity engine's player loop, driven by the host: levels registered by name and
// built in code, the frame step (fixed steps, Start, Update, coroutines, end of frame, destroys,
// level loads), messages found by name, Instantiate, assets and Resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		static readonly Dictionary<string, Action> levels = new Dictionary<string, Action>();
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Component> components = new List<Component>();
		static readonly List<Object> toDestroy = new List<Object>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Component> deferred = new List<Component>();
		static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
		static readonly Dictionary<string, MethodInfo> messageCache = new Dictionary<string, MethodInfo>();
		static string pendingLevel;
		static bool building;
		static int suspended;
		static bool endOfFrame;
		static float fixedTime;

		/// <summary>Exceptions thrown by the game's messages and coroutines, logged and kept, as Unity does.</summary>
		public static readonly List<Exception> errors = new List<Exception>();

		public static string loadedLevel { get; private set; }

		public static void RegisterLevel(string name, Action build) { levels[name] = build; }

		public static void AddResource(string name, Object asset) { resources[name] = asset; }

		internal static Object LoadResource(string name, Type type)
		{
			Object found;
			return resources.TryGetValue(name, out found) && type.IsInstanceOfType(found) ? found : null;
		}

		/// <summary>Keeps a hierarchy as a prefab: outside every level, no messages, unseen by Find.</summary>
		public static GameObject MakeAsset(GameObject root)
		{
			root.asset = true;
			return root;
		}

		/// <summary>Loads a level at once (the host's first load); the game's own loads wait for the end of the frame.</summary>
		public static void LoadLevel(string name)
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (go.transform.parent == null && !go.keepOnLoad && !go.asset) MarkForDestroy(go);
			}
			ProcessDestroys();
			loadedLevel = name;
			Console.WriteLine("Level loaded: " + name);
			Time.levelLoadTime = Time.time;
			building = true;
			try
			{
				levels[name]();
			}
			finally
			{
				building = false;
			}
			Component[] built = deferred.ToArray();
			deferred.Clear();
			foreach (Component c in built)
			{
				Awaken(c);
			}
			ProcessDestroys();
		}

		internal static void RequestLevel(string name) { pendingLevel = name; }

		public static void PressKey(KeyCode key) { Input.pressed.Add(key); }

		public static void Touch(float x)
		{
			Touch touch = new Touch();
			touch.position = new Vector2(x, Screen.height / 2f);
			touch.phase = TouchPhase.Began;
			Input.touchList.Add(touch);
		}

		/// <summary>Runs one frame of dt seconds of real time.</summary>
		public static void Step(float dt)
		{
			Time.frameCount++;
			Time.realtimeSinceStartup += dt;
			Time.deltaTime = dt * Time.timeScale;
			Time.time += Time.deltaTime;
			Network.Poll();
			RunStarts();
			int steps = 0;
			while (Time.timeScale > 0f && fixedTime + Time.fixedDeltaTime <= Time.time && steps < 100)
			{
				steps++;
				fixedTime += Time.fixedDeltaTime;
				Time.deltaTime = Time.fixedDeltaTime;
				Broadcast("FixedUpdate");
				Physics.Simulate(Time.fixedDeltaTime);
			}
			if (steps == 100) fixedTime = Time.time;
			Time.deltaTime = dt * Time.timeScale;
			RunStarts();
			Broadcast("Update");
			RunCoroutines(false);
			RunCoroutines(true);
			ProcessDestroys();
			if (pendingLevel != null)
			{
				string level = pendingLevel;
				pendingLevel = null;
				LoadLevel(level);
			}
			Input.pressed.Clear();
			Input.touchList.Clear();
		}

		/// <summary>Quitting: OnApplicationQuit to every component, then everything is destroyed.</summary>
		public static void Quit()
		{
			SendToAll("OnApplicationQuit");
			DestroyAll();
		}

		/// <summary>Destroys everything and sets the engine back to its first state, between tests.</summary>
		public static void Reset()
		{
			DestroyAll();
			objects.Clear();
			components.Clear();
			coroutines.Clear();
			deferred.Clear();
			levels.Clear();
			resources.Clear();
			errors.Clear();
			pendingLevel = null;
			loadedLevel = null;
			building = false;
			suspended = 0;
			fixedTime = 0f;
			Time.Reset();
			Input.pressed.Clear();
			Input.touchList.Clear();
			LayerMask.Reset();
			Network.Reset();
			Physics.Reset();
		}

		static void DestroyAll()
		{
			for (int i = objects.Count - 1; i >= 0; i--)
			{
				if (objects[i].transform.parent == null) MarkForDestroy(objects[i]);
			}
			ProcessDestroys();
		}

		internal static void Register(GameObject go) { objects.Add(go); }

		internal static void Attach(GameObject go, Component c)
		{
			c._gameObject = go;
			go.components.Add(c);
			components.Add(c);
		}

		/// <summary>Awake then OnEnable, once, when the component's object is active and in a level.</summary>
		internal static void Awaken(Component c)
		{
			GameObject go = c._gameObject;
			if (c._destroyed || c.awoken || suspended > 0 || !go._active || go.isAsset) return;
			if (building)
			{
				deferred.Add(c);
				return;
			}
			c.awoken = true;
			Send(c, "Awake");
			if (c.isEnabled && go._active && !c._destroyed) Send(c, "OnEnable");
		}

		static bool Live(Component c)
		{
			return !c._destroyed && !c.dying && c.awoken && c._gameObject._active;
		}

		static void RunStarts()
		{
			foreach (Component c in components.ToArray())
			{
				if (!c.started && Live(c) && c.isEnabled)
				{
					c.started = true;
					IEnumerator routine = Send(c, "Start") as IEnumerator;
					if (routine != null) StartCoroutine((MonoBehaviour)c, routine);
				}
			}
		}

		static void Broadcast(string message)
		{
			foreach (Component c in components.ToArray())
			{
				if (c.started && Live(c) && c.isEnabled) Send(c, message);
			}
		}

		/// <summary>Sends a message to every component of every active object, enabled or not.</summary>
		public static void SendToAll(string message, params object[] args)
		{
			foreach (Component c in components.ToArray())
			{
				if (Live(c)) Send(c, message, args);
			}
		}

		static MethodInfo FindMessage(Type type, string message, int argCount)
		{
			string key = type.FullName + ":" + message + ":" + argCount;
			MethodInfo found;
			if (messageCache.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && t != typeof(Component) && found == null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (m.Name == message && m.GetParameters().Length == argCount)
					{
						found = m;
						break;
					}
				}
			}
			messageCache[key] = found;
			return found;
		}

		/// <summary>Calls the method of that name on the component, private ones too; an exception is logged and kept.</summary>
		public static object Send(Component c, string message, params object[] args)
		{
			MethodInfo method = FindMessage(c.GetType(), message, args.Length);
			if (method == null && args.Length > 0)
			{
				method = FindMessage(c.GetType(), message, 0);
				args = new object[0];
			}
			if (method == null) return null;
			try
			{
				return method.Invoke(c, args);
			}
			catch (TargetInvocationException e)
			{
				Report(e.InnerException);
				return null;
			}
		}

		static void Report(Exception e)
		{
			errors.Add(e);
			Console.Error.WriteLine(e);
		}

		internal static void SetActive(GameObject go, bool value)
		{
			if (go._active == value) return;
			go._active = value;
			foreach (Component c in go.components.ToArray())
			{
				if (value)
				{
					if (!c.awoken) Awaken(c);
					else if (c.isEnabled) Send(c, "OnEnable");
				}
				else if (c.awoken)
				{
					if (c.isEnabled) Send(c, "OnDisable");
					StopCoroutines(c);
				}
			}
		}

		internal static void SetEnabled(Behaviour b, bool value)
		{
			if (b._enabled == value) return;
			b._enabled = value;
			if (b.awoken && b._gameObject._active && !b._destroyed) Send(b, value ? "OnEnable" : "OnDisable");
		}

		internal static void KeepOnLoad(Object target)
		{
			GameObject go = target is Component ? ((Component)target).gameObject : target as GameObject;
			if (go == null) return;
			Transform t = go.transform;
			while (t.parent != null) t = t.parent;
			t.gameObject.keepOnLoad = true;
		}

		internal static void MarkForDestroy(Object obj)
		{
			if ((object)obj == null || obj._destroyed) return;
			GameObject go = obj as GameObject;
			if (go != null) MarkDying(go);
			else if (obj is Component) ((Component)obj).dying = true;
			toDestroy.Add(obj);
		}

		static void MarkDying(GameObject go)
		{
			foreach (Component c in go.components) c.dying = true;
			foreach (Transform child in go.transform.children) MarkDying(child.gameObject);
		}

		static void ProcessDestroys()
		{
			while (toDestroy.Count > 0)
			{
				Object[] batch = toDestroy.ToArray();
				toDestroy.Clear();
				foreach (Object obj in batch)
				{
					if (obj is GameObject) DestroyTree((GameObject)obj);
					else if (obj is Component) DestroyComponent((Component)obj);
				}
			}
		}

		static void DestroyTree(GameObject go)
		{
			if (go._destroyed) return;
			go.transform.Unparent();
			foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
			foreach (Component c in go.components.ToArray()) DestroyComponent(c);
			go._destroyed = true;
			objects.Remove(go);
		}

		static void DestroyComponent(Component c)
		{
			if (c._destroyed) return;
			if (c.awoken && c._gameObject._active && c.isEnabled) Send(c, "OnDisable");
			if (c.awoken) Send(c, "OnDestroy");
			StopCoroutines(c);
			c._destroyed = true;
			components.Remove(c);
			if (!(c is Transform)) c._gameObject.components.Remove(c);
		}

		internal static GameObject FindObject(string name)
		{
			foreach (GameObject go in objects)
			{
				if (go.name == name && go._active && !go.isAsset && !go._destroyed) return go;
			}
			return null;
		}

		/// <summary>Components of live, active objects in scene order.</summary>
		public static List<Object> FindComponents(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c) && !c._destroyed && c._gameObject._active && !c._gameObject.isAsset) found.Add(c);
			}
			return found;
		}

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			GameObject source = original is Component ? ((Component)original).gameObject : (GameObject)original;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<Component> created = new List<Component>();
			suspended++;
			GameObject copy;
			try
			{
				copy = CloneTree(source, map, created);
			}
			finally
			{
				suspended--;
			}
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component) CopyFields((Component)pair.Key, (Component)pair.Value, map);
			}
			copy.name = source.name + "(Clone)";
			if (position.HasValue) copy.transform.position = position.Value;
			if (rotation.HasValue) copy.transform.rotation = rotation.Value;
			foreach (Component c in created) Awaken(c);
			return map[original];
		}

		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, List<Component> created)
		{
			GameObject go = new GameObject(source.name);
			go._active = source._active;
			go.layer = source.layer;
			go.tag = source.tag;
			map[source] = go;
			map[source.transform] = go.transform;
			foreach (Component c in source.components)
			{
				if (c is Transform) continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				Attach(go, copy);
				map[c] = copy;
				created.Add(copy);
			}
			foreach (Transform child in source.transform.children)
			{
				CloneTree(child.gameObject, map, created).transform.SetParentRaw(go.transform);
			}
			return go;
		}

		/// <summary>Copies what Unity serializes (public fields and [SerializeField] ones); references into the copied hierarchy point at the copy.</summary>
		static void CopyFields(Component source, Component copy, Dictionary<Object, Object> map)
		{
			for (Type t = source.GetType(); t != typeof(Component); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					bool serialized = (f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute), false)) || f.IsDefined(typeof(SerializeField), false);
					if (!serialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					f.SetValue(copy, Remap(f.GetValue(source), map));
				}
			}
			if (source is Behaviour) ((Behaviour)copy)._enabled = ((Behaviour)source)._enabled;
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			Object o = value as Object;
			if ((object)o != null)
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Array array = value as Array;
			if (array != null && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
			{
				Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(Remap(array.GetValue(i), map), i);
				return copy;
			}
			return value;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine();
			co.owner = owner;
			co.routine = routine;
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		static void Advance(Coroutine co)
		{
			try
			{
				if (!co.routine.MoveNext())
				{
					co.done = true;
					return;
				}
			}
			catch (Exception e)
			{
				Report(e);
				co.done = true;
				return;
			}
			object current = co.routine.Current;
			co.resumeFrame = Time.frameCount + 1;
			if (current is WaitForSeconds) co.resumeTime = Time.time + ((WaitForSeconds)current).seconds;
			if (current is WaitForEndOfFrame && !endOfFrame) co.resumeFrame = Time.frameCount;
			if (current is IEnumerator) current = StartCoroutine(co.owner, (IEnumerator)current);
			co.waitingOn = current;
		}

		static void RunCoroutines(bool atEndOfFrame)
		{
			endOfFrame = atEndOfFrame;
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done) continue;
				object w = co.waitingOn;
				bool ready;
				if (atEndOfFrame) ready = w is WaitForEndOfFrame && Time.frameCount >= co.resumeFrame;
				else if (w is WaitForEndOfFrame) ready = false;
				else if (w is Coroutine) ready = ((Coroutine)w).done;
				else if (w is WaitForSeconds) ready = Time.time >= co.resumeTime && Time.frameCount >= co.resumeFrame;
				else ready = Time.frameCount >= co.resumeFrame;
				if (ready) Advance(co);
			}
			coroutines.RemoveAll(co => co.done);
			endOfFrame = false;
		}

		internal static void StopCoroutines(Component owner)
		{
			foreach (Coroutine co in coroutines)
			{
				if (co.owner == (object)owner) co.done = true;
			}
		}
	}
}
