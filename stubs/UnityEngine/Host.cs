// Stand-in for the Unity engine: the host API that the example and the tests use to play the
// engine's part: levels by name, prefabs, frames, input and what the GUI drew.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Host
	{
		/// <summary>Every line Debug.Log and LogError printed since the last Reset.</summary>
		public static readonly List<string> Log = new List<string>();

		/// <summary>Exceptions thrown by the scripts' messages and coroutines.</summary>
		public static readonly List<Exception> Errors = new List<Exception>();

		/// <summary>The clips AudioSource.PlayOneShot was asked to play since the last Reset.</summary>
		public static readonly List<AudioClip> OneShots = new List<AudioClip>();

		public static void RegisterLevel(string name, Action build)
		{
			Engine.levels[name] = build;
		}

		/// <summary>A GameObject that belongs to no level: it never wakes and is never found.</summary>
		public static GameObject Prefab(string name)
		{
			GameObject go = new GameObject(name);
			Engine.MakePrefab(go);
			return go;
		}

		/// <summary>Makes objects as a level does: nothing wakes until build returns.</summary>
		public static void Build(Action build)
		{
			Engine.BeginBuild();
			try
			{
				build();
			}
			finally
			{
				Engine.EndBuild();
			}
		}

		/// <summary>Loads the level now, replacing whatever is loaded.</summary>
		public static void LoadLevel(string name)
		{
			Application.LoadLevel(name);
			Engine.LoadPending();
		}

		public static void Frame(float dt)
		{
			Engine.Frame(dt);
		}

		public static void Run(float seconds, float dt = 0.02f)
		{
			for (float t = 0; t < seconds - dt * 0.5f; t += dt)
				Engine.Frame(dt);
		}

		/// <summary>Holds or releases a key ("tab", "r", "left alt") or a mouse button ("mouse0").</summary>
		public static void SetKey(string key, bool held)
		{
			if (held)
				Input.held.Add(key);
			else
				Input.held.Remove(key);
		}

		public static void SetAxis(string axis, float value)
		{
			Input.axes[axis] = value;
		}

		/// <summary>The mouse in GUI coordinates (origin top left).</summary>
		public static Vector2 MousePosition
		{
			get { return new Vector2(Input.mouse.x, Screen.height - Input.mouse.y); }
			set { Input.mouse = new Vector3(value.x, Screen.height - value.y, 0); }
		}

		/// <summary>Posts a click at a GUI point for the next frame's OnGUI.</summary>
		public static void Click(float x, float y)
		{
			MousePosition = new Vector2(x, y);
			GUI.click = new Vector2(x, y);
		}

		/// <summary>What the GUI drew on the last frame, in drawing order.</summary>
		public static IList<GUI.Drawn> Drawn { get { return GUI.drawn; } }

		/// <summary>Empties the loaded levels and restores time, input and screen.</summary>
		public static void Reset()
		{
			Engine.Reset();
			Time.Reset();
			Input.held.Clear();
			Input.axes.Clear();
			Input.EndFrame();
			GUI.click = null;
			GUI.drawn.Clear();
			Screen.Reset();
			AudioListener.volume = 1;
			AudioListener.pause = false;
			Log.Clear();
			Errors.Clear();
			OneShots.Clear();
		}
	}
}
