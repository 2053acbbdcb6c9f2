// Stand-in for the Unity engine: time, input, screen, application, quality settings, logging,
// physics raycasts and the WWW class, which does real file and HTTP I/O.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class Time
	{
		static double gameTime;
		static readonly Stopwatch clock = Stopwatch.StartNew();

		public static float time { get { return (float)gameTime; } }
		public static float deltaTime { get; private set; }
		public static float timeScale = 1;
		public static int frameCount { get; private set; }
		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }

		internal static void Advance(float dt)
		{
			deltaTime = dt * timeScale;
			gameTime += deltaTime;
			frameCount++;
		}

		internal static void Reset()
		{
			gameTime = 0;
			deltaTime = 0;
			timeScale = 1;
		}
	}

	public static class Input
	{
		internal static readonly HashSet<string> held = new HashSet<string>();
		static HashSet<string> previous = new HashSet<string>();
		static HashSet<string> current = new HashSet<string>();
		internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		internal static Vector3 mouse;

		internal static void BeginFrame() { current = new HashSet<string>(held); }
		internal static void EndFrame() { previous = new HashSet<string>(current); }

		public static bool GetKey(string name) { return current.Contains(name); }
		public static bool GetKeyDown(string name) { return current.Contains(name) && !previous.Contains(name); }
		public static bool GetKeyUp(string name) { return !current.Contains(name) && previous.Contains(name); }
		public static bool GetMouseButton(int button) { return GetKey("mouse" + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown("mouse" + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp("mouse" + button); }

		/// <summary>"Fire1" is mouse button 0.</summary>
		public static bool GetButton(string name) { return name == "Fire1" ? GetMouseButton(0) : GetKey(name); }
		/// <summary>
		/// In both button methods, names other than Fire1 are read as key names here. Unity looks
		/// them up among the Input Manager's virtual buttons and throws for a name that is not set
		/// up.
		/// </summary>
		public static bool GetButtonDown(string name) { return name == "Fire1" ? GetMouseButtonDown(0) : GetKeyDown(name); }

		public static bool anyKeyDown { get { return current.Any(k => !previous.Contains(k)); } }

		/// <summary>
		/// An axis never given a value through Host.SetAxis reads 0 here, whereas Unity throws for
		/// an axis that is not set up.
		/// </summary>
		public static float GetAxis(string name)
		{
			float value;
			return axes.TryGetValue(name, out value) ? value : 0;
		}

		public static Vector3 mousePosition { get { return mouse; } }
	}

	public struct Resolution
	{
		public int width;
		public int height;
		public int refreshRate;
	}

	public static class Screen
	{
		static readonly Resolution[] supported = {
			new Resolution { width = 1280, height = 720, refreshRate = 60 },
			new Resolution { width = 1600, height = 900, refreshRate = 60 },
			new Resolution { width = 1920, height = 1080, refreshRate = 60 },
		};
		static Resolution current;

		public static int width { get; private set; }
		public static int height { get; private set; }
		public static bool fullScreen { get; private set; }
		public static bool showCursor = true;
		public static bool lockCursor;

		static Screen() { Reset(); }

		internal static void Reset()
		{
			current = supported[0];
			width = current.width;
			height = current.height;
			fullScreen = false;
			showCursor = true;
			lockCursor = false;
		}

		public static Resolution currentResolution { get { return current; } }
		public static Resolution[] resolutions { get { return (Resolution[])supported.Clone(); } }

		public static void SetResolution(int w, int h, bool full)
		{
			// Sizes below 1280 x 720 are raised to that size here, and the change takes effect at
			// once. Unity uses the requested size and switches only when the current frame has
			// finished.
			width = Math.Max(w, 1280);
			height = Math.Max(h, 720);
			fullScreen = full;
			current = new Resolution { width = width, height = height, refreshRate = 60 };
		}
	}

	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, OSXWebPlayer, WindowsWebPlayer, WindowsEditor }

	public static class Application
	{
		internal static string loadedLevel = "";

		/// <summary>
		/// These values are fixed: the stub always reports a Windows player outside the editor.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static string srcValue { get { return ""; } }
		public static string absoluteURL { get { return ""; } }
		/// <summary>
		/// Unity gives the folder holding the game's data, but this stub gives the process's
		/// working directory.
		/// </summary>
		public static string dataPath { get { return Environment.CurrentDirectory; } }
		public static string loadedLevelName { get { return loadedLevel; } }
		public static bool isLoadingLevel { get { return Engine.pendingLoads.Count > 0; } }

		/// <summary>At the end of the frame: destroys the loaded levels, then builds this one.</summary>
		public static void LoadLevel(string name)
		{
			Engine.pendingLoads.Add(new KeyValuePair<string, bool>(name, false));
		}

		public static void LoadLevelAdditive(string name)
		{
			Engine.pendingLoads.Add(new KeyValuePair<string, bool>(name, true));
		}
	}

	public enum QualityLevel { Fastest, Fast, Simple, Good, Beautiful, Fantastic }

	public static class QualitySettings
	{
		public static QualityLevel currentLevel = QualityLevel.Good;
	}

	public static class Debug
	{
		public static bool isDebugBuild { get { return true; } }

		public static void Log(object message)
		{
			Host.Log.Add(message + "");
			Console.WriteLine(message);
		}

		public static void LogError(object message)
		{
			Log("Error: " + message);
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
	}

	public static class Gizmos
	{
		public static Color color;

		public static void DrawCube(Vector3 center, Vector3 size) { }
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Collider collider;

		public Transform transform { get { return collider ? collider.transform : null; } }
	}

	public static class Physics
	{
		/// <summary>
		/// The nearest hit of the ray on the box of an enabled collider of an active object; the
		/// box is centre and size in the collider's local space.
		/// </summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance)
		{
			hit = new RaycastHit();
			bool found = false;
			// Only BoxColliders are tested here, while Unity's Raycast also hits the other
			// collider types.
			foreach (BoxCollider c in Engine.FindAll(typeof(BoxCollider)))
			{
				if (!c.enabled)
					continue;
				Transform t = c.transform;
				Vector3 o = t.InverseTransformPoint(origin) - c.center;
				Vector3 d = t.InverseTransformPoint(origin + direction.normalized) - c.center - o;
				float near = float.NegativeInfinity, far = float.PositiveInfinity;
				int axis = -1;
				bool miss = false;
				for (int i = 0; i < 3 && !miss; i++)
				{
					float oi = i == 0 ? o.x : i == 1 ? o.y : o.z;
					float di = i == 0 ? d.x : i == 1 ? d.y : d.z;
					float half = (i == 0 ? c.size.x : i == 1 ? c.size.y : c.size.z) * 0.5f;
					if (Math.Abs(di) < 1e-8f)
					{
						miss = oi < -half || oi > half;
						continue;
					}
					float t1 = (-half - oi) / di, t2 = (half - oi) / di;
					if (t1 > t2)
					{
						float tmp = t1; t1 = t2; t2 = tmp;
					}
					if (t1 > near)
					{
						near = t1;
						axis = i;
					}
					far = Math.Min(far, t2);
				}
				if (miss || near > far || near < 0 || axis < 0)
					continue;
				Vector3 point = origin + direction.normalized * near;
				float dist = Vector3.Distance(origin, point);
				if (dist > distance || (found && dist >= hit.distance))
					continue;
				Vector3 n = axis == 0 ? Vector3.right : axis == 1 ? Vector3.up : Vector3.forward;
				float sign = (axis == 0 ? d.x : axis == 1 ? d.y : d.z) > 0 ? -1 : 1;
				hit = new RaycastHit { point = point, distance = dist, collider = c, normal = (t.rotation * n * sign).normalized };
				found = true;
			}
			return found;
		}
	}

	public sealed class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}
	}

	public sealed class AssetBundle : Object
	{
		internal byte[] bytes;
	}

	/// <summary>
	/// Real I/O: file:// reads the file, http:// posts the form (or gets without one). A frame
	/// that waits on it waits for the answer, so one request never spans an unknown number of frames.
	/// </summary>
	public sealed class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		readonly Task<byte[]> task;

		public WWW(string url) : this(url, null) { }

		public WWW(string url, WWWForm form)
		{
			if (url.StartsWith("file://"))
				task = Task.Run(() => System.IO.File.ReadAllBytes(url.Substring("file://".Length)));
			else if (form != null)
				task = Task.Run(async () => await (await client.PostAsync(url, new FormUrlEncodedContent(form.fields))).EnsureSuccessStatusCode().Content.ReadAsByteArrayAsync());
			else
				task = client.GetByteArrayAsync(url);
		}

		internal bool WaitDone()
		{
			try
			{
				task.Wait(TimeSpan.FromSeconds(15));
			}
			catch (AggregateException)
			{
			}
			return task.IsCompleted;
		}

		public bool isDone { get { return task.IsCompleted; } }
		/// <summary>
		/// This is only ever 0 or 1 here, whereas Unity reports fractions while a download runs.
		/// </summary>
		public float progress { get { return isDone ? 1 : 0; } }

		public string error
		{
			get { return task.IsFaulted ? task.Exception.InnerException.Message : null; }
		}

		public string data
		{
			get { return task.IsCompletedSuccessfully ? System.Text.Encoding.UTF8.GetString(task.Result) : ""; }
		}

		public AssetBundle assetBundle
		{
			get { return task.IsCompletedSuccessfully ? new AssetBundle { bytes = task.Result, name = "bundle" } : null; }
		}

		public void Dispose() { }
	}
}
