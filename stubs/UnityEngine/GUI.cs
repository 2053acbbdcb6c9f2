// Stand-in for the Unity engine: immediate-mode GUI. Groups, scroll views, windows and layout
// areas offset what is inside them; every element is recorded with its screen rectangle and its
// text or texture name, and a button, toggle or slider answers the click posted for this frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// OnGUI code reaches Record, which adds the current group offset and appends the element to
	/// drawn. GUI.BeginFrame clears that list and moves the click posted in click into the frame,
	/// where the first element hit consumes it. GUILayout keeps a stack of frames whose cursor
	/// hands out each next rectangle.
	/// </summary>
	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

	public class GUIStyle
	{
		public string name;

		public static GUIStyle none { get { return new GUIStyle { name = "none" }; } }

		public static implicit operator GUIStyle(string name) { return new GUIStyle { name = name }; }
	}

	public sealed class GUISkin : Object { }

	public sealed class GUILayoutOption
	{
		internal float height;
	}

	public static class GUI
	{
		/// <summary>One element drawn: its kind, its screen rectangle, its text or texture name.</summary>
		public sealed class Drawn
		{
			public string kind;
			public Rect rect;
			public string text;

			public override string ToString() { return kind + " " + rect + " '" + text + "'"; }
		}

		public delegate void WindowFunction(int id);

		internal static readonly List<Drawn> drawn = new List<Drawn>();
		internal static Vector2? click;
		static Vector2? frameClick;
		static readonly Stack<Vector2> offsets = new Stack<Vector2>();

		public static Color color = Color.white;
		public static GUISkin skin;
		public static int depth;

		internal static Vector2 Offset { get { return offsets.Count > 0 ? offsets.Peek() : Vector2.zero; } }

		internal static void BeginFrame()
		{
			drawn.Clear();
			offsets.Clear();
			GUILayout.Reset();
			color = Color.white;
			skin = null;
			frameClick = click;
			click = null;
		}

		internal static Rect Record(string kind, Rect r, string text)
		{
			Vector2 o = Offset;
			Rect screen = new Rect(r.x + o.x, r.y + o.y, r.width, r.height);
			drawn.Add(new Drawn { kind = kind, rect = screen, text = text });
			return screen;
		}

		/// <summary>True once for the click of this frame when it falls inside the rectangle.</summary>
		internal static bool Clicked(Rect screen)
		{
			if (!frameClick.HasValue || !screen.Contains(frameClick.Value))
				return false;
			frameClick = null;
			return true;
		}

		internal static float ClickX(Rect screen)
		{
			float x = frameClick.HasValue ? frameClick.Value.x : 0;
			return Clicked(screen) ? (x - screen.x) / screen.width : -1;
		}

		static string Name(Texture2D t) { return t ? t.name : ""; }

		public static void Label(Rect position, string text) { Record("Label", position, text); }
		public static void Label(Rect position, string text, GUIStyle style) { Record("Label", position, text); }
		public static void Box(Rect position, string text) { Record("Box", position, text); }

		public static bool Button(Rect position, string text) { return Clicked(Record("Button", position, text)); }
		public static bool Button(Rect position, string text, GUIStyle style) { return Button(position, text); }
		public static bool Button(Rect position, Texture2D image, GUIStyle style) { return Clicked(Record("Button", position, Name(image))); }

		public static void DrawTexture(Rect position, Texture2D image) { Record("Texture", position, Name(image)); }
		public static void DrawTexture(Rect position, Texture2D image, ScaleMode scaleMode, bool alphaBlend) { DrawTexture(position, image); }

		public static void BeginGroup(Rect position)
		{
			Vector2 o = Offset;
			offsets.Push(new Vector2(o.x + position.x, o.y + position.y));
		}

		public static void BeginGroup(Rect position, string text, GUIStyle style)
		{
			Record("Box", position, text);
			BeginGroup(position);
		}

		public static void EndGroup() { offsets.Pop(); }

		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
		{
			Record("ScrollView", position, "");
			Vector2 o = Offset;
			offsets.Push(new Vector2(o.x + position.x - scrollPosition.x, o.y + position.y - scrollPosition.y));
			// The position comes back unchanged: nothing scrolls, and content is not clipped to
			// the view as it is in Unity.
			return scrollPosition;
		}

		public static void EndScrollView() { offsets.Pop(); }

		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
		{
			Record("Window", clientRect, text);
			BeginGroup(clientRect);
			func(id);
			EndGroup();
			return clientRect;
		}
	}

	/// <summary>A plain fixed-size flow: rows of 22 pixels, 100 pixels a cell in a row.</summary>
	public static class GUILayout
	{
		const float RowHeight = 22, CellWidth = 100, Spacing = 4;

		sealed class Frame
		{
			internal bool horizontal;
			internal float x, y, width, cursor, extent;
		}

		static readonly Stack<Frame> frames = new Stack<Frame>();

		internal static void Reset() { frames.Clear(); }

		static Rect Next(float height)
		{
			Frame f = frames.Peek();
			Rect r;
			if (f.horizontal)
			{
				r = new Rect(f.cursor, f.y, CellWidth, height);
				f.cursor += CellWidth + Spacing;
			}
			else
			{
				r = new Rect(f.x, f.cursor, f.width, height);
				f.cursor += height + Spacing;
			}
			f.extent = Mathf.Max(f.extent, height);
			return r;
		}

		static void Begin(bool horizontal)
		{
			Frame parent = frames.Peek();
			float x = parent.horizontal ? parent.cursor : parent.x;
			float y = parent.horizontal ? parent.y : parent.cursor;
			float width = parent.horizontal ? CellWidth * 2 : parent.width;
			frames.Push(new Frame { horizontal = horizontal, x = x, y = y, width = width, cursor = horizontal ? x : y });
		}

		static void End()
		{
			Frame f = frames.Pop();
			Frame parent = frames.Peek();
			float w = f.horizontal ? f.cursor - f.x : f.width;
			float h = f.horizontal ? f.extent : f.cursor - f.y;
			if (parent.horizontal)
				parent.cursor += w + Spacing;
			else
				parent.cursor += h + Spacing;
			parent.extent = Mathf.Max(parent.extent, h);
		}

		public static void BeginArea(Rect screenRect)
		{
			frames.Push(new Frame { x = screenRect.x, y = screenRect.y, width = screenRect.width, cursor = screenRect.y });
		}

		public static void EndArea() { frames.Pop(); }

		public static void BeginVertical() { Begin(false); }
		public static void BeginVertical(GUIStyle style) { Begin(false); }
		public static void EndVertical() { End(); }
		public static void BeginHorizontal() { Begin(true); }
		public static void EndHorizontal() { End(); }

		public static GUILayoutOption Height(float height) { return new GUILayoutOption { height = height }; }

		public static void Label(string text) { GUI.Record("Label", Next(RowHeight), text); }
		public static void Label(string text, GUIStyle style) { Label(text); }

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			// Only the first option is read, as a height; any others are ignored.
			float h = options.Length > 0 ? options[0].height : RowHeight;
			return GUI.Clicked(GUI.Record("Button", Next(h), text));
		}

		public static bool Toggle(bool value, string text)
		{
			return GUI.Clicked(GUI.Record("Toggle", Next(RowHeight), (value ? "[x] " : "[ ] ") + text)) ? !value : value;
		}

		/// <summary>A click sets the value where it falls along the slider.</summary>
		public static float HorizontalSlider(float value, float leftValue, float rightValue)
		{
			Rect screen = GUI.Record("Slider", Next(RowHeight), value.ToString("0.##"));
			float at = GUI.ClickX(screen);
			return at < 0 ? value : leftValue + at * (rightValue - leftValue);
		}
	}
}
