// Stand-in for the Unity engine's object model: objects, game objects, components, messages, coroutines and frames, written from what src/ calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		int id = ++nextId;
		internal bool destroyed;
		string _name = "";

		public virtual string name { get { return _name; } set { _name = value; } }

		public int GetInstanceID() { return id; }

		static bool isNull(Object o) { return (object)o == null || o.destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			if (isNull(a) || isNull(b)) return isNull(a) && isNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !isNull(o); }
		public override bool Equals(object o) { return o is Object ? this == (Object)o : (o == null && destroyed); }
		public override int GetHashCode() { return id; }
		public override string ToString() { return name; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (!isNull(obj)) EngineLoop.destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target is Component ? ((Component)target).gameObject : target as GameObject;
			if (go != null) go.transform.root.gameObject.keep = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (GameObject go in EngineLoop.sceneObjects())
			{
				if (!go.activeInHierarchy) continue;
				Component c = go.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}
		public static T FindObjectOfType<T>() where T : Object { return FindObjectOfType(typeof(T)) as T; }
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (GameObject go in EngineLoop.sceneObjects())
				if (go.activeInHierarchy) foreach (Component c in go.components) if (c is T) list.Add((T)(object)c);
			return list.ToArray();
		}

		/// <summary>
		/// Unlike Unity, whose one-argument Instantiate keeps the original's position and rotation,
		/// this stub puts the copy at the origin with no rotation.
		/// </summary>
		public static Object Instantiate(Object original) { return Instantiate(original, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject go = original as GameObject;
			// A Component passed here is shallow-copied and left pointing at the original's object
			// with a new id, while Unity would clone the whole GameObject and return the component
			// on the clone.
			if (go == null) return original == null ? null : original.copy();
			GameObject clone = Cloner.clone(go);
			clone.transform.position = position;
			clone.transform.rotation = rotation;
			EngineLoop.awaken(clone);
			return clone;
		}

		internal Object copy()
		{
			Object o = (Object)MemberwiseClone();
			o.id = ++nextId;
			return o;
		}
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool keep;
		internal bool isAsset;
		internal bool pendingAwake;
		bool active = true;
		public string tag = "Untagged";
		public Transform transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			isAsset = EngineLoop.buildingAsset > 0;
			// Every object gets a RectTransform here, where Unity gives non-UI objects a plain
			// Transform.
			transform = new RectTransform();
			transform.gameObject = this;
			components.Add(transform);
			EngineLoop.register(this);
		}

		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return !isAsset && !destroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value)
		{
			if (active == value) return;
			bool was = activeInHierarchy;
			active = value;
			if (!was && activeInHierarchy) EngineLoop.awaken(this);
			if (was && !activeInHierarchy) EngineLoop.stopCoroutines(this);
		}

		/// <summary>
		/// Compares strings only, while Unity reports an error for a tag that is not defined.
		/// </summary>
		public bool CompareTag(string t) { return tag == t; }
		internal void SetActiveRaw(bool value) { active = value; }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			attach(c);
			EngineLoop.awaken(c);
			return c;
		}
		internal void attach(Component c)
		{
			c.gameObject = this;
			components.Add(c);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public T GetComponentInChildren<T>() { T[] all = GetComponentsInChildren<T>(false); return all.Length > 0 ? all[0] : default(T); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> list = new List<T>();
			collect(this, includeInactive, list);
			return list.ToArray();
		}
		static void collect<T>(GameObject go, bool includeInactive, List<T> list)
		{
			if (!includeInactive && !go.active) return;
			foreach (Component c in go.components) if (c is T) list.Add((T)(object)c);
			foreach (Transform t in go.transform.children) collect(t.gameObject, includeInactive, list);
		}

		public static GameObject Find(string name)
		{
			// Matches the name against each active scene object; unlike Unity, a name with slashes
			// is not read as a hierarchy path.
			foreach (GameObject go in EngineLoop.sceneObjects()) if (go.activeInHierarchy && go.name == name) return go;
			return null;
		}
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in EngineLoop.sceneObjects()) if (go.activeInHierarchy && go.tag == tag) list.Add(go);
			return list.ToArray();
		}

		public void SendMessage(string methodName, object value)
		{
			foreach (Component c in components.ToArray())
			{
				// Calls the method on components of every type, not only MonoBehaviours, and does
				// nothing when none has it, whereas Unity by default logs an error for a message
				// with no receiver.
				MethodInfo m = c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (m != null) m.Invoke(c, m.GetParameters().Length == 0 ? null : new object[] { value });
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
	}

	public class Behaviour : Component
	{
		bool _enabled = true;
		internal bool awoken, started;
		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				// Enabling sends OnEnable, but this stub never sends OnDisable, on disabling,
				// deactivation or destruction, unlike Unity.
				if (value && awoken && gameObject.activeInHierarchy) EngineLoop.send(this, "OnEnable");
			}
		}
		public bool isActiveAndEnabled { get { return _enabled && gameObject != null && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine co = new Coroutine(this, routine);
			EngineLoop.coroutines.Add(co);
			co.step();
			return co;
		}
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal bool done;
		Stack<IEnumerator> stack = new Stack<IEnumerator>();
		float waitUntil;
		Coroutine waitFor;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

		// 1フレーム分進める
		internal void step()
		{
			if (done) return;
			if (Time.time < waitUntil) return;
			if (waitFor != null && !waitFor.done) return;
			waitFor = null;
			while (stack.Count > 0)
			{
				IEnumerator e = stack.Peek();
				if (!e.MoveNext()) { stack.Pop(); continue; }
				object y = e.Current;
				if (y is WaitForSeconds) waitUntil = Time.time + ((WaitForSeconds)y).seconds;
				else if (y is Coroutine) waitFor = (Coroutine)y;
				else if (y is IEnumerator) { stack.Push((IEnumerator)y); continue; }
				return;
			}
			done = true;
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		/// <summary>
		/// The required type is ignored, so AddComponent adds nothing extra here, while Unity adds
		/// the required components itself.
		/// </summary>
		public RequireComponent(Type type) { }
	}

	/// <summary>
	/// The frames: what Unity's player loop does, stepped by the host.
	/// </summary>
	public static class EngineLoop
	{
		static List<GameObject> objects = new List<GameObject>();
		internal static List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static int buildingAsset;
		internal static int loading;
		static List<GameObject> loaded = new List<GameObject>();
		internal static string pendingScene;
		public static int frameCount;

		internal static void register(GameObject go)
		{
			if (go.isAsset) return;
			objects.Add(go);
			if (loading > 0) loaded.Add(go);
		}

		internal static List<GameObject> sceneObjects() { return objects.FindAll(o => !o.destroyed); }

		// Awake と OnEnable を送る(シーン読み込み中は読み込み後にまとめて)
		internal static void awaken(Object target)
		{
			GameObject go = target is Component ? ((Component)target).gameObject : (GameObject)target;
			if (loading > 0 || !go.activeInHierarchy) return;
			if (target is Behaviour) { wake((Behaviour)target); return; }
			foreach (Behaviour b in go.GetComponentsInChildren<Behaviour>(false)) wake(b);
		}

		static void wake(Behaviour b)
		{
			if (b.destroyed || !b.gameObject.activeInHierarchy) return;
			if (!b.awoken) { b.awoken = true; send(b, "Awake"); }
			if (b.enabled && !b.destroyed) send(b, "OnEnable");
		}

		static Dictionary<Type, Dictionary<string, MethodInfo>> messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		internal static void send(Component c, string message)
		{
			Dictionary<string, MethodInfo> byName;
			if (!messages.TryGetValue(c.GetType(), out byName)) messages[c.GetType()] = byName = new Dictionary<string, MethodInfo>();
			MethodInfo m;
			if (!byName.TryGetValue(message, out m))
			{
				for (Type t = c.GetType(); m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				byName[message] = m;
			}
			if (m == null) return;
			object r = m.Invoke(c, null);
			if (r is IEnumerator && c is MonoBehaviour) ((MonoBehaviour)c).StartCoroutine((IEnumerator)r);
		}

		internal static void stopCoroutines(GameObject go)
		{
			foreach (Coroutine co in coroutines) if (co.owner.gameObject == go || !co.owner.gameObject.activeInHierarchy) co.done = true;
		}

		internal static void loadScene(string name)
		{
			foreach (GameObject go in sceneObjects()) if (!go.transform.root.gameObject.keep) destroyNow(go);
			SceneManagement.SceneManager.activeScene = name;
			loading++;
			try { SceneManagement.SceneManager.builder(name); }
			finally { loading--; }
			List<GameObject> list = new List<GameObject>(loaded);
			loaded.Clear();
			foreach (GameObject go in list)
				foreach (Component c in go.components.ToArray())
					if (c is Behaviour) wake((Behaviour)c);
		}

		static void destroyNow(Object obj)
		{
			if (obj.destroyed) return;
			GameObject go = obj as GameObject;
			if (go == null)
			{
				Component c = (Component)obj;
				c.destroyed = true;
				c.gameObject.components.Remove(c);
				return;
			}
			foreach (Transform t in go.transform.children.ToArray()) destroyNow(t.gameObject);
			foreach (Component c in go.components) { if (c is Behaviour && ((Behaviour)c).awoken) send(c, "OnDestroy"); c.destroyed = true; }
			go.destroyed = true;
			if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
			objects.Remove(go);
		}

		static void flushDestroy(bool all)
		{
			List<KeyValuePair<Object, float>> due = destroyQueue.FindAll(p => all || p.Value <= Time.time);
			destroyQueue.RemoveAll(p => all || p.Value <= Time.time);
			foreach (var p in due) destroyNow(p.Key);
		}

		/// <summary>One frame of deltaTime seconds.</summary>
		public static void Step(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			frameCount++;
			if (pendingScene != null)
			{
				string name = pendingScene;
				pendingScene = null;
				loadScene(name);
				flushDestroy(true);
			}
			List<Behaviour> live = new List<Behaviour>();
			foreach (GameObject go in sceneObjects())
				if (go.activeInHierarchy) foreach (Component c in go.components) if (c is Behaviour) live.Add((Behaviour)c);
			foreach (Behaviour b in live)
				if (!b.started && b.awoken && b.isActiveAndEnabled && !b.destroyed) { b.started = true; send(b, "Start"); }
			foreach (Behaviour b in live)
				if (b.started && b.isActiveAndEnabled && !b.destroyed) send(b, "Update");
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) co.done = true;
				co.step();
			}
			coroutines.RemoveAll(co => co.done);
			// OnGUI is sent once a frame here, while Unity calls it several times a frame, once
			// per GUI event.
			foreach (Behaviour b in live)
				if (b.started && b.isActiveAndEnabled && !b.destroyed) send(b, "OnGUI");
			flushDestroy(false);
			Input.mouseDownThisFrame = false;
			Input.keysHeld.Clear();
		}

		/// <summary>Sends OnApplicationQuit, as Unity does when the player quits.</summary>
		public static void Quit()
		{
			foreach (GameObject go in sceneObjects())
				foreach (Component c in go.components.ToArray()) if (c is MonoBehaviour && ((Behaviour)c).awoken) send(c, "OnApplicationQuit");
			PlayerPrefs.Save();
		}

		/// <summary>Forgets every object, as a fresh start of the player.</summary>
		public static void Reset()
		{
			foreach (GameObject go in sceneObjects()) destroyNow(go);
			destroyQueue.Clear();
			coroutines.Clear();
			pendingScene = null;
			Resources.cache.Clear();
			PlayerPrefs.reload();
		}
	}

	// Instantiate: 木ごと複製し、木の中を指す参照は複製先に付け替える
	static class Cloner
	{
		internal static GameObject clone(GameObject original)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(new RefEq());
			List<GameObject> gos = new List<GameObject>();
			tree(original, gos);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			foreach (GameObject go in gos)
			{
				GameObject c = new GameObject(go == original ? go.name + "(Clone)" : go.name);
				c.tag = go.tag;
				c.SetActiveRaw(go.activeSelf);
				map[go] = c;
				map[go.transform] = c.transform;
				pairs.Add(new KeyValuePair<Component, Component>(go.transform, c.transform));
				foreach (Component comp in go.components)
				{
					if (comp is Transform) continue;
					Component cc = (Component)Activator.CreateInstance(comp.GetType(), true);
					cc.gameObject = c;
					c.components.Add(cc);
					map[comp] = cc;
					pairs.Add(new KeyValuePair<Component, Component>(comp, cc));
				}
			}
			foreach (var p in pairs) copyFields(p.Key, p.Value, map);
			GameObject root = (GameObject)map[original];
			root.transform.parent = null;
			return root;
		}

		static void tree(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform t in go.transform.children) tree(t.gameObject, list);
		}

		static void copyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			bool engine = from.GetType().Assembly == typeof(Object).Assembly;
			for (Type t = from.GetType(); t != typeof(Object) && t != null; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.Name == "gameObject" || f.Name == "awoken" || f.Name == "started") continue;
					bool engineField = f.DeclaringType.Assembly == typeof(Object).Assembly;
					// Skips private fields of game types, so [SerializeField] private fields are
					// not copied as Unity would copy them, and public fields Unity would not
					// serialize are copied.
					if (!engineField && !f.IsPublic) continue;
					object v = f.GetValue(from);
					// UnityEvent fields keep the new component's default value, so listeners set
					// on the original are lost, unlike Unity, which copies persistent listeners.
					if (v is Events.UnityEventBase) continue;
					f.SetValue(to, remap(v, map));
				}
			}
		}

		static object remap(object v, Dictionary<Object, Object> map)
		{
			Object o = v as Object;
			if ((object)o != null) { Object r; return map.TryGetValue(o, out r) ? r : o; }
			if (v is Array)
			{
				Array a = (Array)((Array)v).Clone();
				for (int i = 0; i < a.Length; i++) a.SetValue(remap(a.GetValue(i), map), i);
				return a;
			}
			if (v is IList && v.GetType().IsGenericType)
			{
				IList l = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in (IList)v) l.Add(remap(e, map));
				return l;
			}
			// Other reference values, such as instances of serializable classes, are shared with
			// the original, where Unity deep-copies them.
			return v;
		}

		class RefEq : IEqualityComparer<Object>
		{
			public bool Equals(Object a, Object b) { return ReferenceEquals(a, b); }
			public int GetHashCode(Object o) { return o.GetInstanceID(); }
		}
	}
}
