// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour and MonoBehaviour with
// Unity 3's rules for activity, the life cycle messages, cloning and deferred destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;

		string objectName = "";

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		/// <summary>A destroyed object compares equal to null, as in Unity.</summary>
		static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b))
				return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static void Destroy(Object obj)
		{
			if (!IsNull(obj))
				Engine.pendingDestroy.Add(obj);
		}

		public static Object Instantiate(Object original)
		{
			return Engine.Clone(original, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Engine.Clone(original, position, rotation);
		}

		public static Object FindObjectOfType(Type type)
		{
			return Engine.FindAll(type).FirstOrDefault();
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = Engine.FindAll(type).ToList();
			Array result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++)
				result.SetValue(found[i], i);
			return (Object[])result;
		}

		public override string ToString() { return name; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public Type type;

		public RequireComponent(Type type) { this.type = type; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelf = true;
		internal bool isPrefab;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			components.Add(new Transform { gameObject = this });
			Engine.Register(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }

		/// <summary>
		/// This object's own flag: deactivating a parent leaves the children's flags alone.
		/// Awake runs on the first activation, OnEnable and OnDisable on every change.
		/// </summary>
		public bool active
		{
			get { return activeSelf; }
			set
			{
				if (activeSelf == value)
					return;
				activeSelf = value;
				if (!Engine.Live(this))
					return;
				if (value)
					Engine.Wake(new List<GameObject> { this });
				else
					foreach (Component c in components.ToArray())
						Engine.Disable(c);
			}
		}

		public void SetActiveRecursively(bool state)
		{
			active = state;
			foreach (Transform child in transform.children.ToArray())
				child.gameObject.SetActiveRecursively(state);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(req.type) == null)
					AddComponent(req.type);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			Engine.ApplySerializedDefaults(c);
			components.Add(c);
			if (Engine.Live(this) && activeSelf)
				Engine.Wake(new List<GameObject> { this });
			return c;
		}

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
		}

		public Component GetComponent(string type)
		{
			return components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);
		}

		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

		public T GetComponentInChildren<T>() where T : Component
		{
			return (T)ComponentsInChildren(typeof(T), false).FirstOrDefault();
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return ComponentsInChildren(type, false).ToArray();
		}

		internal IEnumerable<Component> ComponentsInChildren(Type type, bool includeInactive)
		{
			// Each object's own flag counts: an active child of an inactive parent is found.
			if (includeInactive || activeSelf)
				foreach (Component c in components.ToArray())
					if (!c.destroyed && type.IsInstanceOfType(c))
						yield return c;
			foreach (Transform child in transform.children.ToArray())
				foreach (Component c in child.gameObject.ComponentsInChildren(type, includeInactive))
					yield return c;
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (destroyed)
				throw new InvalidOperationException("The GameObject '" + name + "' has been destroyed but you are still trying to access it.");
			// The options argument is ignored here. Unity reports an error when RequireReceiver
			// finds no receiver for the method.
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour && !c.destroyed)
					Engine.Call(c, methodName, value);
		}

		public static GameObject Find(string name)
		{
			// This stub compares whole names only. Unity also treats a name containing '/' as a
			// path down the hierarchy, but here such a name matches only an object that has
			// exactly that name.
			return Engine.SceneObjects().FirstOrDefault(o => o.activeSelf && o.name == name);
		}

		public static GameObject FindWithTag(string tag)
		{
			// A tag that is not defined simply finds nothing in this stub, unlike Unity, which
			// throws.
			return Engine.SceneObjects().FirstOrDefault(o => o.activeSelf && o.tag == tag);
		}
	}

	public class Component : Object
	{
		internal GameObject owner;
		internal bool awoken;
		internal bool started;

		public GameObject gameObject
		{
			get { return owner; }
			internal set { owner = value; }
		}

		/// <summary>A component's name is its GameObject's.</summary>
		public override string name
		{
			get { return owner != null ? owner.name : base.name; }
			set
			{
				if (owner != null)
					owner.name = value;
				else
					base.name = value;
			}
		}

		public Transform transform { get { return owner.transform; } }

		/// <summary>Engine components copy their inner state when cloned.</summary>
		internal virtual void CopyFrom(Component source) { }

		public string tag { get { return owner.tag; } set { owner.tag = value; } }

		public Animation animation { get { return GetComponent<Animation>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public T GetComponent<T>() where T : Component { return owner.GetComponent<T>(); }
		public Component GetComponent(Type type) { return owner.GetComponent(type); }
		public Component GetComponent(string type) { return owner.GetComponent(type); }

		public T GetComponentInChildren<T>() where T : Component { return owner.GetComponentInChildren<T>(); }

		public T[] GetComponentsInChildren<T>() where T : Component { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
		{
			return owner.ComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
		}

		public Component[] GetComponentsInChildren(Type type) { return owner.GetComponentsInChildren(type); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			owner.SendMessage(methodName, value, options);
		}

		public void SendMessageUpwards(string methodName)
		{
			for (Transform t = transform; t != null; t = t.parent)
				t.gameObject.SendMessage(methodName, null, SendMessageOptions.DontRequireReceiver);
		}
	}

	public class Behaviour : Component
	{
		internal bool isEnabled = true;
		internal bool enableSent;

		/// <summary>Switching a behaviour on an active object sends OnEnable or OnDisable.</summary>
		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				isEnabled = value;
				if (!Engine.Live(owner) || !owner.activeSelf || !awoken)
					return;
				if (value)
					Engine.Enable(this);
				else
					Engine.Disable(this);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public void Invoke(string methodName, float time)
		{
			Engine.invokes.Add(new Engine.PendingInvoke { target = this, method = methodName, due = Time.time + time });
		}

		public void CancelInvoke(string methodName)
		{
			Engine.invokes.RemoveAll(i => i.target == (object)this && i.method == methodName);
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine c = new Coroutine { owner = this, routine = routine };
			Engine.coroutines.Add(c);
			c.Step();
			return c;
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in Engine.coroutines)
				if (c.owner == (object)this)
					c.done = true;
		}

		public static void print(object message) { Debug.Log(message); }
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	/// <summary>
	/// A running coroutine: null or a number waits a frame, WaitForSeconds game time,
	/// WaitForEndOfFrame the end of this frame, a WWW until it is done, a Coroutine its end.
	/// </summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		internal object waitFor;
		internal float resumeTime;
		internal int stepFrame;

		internal void Step()
		{
			try
			{
				if (!routine.MoveNext())
				{
					done = true;
					return;
				}
			}
			catch (Exception e)
			{
				done = true;
				Engine.Report(e);
				return;
			}
			waitFor = routine.Current;
			stepFrame = Time.frameCount;
			WaitForSeconds wait = waitFor as WaitForSeconds;
			if (wait != null)
				resumeTime = Time.time + wait.seconds;
		}

		internal bool Ready(bool endOfFrame)
		{
			if (waitFor is WaitForEndOfFrame)
				return endOfFrame;
			if (endOfFrame)
				return false;
			if (waitFor is WaitForSeconds)
				return Time.time >= resumeTime;
			WWW www = waitFor as WWW;
			if (www != null)
				return www.WaitDone();
			Coroutine inner = waitFor as Coroutine;
			if (inner != null)
				return inner.done;
			return Time.frameCount > stepFrame;
		}
	}
}
