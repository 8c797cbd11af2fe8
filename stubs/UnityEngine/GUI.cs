// Stand-in for the Unity engine (UnityEngine.dll): immediate-mode GUI as a recording. Each GUI call records
// what it draws (screen rect after GUI.matrix, groups and scroll views, its text or texture, enabled) into the
// frame's screen list; a click the host queued returns true from the first button under it, moves a slider
// or focuses a text field; the text field last clicked holds the device keyboard and takes the host's typed
// text; Event.current carries the host's keys.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum EventType { MouseDown = 0, MouseUp = 1, MouseDrag = 3, KeyDown = 4, KeyUp = 5, Repaint = 7, Layout = 8, Used = 12 }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
	public enum TextClipping { Overflow, Clip }
	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

	// one control drawn in a frame, as the host reads the screen
	public class ScreenItem
	{
		public string kind;
		public Rect rect;
		public string text;
		public string texture;
		public string controlName;
		public bool enabled;
		public float value;

		public override string ToString()
		{
			string what = !string.IsNullOrEmpty(text) ? "\"" + text.Replace("\n", "\\n") + "\"" : (texture != null ? "[" + texture + "]" : "");
			return string.Format("{0,-9} {1,5:F0} {2,5:F0} {3,5:F0} {4,5:F0} {5}{6}{7}", kind, rect.x, rect.y, rect.width, rect.height, what,
				kind == "Slider" || kind == "Scrollbar" ? " value=" + value : "", enabled ? "" : " (disabled)");
		}
	}

	public class Event
	{
		public EventType type = EventType.Repaint;
		public KeyCode keyCode = KeyCode.None;
		public Vector2 mousePosition;

		/// <summary>
		/// Never null here, even outside a GUI pass, since the shown code only ever replaces it
		/// with a new Event; Unity's Event.current is null outside OnGUI.
		/// </summary>
		public static Event current { get { return GUI.currentEvent; } }
		public void Use() { type = EventType.Used; }
	}

	public class GUIContent
	{
		public string text = "";
		public Texture image;
		public string tooltip = "";

		public GUIContent() { }
		public GUIContent(string text) { this.text = text; }
		public GUIContent(Texture image) { this.image = image; }
		public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
		public GUIContent(GUIContent src) { text = src.text; image = src.image; tooltip = src.tooltip; }

		public static GUIContent none { get { return new GUIContent(""); } }
	}

	public class GUIStyleState
	{
		public Texture2D background;
		public Color textColor = Color.black;
	}

	public class RectOffset
	{
		public int left, right, top, bottom;

		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
	}

	public class Font : Object
	{
		public Font() { }
		public Font(string name) { this.name = name; }
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
		public GUIStyleState hover = new GUIStyleState();
		public GUIStyleState active = new GUIStyleState();
		public GUIStyleState focused = new GUIStyleState();
		public RectOffset border = new RectOffset();
		public RectOffset padding = new RectOffset();
		public RectOffset margin = new RectOffset();
		public TextAnchor alignment;
		public TextClipping clipping;
		public Vector2 contentOffset;
		public Font font;
		public int fontSize;
		public FontStyle fontStyle;
		public bool wordWrap;
		public bool richText;
		public float fixedWidth;
		public float fixedHeight;
		public bool stretchWidth = true;
		public bool stretchHeight;
		public string name = "";

		public GUIStyle() { }

		/// <summary>
		/// stretchWidth and stretchHeight are not copied and keep their defaults (true and false);
		/// Unity's copy takes every setting from the source style.
		/// </summary>
		public GUIStyle(GUIStyle other)
		{
			normal = Copy(other.normal);
			hover = Copy(other.hover);
			active = Copy(other.active);
			focused = Copy(other.focused);
			border = new RectOffset(other.border.left, other.border.right, other.border.top, other.border.bottom);
			padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
			margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
			alignment = other.alignment;
			clipping = other.clipping;
			contentOffset = other.contentOffset;
			font = other.font;
			fontSize = other.fontSize;
			fontStyle = other.fontStyle;
			wordWrap = other.wordWrap;
			richText = other.richText;
			fixedWidth = other.fixedWidth;
			fixedHeight = other.fixedHeight;
			name = other.name;
		}

		static GUIStyleState Copy(GUIStyleState s) { return new GUIStyleState { background = s.background, textColor = s.textColor }; }

		public static GUIStyle none { get { return new GUIStyle(); } }

		// no font renderer: a character is 0.6 of the font size wide and a line 1.2 of it high
		int Size { get { return fontSize > 0 ? fontSize : 13; } }
		float CharWidth { get { return Size * 0.6f; } }
		public float lineHeight { get { return Size * 1.2f; } }

		public float CalcHeight(GUIContent content, float width)
		{
			string text = content != null ? content.text ?? "" : "";
			int perLine = wordWrap && width > CharWidth ? (int)(width / CharWidth) : int.MaxValue;
			int lines = 0;
			foreach (string line in text.Split('\n')) lines += System.Math.Max(1, (line.Length + perLine - 1) / perLine);
			return lines * lineHeight + padding.top + padding.bottom;
		}

		public Vector2 CalcSize(GUIContent content)
		{
			string text = content != null ? content.text ?? "" : "";
			int longest = 0;
			string[] lines = text.Split('\n');
			foreach (string line in lines) longest = System.Math.Max(longest, line.Length);
			return new Vector2(longest * CharWidth + padding.left + padding.right, lines.Length * lineHeight + padding.top + padding.bottom);
		}

		public void CalcMinMaxWidth(GUIContent content, out float minWidth, out float maxWidth)
		{
			maxWidth = CalcSize(content).x;
			string text = content != null ? content.text ?? "" : "";
			int longestWord = 0;
			foreach (string word in text.Split(' ', '\n')) longestWord = System.Math.Max(longestWord, word.Length);
			minWidth = wordWrap ? longestWord * CharWidth + padding.left + padding.right : maxWidth;
		}
	}

	public class GUISkin : ScriptableObject
	{
		public Font font;
		public GUIStyle box = new GUIStyle();
		public GUIStyle label = new GUIStyle();
		public GUIStyle button = new GUIStyle();
		public GUIStyle textField = new GUIStyle();
		public GUIStyle textArea = new GUIStyle();
		public GUIStyle horizontalSlider = new GUIStyle();
		public GUIStyle horizontalSliderThumb = new GUIStyle();
		public GUIStyle verticalSlider = new GUIStyle();
		public GUIStyle verticalSliderThumb = new GUIStyle();
		public GUIStyle horizontalScrollbar = new GUIStyle();
		public GUIStyle verticalScrollbar = new GUIStyle();
		public GUIStyle scrollView = new GUIStyle();
	}

	public class TextEditor
	{
		public string text = "";
		public bool selected;

		public void SelectAll() { selected = true; }
		public void Copy() { GUIUtility.systemCopyBuffer = text; }
	}

	public static class GUIUtility
	{
		public static string systemCopyBuffer = "";
		public static int hotControl;
		/// <summary>
		/// The setter does nothing and the getter hashes the focused control's name; in Unity
		/// keyboardControl is the ID of the control holding keyboard focus, and setting it moves
		/// that focus.
		/// </summary>
		public static int keyboardControl { get { return GUI.focusedName != "" ? GUI.focusedName.GetHashCode() : 0; } set { } }

		/// <summary>
		/// Ignores t and controlID and hands back a new TextEditor holding the focused field's
		/// text; Unity returns the one state object it keeps for that control, of type t.
		/// </summary>
		public static object GetStateObject(System.Type t, int controlID)
		{
			TextEditor editor = new TextEditor();
			editor.text = GUI.focusedText ?? "";
			return editor;
		}
	}

	public static class GUI
	{
		struct Clip
		{
			public Vector2 offset;
			public Rect area;
		}

		static readonly Stack<Clip> clips = new Stack<Clip>();
		static string nextControlName = "";
		static Vector2? pendingClick;
		static string pendingText;
		static KeyCode pendingKey = KeyCode.None;
		internal static Event currentEvent = new Event();
		internal static string focusedName = "";
		internal static string focusedText;
		static string keyboardTarget;

		public static Matrix4x4 matrix = Matrix4x4.identity;
		public static bool enabled = true;
		public static Color color = Color.white;
		public static int depth;
		public static GUISkin skin;

		// what the last finished frame drew, and what the current frame draws
		public static List<ScreenItem> screen = new List<ScreenItem>();
		static List<ScreenItem> drawing = new List<ScreenItem>();

		// the host's input for the coming frame
		public static void QueueClick(Vector2 point) { pendingClick = point; }
		public static void QueueText(string text) { pendingText = text; }
		public static void QueueKey(KeyCode key) { pendingKey = key; }
		public static string FocusedControl { get { return focusedName; } }

		internal static void BeginFrame()
		{
			drawing = new List<ScreenItem>();
			currentEvent = new Event();
			if (pendingKey != KeyCode.None)
			{
				currentEvent.type = EventType.KeyDown;
				currentEvent.keyCode = pendingKey;
			}
			else if (pendingClick.HasValue)
			{
				currentEvent.type = EventType.MouseDown;
				currentEvent.mousePosition = pendingClick.Value;
			}
		}

		internal static void BeginBehaviour()
		{
			matrix = Matrix4x4.identity;
			enabled = true;
			clips.Clear();
			nextControlName = "";
		}

		internal static void EndFrame()
		{
			// a click on nothing takes the focus and the keyboard away from a text field
			if (pendingClick.HasValue && currentEvent.type == EventType.MouseDown)
			{
				focusedName = "";
				keyboardTarget = null;
			}
			pendingClick = null;
			pendingText = null;
			pendingKey = KeyCode.None;
			screen = drawing;
		}

		static Rect ToScreen(Rect r)
		{
			Vector2 offset = clips.Count > 0 ? clips.Peek().offset : Vector2.zero;
			Vector3 a = matrix.MultiplyPoint3x4(new Vector3(r.x + offset.x, r.y + offset.y, 0f));
			Vector3 b = matrix.MultiplyPoint3x4(new Vector3(r.xMax + offset.x, r.yMax + offset.y, 0f));
			return new Rect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
		}

		static bool Visible(Rect screenRect)
		{
			return clips.Count == 0 || clips.Peek().area.Overlaps(screenRect);
		}

		static ScreenItem Record(string kind, Rect position, string text, Texture image)
		{
			string name = nextControlName;
			nextControlName = "";
			Rect r = ToScreen(position);
			ScreenItem item = new ScreenItem { kind = kind, rect = r, text = text ?? "", texture = image != null ? image.name : null, controlName = name, enabled = enabled };
			if (Visible(r) && r.width > 0f && r.height > 0f) drawing.Add(item);
			return item;
		}

		// true once when the host's click of this frame lies inside the control, which then uses it
		static bool Clicked(ScreenItem item)
		{
			if (!enabled || currentEvent.type != EventType.MouseDown || !Visible(item.rect)) return false;
			if (!item.rect.Contains(currentEvent.mousePosition)) return false;
			if (clips.Count > 0 && !clips.Peek().area.Contains(currentEvent.mousePosition)) return false;
			currentEvent.Use();
			return true;
		}

		static string Text(GUIContent content) { return content != null ? content.text : ""; }
		static Texture Image(GUIContent content) { return content != null ? content.image : null; }
		static Texture Background(GUIStyle style) { return style != null ? style.normal.background : null; }

		public static void Label(Rect position, string text) { Record("Label", position, text, null); }
		public static void Label(Rect position, string text, GUIStyle style) { Record("Label", position, text, Background(style)); }
		public static void Label(Rect position, Texture image) { Record("Label", position, null, image); }
		public static void Label(Rect position, GUIContent content) { Record("Label", position, Text(content), Image(content)); }
		public static void Label(Rect position, GUIContent content, GUIStyle style) { Record("Label", position, Text(content), Image(content) ?? Background(style)); }
		public static void Box(Rect position, string text) { Record("Box", position, text, null); }

		public static bool Button(Rect position, string text) { return Button(position, new GUIContent(text), null); }
		public static bool Button(Rect position, string text, GUIStyle style) { return Button(position, new GUIContent(text), style); }
		public static bool Button(Rect position, GUIContent content) { return Button(position, content, null); }

		/// <summary>
		/// True on the mouse-down of the host's click; Unity's button returns true when the mouse
		/// is released over it.
		/// </summary>
		public static bool Button(Rect position, GUIContent content, GUIStyle style)
		{
			return Clicked(Record("Button", position, Text(content), Image(content) ?? Background(style)));
		}

		public static void DrawTexture(Rect position, Texture image) { Record("Texture", position, null, image); }
		/// <summary>
		/// scaleMode is ignored and only the rect and texture name are recorded; Unity uses it to
		/// fit the image into the rect.
		/// </summary>
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { Record("Texture", position, null, image); }
		/// <summary>
		/// texCoords is ignored, so the whole texture is recorded; Unity draws only the given part
		/// of the texture.
		/// </summary>
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { Record("Texture", position, null, image); }

		public static string TextField(Rect position, string text) { return TextControl("TextField", position, text); }
		public static string TextField(Rect position, string text, int maxLength, GUIStyle style) { return Limit(TextControl("TextField", position, text), maxLength); }
		public static string TextField(Rect position, string text, GUIStyle style) { return TextControl("TextField", position, text); }
		public static string TextArea(Rect position, string text, int maxLength, GUIStyle style) { return Limit(TextControl("TextArea", position, text), maxLength); }

		static string Limit(string text, int maxLength) { return maxLength > 0 && text.Length > maxLength ? text.Substring(0, maxLength) : text; }

		// a click gives the field the focus and the device keyboard, which keeps typing into it
		static string TextControl(string kind, Rect position, string text)
		{
			string name = nextControlName;
			ScreenItem item = Record(kind, position, text, null);
			string id = name != "" ? name : "#" + item.rect;
			if (Clicked(item))
			{
				focusedName = id;
				keyboardTarget = id;
			}
			if (focusedName == id) focusedText = text;
			if (keyboardTarget != id) return text;
			if (pendingText != null)
			{
				text = pendingText;
				pendingText = null;
				item.text = text;
			}
			return text;
		}

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
		{
			return Slide("Slider", position, value, leftValue, rightValue, true);
		}

		public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue)
		{
			return Slide("Slider", position, value, topValue, bottomValue, false);
		}

		public static float HorizontalScrollbar(Rect position, float value, float size, float leftValue, float rightValue)
		{
			return Slide("Scrollbar", position, value, leftValue, rightValue - size, true);
		}

		public static float VerticalScrollbar(Rect position, float value, float size, float topValue, float bottomValue)
		{
			return Slide("Scrollbar", position, value, topValue, bottomValue - size, false);
		}

		// a click on a slider moves its thumb there
		static float Slide(string kind, Rect position, float value, float start, float end, bool horizontal)
		{
			ScreenItem item = Record(kind, position, null, null);
			if (Clicked(item))
			{
				Vector2 p = currentEvent.mousePosition;
				float t = horizontal ? (p.x - item.rect.x) / item.rect.width : (p.y - item.rect.y) / item.rect.height;
				value = start + Mathf.Clamp01(t) * (end - start);
			}
			item.value = value;
			return value;
		}

		public static void BeginGroup(Rect position)
		{
			Rect area = ToScreen(position);
			Vector2 parentOffset = clips.Count > 0 ? clips.Peek().offset : Vector2.zero;
			clips.Push(new Clip { offset = parentOffset + new Vector2(position.x, position.y), area = area });
		}

		public static void EndGroup() { if (clips.Count > 0) clips.Pop(); }

		/// <summary>
		/// Returns the position unchanged and draws no scrollbars; Unity's scroll view adds
		/// scrollbars and returns the position moved by drags and the wheel.
		/// </summary>
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
		{
			Rect area = ToScreen(position);
			Vector2 parentOffset = clips.Count > 0 ? clips.Peek().offset : Vector2.zero;
			Vector2 offset = parentOffset + new Vector2(position.x - scrollPosition.x - viewRect.x, position.y - scrollPosition.y - viewRect.y);
			clips.Push(new Clip { offset = offset, area = area });
			return scrollPosition;
		}

		public static void EndScrollView() { EndGroup(); }

		public static void SetNextControlName(string name) { nextControlName = name ?? ""; }
		public static string GetNameOfFocusedControl() { return focusedName; }
		public static void FocusControl(string name) { focusedName = name ?? ""; }
	}

	public static class Screen
	{
		public static int width = 1024;
		public static int height = 768;
		public static float dpi = 132f;
		public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;

		/// <summary>
		/// fullscreen is ignored and only the two sizes are stored; Unity also switches the window
		/// mode.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
		}
	}

	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }
}
