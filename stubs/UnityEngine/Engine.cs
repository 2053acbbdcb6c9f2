// Stand-in for the Unity engine: the player loop. It keeps the loaded levels' objects, sends the
// life cycle messages, runs invokes and coroutines, clones, destroys and loads levels.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Frame runs one pass of the loop in this order: Start for behaviours newly running, Update,
	/// due invokes, coroutines, animation and audio, LateUpdate, OnGUI, end-of-frame coroutines,
	/// then queued destroys and level loads. Objects registered during a build get no messages
	/// until the outermost EndBuild wakes them. Clone and LoadPending each wrap their work in such
	/// a build.
	/// </summary>
	internal static class Engine
	{
		internal class PendingInvoke
		{
			internal MonoBehaviour target;
			internal string method;
			internal float due;
		}

		internal static readonly List<GameObject> scene = new List<GameObject>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();
		internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly Dictionary<string, Action> levels = new Dictionary<string, Action>();
		internal static readonly List<KeyValuePair<string, bool>> pendingLoads = new List<KeyValuePair<string, bool>>();
		static readonly List<List<GameObject>> building = new List<List<GameObject>>();
		static readonly HashSet<GameObject> unfinished = new HashSet<GameObject>();
		static readonly Dictionary<Tuple<Type, string>, MethodInfo> methods = new Dictionary<Tuple<Type, string>, MethodInfo>();

		internal static void Register(GameObject go)
		{
			if (building.Count > 0)
			{
				building[building.Count - 1].Add(go);
				unfinished.Add(go);
			}
			scene.Add(go);
		}

		/// <summary>True for an object of a loaded level that is fully built: it gets messages.</summary>
		internal static bool Live(GameObject go)
		{
			return (object)go != null && !go.destroyed && !go.isPrefab && !unfinished.Contains(go);
		}

		internal static void MakePrefab(GameObject go)
		{
			go.isPrefab = true;
			scene.Remove(go);
			foreach (Transform child in go.transform.children)
				MakePrefab(child.gameObject);
		}

		internal static IEnumerable<GameObject> SceneObjects()
		{
			return scene.ToArray().Where(Live);
		}

		internal static IEnumerable<Object> FindAll(Type type)
		{
			foreach (GameObject go in SceneObjects())
				if (go.activeSelf)
					foreach (Component c in go.components.ToArray())
						if (!c.destroyed && type.IsInstanceOfType(c))
							yield return c;
		}

		internal static void BeginBuild()
		{
			building.Add(new List<GameObject>());
		}

		/// <summary>Ends a build; the outermost one wakes what was made (prefabs excepted).</summary>
		internal static void EndBuild()
		{
			List<GameObject> made = building[building.Count - 1];
			building.RemoveAt(building.Count - 1);
			if (building.Count > 0)
			{
				building[building.Count - 1].AddRange(made);
				return;
			}
			foreach (GameObject go in made)
				unfinished.Remove(go);
			Wake(made);
		}

		/// <summary>
		/// Awake for every component of the objects active now, then OnEnable for those still
		/// active, so an Awake that switches another object off still lets that one wake.
		/// </summary>
		internal static void Wake(List<GameObject> objects)
		{
			// Unity calls each script's OnEnable right after that script's Awake; here every Awake
			// in the batch runs before any OnEnable.
			List<GameObject> active = objects.Where(o => o.activeSelf && Live(o)).ToList();
			foreach (GameObject go in active)
				foreach (Component c in go.components.ToArray())
					if (!c.awoken && !c.destroyed)
					{
						c.awoken = true;
						Call(c, "Awake");
					}
			foreach (GameObject go in active)
				foreach (Component c in go.components.ToArray())
					if (go.activeSelf && Live(go) && c is Behaviour && ((Behaviour)c).isEnabled)
						Enable((Behaviour)c);
		}

		internal static void Enable(Behaviour b)
		{
			if (!b.enableSent && b.awoken && !b.destroyed)
			{
				b.enableSent = true;
				Call(b, "OnEnable");
			}
		}

		internal static void Disable(Component c)
		{
			Behaviour b = c as Behaviour;
			if (b != null && b.enableSent)
			{
				b.enableSent = false;
				Call(b, "OnDisable");
			}
		}

		static bool Runs(Component c)
		{
			Behaviour b = c as Behaviour;
			return b != null && b.isEnabled && b.awoken && !b.destroyed && b.owner.activeSelf && Live(b.owner);
		}

		static MethodInfo Find(Type type, string name)
		{
			Tuple<Type, string> key = Tuple.Create(type, name);
			MethodInfo m;
			if (!methods.TryGetValue(key, out m))
			{
				for (Type t = type; t != null && m == null; t = t.BaseType)
					m = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
						.FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
				methods[key] = m;
			}
			return m;
		}

		/// <summary>Calls the named method by reflection, whatever its access; a coroutine result is started.</summary>
		internal static void Call(Component c, string name, object arg = null)
		{
			MethodInfo m = Find(c.GetType(), name);
			if (m == null)
				return;
			try
			{
				object result = m.Invoke(c, m.GetParameters().Length == 1 ? new[] { arg } : null);
				IEnumerator routine = result as IEnumerator;
				if (routine != null && c is MonoBehaviour)
					((MonoBehaviour)c).StartCoroutine(routine);
			}
			catch (TargetInvocationException e)
			{
				Report(e.InnerException);
			}
		}

		internal static void Report(Exception e)
		{
			Host.Errors.Add(e);
			Console.WriteLine("Exception: " + e);
		}

		static IEnumerable<Component> Running()
		{
			return scene.ToArray().SelectMany(go => go.components.ToArray()).Where(Runs);
		}

		/// <summary>
		/// Unlike Unity's loop, no FixedUpdate is sent and no physics step runs.
		/// </summary>
		internal static void Frame(float dt)
		{
			Time.Advance(dt);
			Input.BeginFrame();
			foreach (Component c in Running().ToArray())
				if (!c.started && Runs(c))
				{
					c.started = true;
					Call(c, "Start");
				}
			Send("Update");
			List<PendingInvoke> due = invokes.Where(i => i.due <= Time.time).OrderBy(i => i.due).ToList();
			invokes.RemoveAll(due.Contains);
			foreach (PendingInvoke i in due)
				if (!i.target.destroyed)
					Call(i.target, i.method);
			RunCoroutines(false);
			foreach (Component c in Running().ToArray())
			{
				if (c is Animation)
					((Animation)c).Step(Time.deltaTime);
				if (c is AudioSource)
					((AudioSource)c).Step(Time.deltaTime);
			}
			Send("LateUpdate");
			GUI.BeginFrame();
			Send("OnGUI");
			RunCoroutines(true);
			foreach (Object o in pendingDestroy.ToArray())
				DestroyNow(o);
			pendingDestroy.Clear();
			LoadPending();
			Input.EndFrame();
		}

		static void Send(string message)
		{
			foreach (Component c in Running().ToArray())
				if (c.started && Runs(c))
					Call(c, message);
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToArray())
				if (!c.done && !c.owner.destroyed && Runs(c.owner) && c.Ready(endOfFrame))
					c.Step();
			coroutines.RemoveAll(c => c.done || c.owner.destroyed);
		}

		internal static void DestroyNow(Object o)
		{
			if (o.destroyed)
				return;
			GameObject go = o as GameObject;
			if (go != null)
			{
				foreach (Transform child in go.transform.children.ToArray())
					DestroyNow(child.gameObject);
				foreach (Component c in go.components)
				{
					Disable(c);
					if (c.awoken)
						Call(c, "OnDestroy");
					c.destroyed = true;
				}
				go.destroyed = true;
				scene.Remove(go);
				if (go.transform.parent != null)
					go.transform.parent.children.Remove(go.transform);
				return;
			}
			Component comp = o as Component;
			if (comp != null && !(comp is Transform))
			{
				Disable(comp);
				if (comp.awoken)
					Call(comp, "OnDestroy");
				comp.destroyed = true;
				comp.owner.components.Remove(comp);
			}
		}

		internal static void LoadPending()
		{
			List<KeyValuePair<string, bool>> loads = pendingLoads.ToList();
			pendingLoads.Clear();
			foreach (KeyValuePair<string, bool> load in loads)
			{
				Action build;
				if (!levels.TryGetValue(load.Key, out build))
				{
					Debug.LogError("Level '" + load.Key + "' is not registered");
					continue;
				}
				if (!load.Value)
				{
					foreach (GameObject go in scene.ToArray())
						DestroyNow(go);
					Application.loadedLevel = load.Key;
				}
				BeginBuild();
				build();
				EndBuild();
			}
		}

		/// <summary>
		/// Clones the object's tree, copies the components' serialised fields (references into the
		/// tree point at the clones), then wakes the clone.
		/// </summary>
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			BeginBuild();
			GameObject clone = CloneTree(source, null, map);
			foreach (KeyValuePair<Object, Object> pair in map.ToList())
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					CopyFields((Component)pair.Key, (Component)pair.Value, map);
					((Component)pair.Value).CopyFrom((Component)pair.Key);
				}
			clone.name = source.name + "(Clone)";
			if (position.HasValue)
			{
				clone.transform.position = position.Value;
				clone.transform.rotation = rotation.Value;
			}
			EndBuild();
			return map[original];
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(source.name);
			go.activeSelf = source.activeSelf;
			go.tag = source.tag;
			go.transform.parent = parent;
			go.transform.localPosition = source.transform.localPosition;
			go.transform.localRotation = source.transform.localRotation;
			go.transform.localScale = source.transform.localScale;
			map[source] = go;
			map[source.transform] = go.transform;
			foreach (Component c in source.components.Skip(1))
			{
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.gameObject = go;
				go.components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in source.transform.children)
				CloneTree(child.gameObject, go.transform, map);
			return go;
		}

		/// <summary>
		/// Only public fields are taken. Unity also serialises private fields marked
		/// SerializeField, which a clone made here keeps as its constructor set them.
		/// </summary>
		static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != typeof(Component) && t != null; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public))
					if (!f.IsInitOnly && !f.IsNotSerialized)
						yield return f;
		}

		static void CopyFields(Component source, Component copy, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in SerializedFields(source.GetType()))
				f.SetValue(copy, CopyValue(f.GetValue(source), map));
			if (source is Behaviour)
				((Behaviour)copy).isEnabled = ((Behaviour)source).isEnabled;
		}

		static object CopyValue(object value, Dictionary<Object, Object> map)
		{
			Object o = value as Object;
			if (o != null)
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Array array = value as Array;
			if (array != null)
			{
				Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
					copy.SetValue(CopyValue(array.GetValue(i), map), i);
				return copy;
			}
			// MemberwiseClone is shallow, so objects nested inside a serialisable class stay
			// shared with the original, whereas Unity's Instantiate copies them deeply.
			if (value != null && value.GetType().IsClass && value.GetType().IsSerializable && !(value is string))
				return typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
			return value;
		}

		/// <summary>
		/// As the inspector does: a null array becomes empty, a null string "", and a null
		/// AnimationCurve or [Serializable] class a new instance.
		/// </summary>
		internal static void ApplySerializedDefaults(Component c)
		{
			foreach (FieldInfo f in SerializedFields(c.GetType()))
			{
				if (f.GetValue(c) != null)
					continue;
				Type t = f.FieldType;
				if (t.IsArray)
					f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
				else if (t == typeof(string))
					f.SetValue(c, "");
				else if (t.IsClass && t.IsSerializable && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
					&& t.GetConstructor(Type.EmptyTypes) != null)
					f.SetValue(c, Activator.CreateInstance(t));
			}
		}

		internal static void Reset()
		{
			foreach (GameObject go in scene.ToArray())
				DestroyNow(go);
			scene.Clear();
			pendingDestroy.Clear();
			invokes.Clear();
			coroutines.Clear();
			pendingLoads.Clear();
			building.Clear();
			unfinished.Clear();
		}
	}
}
