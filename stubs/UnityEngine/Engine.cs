// Stand-in for the Unity engine: the host's side. Not a Unity API: the few members a host program
// needs (register scenes, load the first one, step a frame, set input, mark prefabs) live here,
// together with the life cycle, message dispatch, cloning, destroy and level loading behind the
// Unity API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		class Scene { public string name; public Action build; }

		static readonly List<Scene> scenes = new List<Scene>();
		static List<GameObject> objects = new List<GameObject>();
		static List<Behaviour> behaviours = new List<Behaviour>();
		static List<Component> pending;
		static int deferDepth;
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static int requestedLevel = -1;
		static float fixedAccum;

		/// <summary>Errors Unity would log: exceptions in callbacks, messages without receivers.</summary>
		public static readonly List<string> Errors = new List<string>();
		/// <summary>Where PlayerPrefs are kept.</summary>
		public static string PrefsPath = "playerprefs.txt";

		/// <summary>Forgets every scene, object and input state (a fresh program start).</summary>
		public static void Reset()
		{
			scenes.Clear(); objects = new List<GameObject>(); behaviours = new List<Behaviour>();
			pending = null; deferDepth = 0; destroyQueue.Clear(); requestedLevel = -1; fixedAccum = 0;
			Errors.Clear();
			Time.Reset(); Input.Reset(); Physics.Reset(); PlayerPrefs.Reset(); Screen.fullScreen = false;
			Application.loadedLevel = -1; Application.loadedLevelName = "";
		}

		/// <summary>Adds a scene to the build; its index is the order of registration.</summary>
		public static void RegisterScene(string name, Action build)
		{
			scenes.Add(new Scene { name = name, build = build });
		}

		/// <summary>Loads the scene at build index 0, as a player does at start.</summary>
		public static void LoadFirstScene()
		{
			requestedLevel = 0;
			ProcessLevelLoad();
		}

		/// <summary>Makes an object tree a prefab: out of the scene, never updated, only cloned.</summary>
		public static GameObject Asset(GameObject go)
		{
			go.isAsset = true;
			objects.Remove(go);
			if (pending != null) pending.RemoveAll(c => c.gameObject == go);
			foreach (Transform child in go.transform.children) Asset(child.gameObject);
			return go;
		}

		/// <summary>An animation clip asset: placeholder art, a name and a length in seconds.</summary>
		public static AnimationClip Clip(string name, float length) { return new AnimationClip(name, length); }

		/// <summary>Names a user layer (the project's tag manager settings).</summary>
		public static void DefineLayer(int layer, string name) { LayerMask.names[name] = layer; }

		/// <summary>Sets a key held or released; edges show on the next frame.</summary>
		public static void SetKey(KeyCode key, bool down) { Input.Queue(key, down); }
		/// <summary>Moves the mouse to (x, y) in screen pixels from the top left, button held or not.</summary>
		public static void SetMouse(float x, float y, bool down) { Input.QueueMouse(x, y, down); }

		/// <summary>Quits: destroys every object (OnDestroy runs) and saves PlayerPrefs.</summary>
		public static void Quit()
		{
			foreach (GameObject go in objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
			PlayerPrefs.Save();
		}

		/// <summary>Runs one frame of dt seconds.</summary>
		public static void Step(float dt)
		{
			Time.BeginFrame(dt);
			Input.BeginFrame();
			RunStarts();
			fixedAccum += Time.deltaTime;
			// Every whole fixed step in the accumulated time runs, with no upper bound. Unity caps
			// how much time one frame may catch up through Time.maximumDeltaTime, so a long dt
			// here runs more FixedUpdate calls than Unity would.
			while (fixedAccum >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0)
			{
				fixedAccum -= Time.fixedDeltaTime;
				Call("FixedUpdate");
				Physics.Step(Time.fixedDeltaTime);
			}
			RunStarts();
			Call("Update");
			foreach (Behaviour b in behaviours.ToArray())
				if (Live(b) && b is Animation) ((Animation)b).Advance(Time.deltaTime);
			foreach (Behaviour b in behaviours.ToArray())
				if (Live(b) && b is AudioSource) ((AudioSource)b).Advance(Time.unscaledDeltaTime);
			Call("LateUpdate");
			// OnGUI runs exactly once per frame with no GUI event behind it. Unity calls OnGUI
			// several times per frame, at least once for layout and once for repaint, plus once
			// per input event.
			Call("OnGUI");
			ProcessDestroys();
			ProcessLevelLoad();
			Input.EndFrame();
		}

		// ---------------------------------------------------------------- registry

		internal static IEnumerable<GameObject> SceneObjects()
		{
			return objects.Where(g => !g.destroyed && !g.isAsset).ToArray();
		}

		internal static void Register(GameObject go) { objects.Add(go); }

		internal static Type FindType(string name)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(name) ?? a.GetType("UnityEngine." + name);
				if (t != null) return t;
			}
			throw new ArgumentException("No component type " + name);
		}

		internal static void Error(string message)
		{
			Errors.Add(message);
			Console.Error.WriteLine("ERROR: " + message);
		}

		// ---------------------------------------------------------------- life cycle

		static bool Live(Behaviour b)
		{
			return !b.destroyed && b.awoken && b.enabledSelf && b.gameObject.active && !b.gameObject.isAsset;
		}

		internal static void ComponentAdded(Component c)
		{
			if (c.gameObject.isAsset) return;
			if (pending != null) { pending.Add(c); return; }
			Wake(c);
		}

		static void Wake(Component c)
		{
			Behaviour b = c as Behaviour;
			if (b == null || b.awoken || b.destroyed || !c.gameObject.active || c.gameObject.isAsset) return;
			b.awoken = true;
			behaviours.Add(b);
			Invoke(b, "Awake", null);
			if (b.enabledSelf && !b.destroyed) Invoke(b, "OnEnable", null);
		}

		/// <summary>Holds Awake until the outermost Defer ends (scene build, Instantiate).</summary>
		internal static void Defer(Action build)
		{
			if (deferDepth++ == 0) pending = new List<Component>();
			try { build(); }
			finally
			{
				if (--deferDepth == 0)
				{
					List<Component> list = pending;
					pending = null;
					foreach (Component c in list) Wake(c);
				}
			}
		}

		internal static void SetActive(GameObject go, bool value)
		{
			if (go.activeSelf == value) return;
			go.activeSelf = value;
			if (go.isAsset || pending != null) return;
			foreach (Component c in go.components.ToArray())
			{
				Behaviour b = c as Behaviour;
				if (b == null) continue;
				if (value)
				{
					if (!b.awoken) Wake(b);
					else if (b.enabledSelf) Invoke(b, "OnEnable", null);
				}
				else if (b.awoken && b.enabledSelf) Invoke(b, "OnDisable", null);
			}
		}

		internal static void SetEnabled(Behaviour b, bool value)
		{
			if (b.enabledSelf == value) return;
			b.enabledSelf = value;
			if (b.awoken && b.gameObject.active && !b.destroyed) Invoke(b, value ? "OnEnable" : "OnDisable", null);
		}

		static void RunStarts()
		{
			foreach (Behaviour b in behaviours.ToArray())
				if (!b.started && Live(b)) { b.started = true; Invoke(b, "Start", null); }
		}

		static void Call(string method)
		{
			foreach (Behaviour b in behaviours.ToArray())
				if (b.started && Live(b)) Invoke(b, method, null);
		}

		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		internal static MethodInfo FindMethod(Type type, string name)
		{
			(Type, string) key = (type, name);
			MethodInfo mi;
			if (methods.TryGetValue(key, out mi)) return mi;
			for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
			{
				mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
				if (mi != null) break;
			}
			methods[key] = mi;
			return mi;
		}

		static bool Invoke(Component c, string name, object arg)
		{
			MethodInfo mi = FindMethod(c.GetType(), name);
			if (mi == null) return false;
			ParameterInfo[] ps = mi.GetParameters();
			object[] args = null;
			if (ps.Length == 1)
			{
				Type pt = ps[0].ParameterType;
				if (arg != null && !pt.IsInstanceOfType(arg))
				{
					Error("Failed to call " + c.GetType().Name + "." + name + ": argument " + arg.GetType().Name + " is not " + pt.Name);
					return true;
				}
				args = new object[] { arg ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
			}
			try { mi.Invoke(c, args); }
			catch (TargetInvocationException e)
			{
				Exception inner = e.InnerException ?? e;
				Error(inner.GetType().Name + " in " + c.GetType().Name + "." + name + ": " + inner.Message + "\n" + inner.StackTrace);
			}
			return true;
		}

		/// <summary>SendMessage to one object: every MonoBehaviour with a method of that name.</summary>
		internal static bool Deliver(GameObject go, string name, object arg)
		{
			bool found = false;
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour && !c.destroyed && ((Behaviour)c).awoken) found |= Invoke(c, name, arg);
			return found;
		}

		/// <summary>Engine callbacks such as OnTriggerEnter: only to live, awake scripts; no receiver needed.</summary>
		internal static void Notify(GameObject go, string name, object arg)
		{
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour b = c as MonoBehaviour;
				if (b != null && !b.destroyed && b.awoken && b.enabledSelf && go.active) Invoke(b, name, arg);
			}
		}

		// ---------------------------------------------------------------- destroy

		internal static void ScheduleDestroy(Object obj, float t)
		{
			destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		static void ProcessDestroys()
		{
			foreach (KeyValuePair<Object, float> kv in destroyQueue.ToArray())
			{
				if (kv.Value > Time.time) continue;
				destroyQueue.Remove(kv);
				DestroyNow(kv.Key);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed) return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				// Every script of the tree gets OnDisable/OnDestroy while the tree is still whole.
				List<GameObject> tree = new List<GameObject>();
				Collect(go, tree);
				foreach (GameObject g in tree)
					foreach (Component c in g.components.ToArray()) Farewell(c);
				foreach (GameObject g in tree)
				{
					foreach (Component c in g.components) { c.destroyed = true; if (c is Behaviour) behaviours.Remove((Behaviour)c); }
					g.destroyed = true;
					objects.Remove(g);
				}
				if (go.transform.parentT != null) go.transform.parentT.children.Remove(go.transform);
				return;
			}
			Component comp = obj as Component;
			if (comp != null)
			{
				Farewell(comp);
				comp.destroyed = true;
				comp.gameObject.components.Remove(comp);
				if (comp is Behaviour) behaviours.Remove((Behaviour)comp);
				return;
			}
			obj.destroyed = true;
		}

		static void Collect(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (Transform child in go.transform.children) Collect(child.gameObject, tree);
		}

		static void Farewell(Component c)
		{
			Behaviour b = c as Behaviour;
			if (b == null || !b.awoken || b.destroyed) return;
			if (b.enabledSelf && b.gameObject.active) Invoke(b, "OnDisable", null);
			Invoke(b, "OnDestroy", null);
		}

		// ---------------------------------------------------------------- levels

		internal static int SceneCount { get { return scenes.Count; } }
		internal static int SceneIndex(string name) { return scenes.FindIndex(s => s.name == name); }
		internal static bool IsLoading { get { return requestedLevel >= 0; } }
		internal static void RequestLoad(int index)
		{
			if (index < 0 || index >= scenes.Count) { Error("Level " + index + " is not in the build"); return; }
			requestedLevel = index;
		}

		static void ProcessLevelLoad()
		{
			if (requestedLevel < 0) return;
			int index = requestedLevel;
			requestedLevel = -1;
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && go.transform.parent == null && !go.dontDestroy) DestroyNow(go);
			destroyQueue.RemoveAll(kv => kv.Key.destroyed);
			Application.loadedLevel = index;
			Application.loadedLevelName = scenes[index].name;
			Defer(scenes[index].build);
			foreach (GameObject go in SceneObjects()) Notify(go, "OnLevelWasLoaded", index);
		}

		// ---------------------------------------------------------------- Instantiate

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			GameObject source = original as GameObject ?? (original as Component).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject clone = null;
			Defer(() =>
			{
				clone = CloneTree(source, null, map);
				foreach (KeyValuePair<Object, Object> kv in map.ToArray())
				{
					Component src = kv.Key as Component;
					if (src != null && !(src is Transform)) CopyFields(src, (Component)kv.Value, map);
				}
				if (position.HasValue) clone.transform.position = position.Value;
				if (rotation.HasValue) clone.transform.rotation = rotation.Value;
			});
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			// "(Clone)" is added only to the root and never a second time, so cloning "Car(Clone)"
			// keeps that name. Unity appends it again and gives "Car(Clone)(Clone)".
			GameObject go = new GameObject(src.name.EndsWith("(Clone)") || parent != null ? src.name : src.name + "(Clone)");
			go.tag = src.tag; go.layer = src.layer; go.activeSelf = src.activeSelf;
			map[src] = go; map[src.transform] = go.transform;
			Transform t = go.transform;
			t.localPos = src.transform.localPos; t.localRot = src.transform.localRot; t.localScl = src.transform.localScl;
			if (parent != null) { t.parentT = parent; parent.children.Add(t); }
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				map[c] = copy;
				go.Attach(copy);
			}
			foreach (Transform child in src.transform.children) CloneTree(child.gameObject, t, map);
			foreach (Component c in go.components) if (!(c is Transform)) ComponentAdded(c);
			return go;
		}

		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			bool engineType = src.GetType().Namespace == "UnityEngine";
			for (Type t = src.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// For script types only public fields are copied. A private field marked
					// [SerializeField] keeps its initializer value in the clone, whereas Unity's
					// Instantiate copies it.
					bool copy = engineType || t.Namespace == "UnityEngine" || f.IsPublic;
					if (!copy || f.IsInitOnly || f.IsNotSerialized || f.Name == "awoken" || f.Name == "started") continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map, engineType));
				}
			}
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, bool shallow)
		{
			if (v == null) return null;
			Object o = v as Object;
			if (!ReferenceEquals(o, null)) { Object m; return map.TryGetValue(o, out m) ? m : o; }
			Type t = v.GetType();
			if (t.IsArray)
			{
				Array a = (Array)v;
				Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, shallow), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) copy.Add(CopyValue(e, map, shallow));
				return copy;
			}
			// A nested serializable class is rebuilt from its public fields only. Its private
			// serialized fields are left at their defaults, unlike Unity.
			if (!shallow && t.IsClass && t.IsSerializable && t != typeof(string))
			{
				object copy = Activator.CreateInstance(t, true);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public))
					f.SetValue(copy, CopyValue(f.GetValue(v), map, shallow));
				return copy;
			}
			return v;
		}
	}
}
