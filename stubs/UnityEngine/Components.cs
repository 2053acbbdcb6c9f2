// Stand-in for the Unity engine: the built-in components and assets the scripts use. Nothing is
// rendered, mixed or simulated: they keep the state the scripts read and write, and animation
// and audio follow game time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Animation and AudioSource keep only time counters, which Engine.Frame advances each frame
	/// through their Step methods; Animation's Step also sends clip events and starts queued clips.
	/// The other components are fields that scripts set and read back. AnimationCurve and
	/// Camera.WorldToScreenPoint compute their results from those fields alone.
	/// </summary>
	public enum WrapMode { Default, Once, Loop, PingPong, ClampForever }

	public enum AnimationBlendMode { Blend, Additive }

	public sealed class AnimationEvent
	{
		public float time;
		public string functionName = "";
	}

	public sealed class AnimationClip : Object
	{
		public float length = 1;
		internal readonly List<AnimationEvent> events = new List<AnimationEvent>();

		public void AddEvent(AnimationEvent evt) { events.Add(evt); }
	}

	public sealed class AnimationState
	{
		internal Animation owner;
		public string name;
		public AnimationClip clip;
		public bool enabled;
		public float weight;
		public int layer;
		public AnimationBlendMode blendMode;
		public WrapMode wrapMode;
		public float speed = 1;
		public float time;

		public float length { get { return clip.length; } }

		public static implicit operator bool(AnimationState state) { return state != null; }

		public float normalizedTime
		{
			get { return time / length; }
			set { time = value * length; }
		}

		public float normalizedSpeed
		{
			get { return speed / length; }
			set { speed = value * length; }
		}
	}

	/// <summary>
	/// Clips by name; playing states advance with game time. Once (the default) stops at the
	/// end, Loop wraps, ClampForever holds the last pose while its time runs on. Clip events are
	/// sent to the GameObject as playback passes them.
	/// </summary>
	public sealed class Animation : Behaviour, IEnumerable
	{
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		readonly List<string> queued = new List<string>();
		AnimationClip defaultClip;

		public AnimationClip clip
		{
			get { return defaultClip; }
			set
			{
				defaultClip = value;
				if (value != null && !states.ContainsKey(value.name))
					AddClip(value, value.name);
			}
		}

		public AnimationState this[string name]
		{
			get
			{
				AnimationState s;
				return states.TryGetValue(name, out s) ? s : null;
			}
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			states[newName] = new AnimationState { owner = this, name = newName, clip = clip, weight = 1 };
		}

		public bool isPlaying { get { return states.Values.Any(s => s.enabled); } }

		public bool Play() { return defaultClip != null && Play(defaultClip.name); }

		public bool Play(string name)
		{
			AnimationState state = this[name];
			if (state == null)
				return false;
			foreach (AnimationState other in states.Values)
				if (other != state && other.layer == state.layer)
					other.enabled = false;
			queued.Clear();
			if (!state.enabled)
				state.time = 0;
			state.enabled = true;
			state.weight = 1;
			return true;
		}

		public void PlayQueued(string name)
		{
			if (isPlaying)
				queued.Add(name);
			else
				Play(name);
		}

		public void Stop()
		{
			foreach (AnimationState s in states.Values)
			{
				s.enabled = false;
				s.time = 0;
			}
			queued.Clear();
		}

		public IEnumerator GetEnumerator() { return states.Values.ToList().GetEnumerator(); }

		internal void Step(float dt)
		{
			foreach (AnimationState s in states.Values.ToList())
			{
				if (!s.enabled || s.speed == 0)
					continue;
				float from = s.time;
				s.time += dt * s.speed;
				foreach (AnimationEvent e in s.clip.events)
					if (e.time >= from && e.time < s.time)
						gameObject.SendMessage(e.functionName, e, SendMessageOptions.DontRequireReceiver);
				if (s.time < s.length)
					continue;
				if (s.wrapMode == WrapMode.Loop)
					s.time %= s.length;
				else if (s.wrapMode != WrapMode.ClampForever)
				{
					s.enabled = false;
					s.time = 0;
					if (queued.Count > 0)
					{
						List<string> rest = queued.Skip(1).ToList();
						Play(queued[0]);
						queued.AddRange(rest);
					}
				}
			}
		}

		internal override void CopyFrom(Component source)
		{
			Animation a = (Animation)source;
			foreach (AnimationState s in a.states.Values)
				AddClip(s.clip, s.name);
			defaultClip = a.defaultClip;
		}
	}

	public sealed class AudioClip : Object
	{
		public float length = 1;
	}

	public enum AudioVelocityUpdateMode { Auto, Fixed, Dynamic }

	/// <summary>Plays its clip for clip.length / pitch seconds of game time.</summary>
	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1;
		public float pitch = 1;
		public bool loop;
		public bool playOnAwake;
		public bool ignoreListenerVolume;
		public float minVolume;
		public float maxVolume = 1;
		public float rolloffFactor = 1;
		public AudioVelocityUpdateMode velocityUpdateMode;
		float remaining;
		bool playing;

		public bool isPlaying { get { return playing; } }

		public void Play()
		{
			if (clip == null)
				return;
			if (remaining <= 0)
				remaining = clip.length / Math.Max(pitch, 0.01f);
			playing = true;
		}

		public void Pause() { playing = false; }

		public void Stop()
		{
			playing = false;
			remaining = 0;
		}

		public void PlayOneShot(AudioClip oneShot)
		{
			Host.OneShots.Add(oneShot);
			if (oneShot != null)
				remaining = Math.Max(remaining, oneShot.length / Math.Max(pitch, 0.01f));
			playing = true;
		}

		/// <summary>While the listener is paused the clip time stands still, as in Unity 3.</summary>
		internal void Step(float dt)
		{
			if (!playing || AudioListener.pause)
				return;
			remaining -= dt;
			if (remaining > 0)
				return;
			if (loop && clip != null)
				remaining += clip.length / Math.Max(pitch, 0.01f);
			else
				Stop();
		}
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume = 1;
		public static bool pause;
	}

	public sealed class Camera : Behaviour
	{
		public float fov = 60;

		/// <summary>The enabled camera tagged MainCamera.</summary>
		public static Camera main
		{
			get { return Engine.FindAll(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera"); }
		}

		/// <summary>Pixels from the bottom left; z is the depth in front of the camera.</summary>
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float f = Screen.height * 0.5f / Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad);
			float z = Math.Abs(local.z) < 1e-5f ? 1e-5f : local.z;
			return new Vector3(Screen.width * 0.5f + local.x * f / z, Screen.height * 0.5f + local.y * f / z, local.z);
		}
	}

	public sealed class Light : Behaviour
	{
		public float intensity = 1;
	}

	public sealed class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 torque;

		/// <summary>
		/// This only adds into torque: nothing turns the body, and the vector is not changed from
		/// local to world axes as in Unity.
		/// </summary>
		public void AddRelativeTorque(Vector3 t) { torque += t; }
	}

	public sealed class PhysicMaterial : Object { }

	public class Collider : Component
	{
		public bool enabled = true;
		public PhysicMaterial sharedMaterial;
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	/// <summary>Counts the particles it was asked to emit.</summary>
	public sealed class ParticleEmitter : Component
	{
		public int emitted;

		/// <summary>
		/// This only counts; unlike Unity's emitter, no particle is made.
		/// </summary>
		public void Emit() { emitted++; }
	}

	public sealed class Shader : Object { }

	public sealed class Material : Object
	{
		public Shader shader = new Shader();
		public List<string> properties = new List<string>();

		/// <summary>
		/// This looks the name up in the hand-filled properties list, whereas Unity asks the
		/// material's shader.
		/// </summary>
		public bool HasProperty(string propertyName) { return properties.Contains(propertyName); }
	}

	public sealed class MeshFilter : Component { }

	public sealed class Renderer : Component
	{
		public Material[] sharedMaterials = new Material[0];
	}

	public sealed class Texture2D : Object
	{
		public int width;
		public int height;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public struct Keyframe
	{
		public float time;
		public float value;

		public Keyframe(float time, float value) { this.time = time; this.value = value; }
	}

	/// <summary>A curve through its keys, linear between them and flat beyond the ends.</summary>
	[Serializable]
	public sealed class AnimationCurve
	{
		public Keyframe[] keys;

		public AnimationCurve() { keys = new Keyframe[0]; }

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public int length { get { return keys.Length; } }

		/// <summary>
		/// Unity follows each key's tangents between keys, so these straight lines match it only
		/// where the tangents are linear.
		/// </summary>
		public float Evaluate(float t)
		{
			if (keys.Length == 0)
				return 0;
			if (t <= keys[0].time)
				return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
				if (t <= keys[i].time)
					return Mathf.Lerp(keys[i - 1].value, keys[i].value, (t - keys[i - 1].time) / (keys[i].time - keys[i - 1].time));
			return keys[keys.Length - 1].value;
		}
	}
}
