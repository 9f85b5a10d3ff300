// Stand-in for Unity's immediate-mode GUI (GUI, GUIUtility, GUIStyle, GUISkin, GUIContent). Nothing
// is drawn: each call is recorded into EngineHost.Controls with its rect in screen pixels (after
// GUI.matrix scale/translation, window origins and scroll offsets). Buttons take the host's click,
// text fields return the host's typed text.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TextAnchor { MiddleCenter }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        public static GUIStyle none => new GUIStyle();
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        /// <summary>Line count (with word wrap at about half the font size per character) times 1.2 × font size.</summary>
        public float CalcHeight(GUIContent content, float width)
        {
            // Unity measures with the style's font, padding and word-wrap setting; this stub only
            // estimates. For example, a fontSize of 0 uses 13, and a width of 130 gives 130 / 6.5
            // = 20 characters per line, so one 45-character line takes (45 + 19) / 20 = 3 lines,
            // and the height is 3 × 13 × 1.2 = 46.8.
            float size = fontSize > 0 ? fontSize : 13;
            int perLine = Math.Max(1, (int)(width / (size * 0.5f)));
            int lines = (content?.text ?? "").Split('\n').Sum(l => Math.Max(1, (l.Length + perLine - 1) / perLine));
            return lines * size * 1.2f;
        }
    }

    public class GUIContent
    {
        public GUIContent(string text) { this.text = text; }
        public string text { get; set; }
    }

    public sealed class GUISkin : Object
    {
        public GUIStyle box { get; set; } = new GUIStyle();
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
        public GUIStyle textField { get; set; } = new GUIStyle();
        public GUIStyle textArea { get; set; } = new GUIStyle();
        public GUIStyle window { get; set; } = new GUIStyle();
        public GUIStyle horizontalScrollbar { get; set; } = new GUIStyle();
        public GUIStyle verticalScrollbar { get; set; } = new GUIStyle();
    }

    public static class GUIUtility
    {
        /// <summary>Rotation is not modelled: GUI.matrix is left as it is.</summary>
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint) { }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        private static List<GuiControl> _Rec;
        private static bool _ClickTaken;
        /// <summary>Open windows and scroll views: GUI-space offset of their content and screen clip rect.</summary>
        private static readonly Stack<(Vector2 Offset, Rect Clip)> _Areas = new Stack<(Vector2, Rect)>();

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;

        internal static void _Begin(List<GuiControl> rec) { _Rec = rec; _ClickTaken = false; _Areas.Clear(); }
        internal static void _End() { _Rec = null; _Areas.Clear(); }
        /// <summary>State that Unity resets before each OnGUI call.</summary>
        internal static void _ResetState()
        {
            matrix = Matrix4x4.identity; color = backgroundColor = Color.white;
        }

        private static Vector2 Offset => _Areas.Count == 0 ? Vector2.zero : _Areas.Peek().Offset;
        private static Rect Clip => _Areas.Count == 0 ? new Rect(float.MinValue / 4, float.MinValue / 4, float.MaxValue / 2, float.MaxValue / 2) : _Areas.Peek().Clip;
        private static Rect ToScreen(Rect r)
        {
            var m = matrix; var o = Offset;
            return new Rect(m.m00 * (r.x + o.x) + m.m03, m.m11 * (r.y + o.y) + m.m13, m.m00 * r.width, m.m11 * r.height);
        }
        private static GuiControl Record(string kind, Rect r, string text)
        {
            var s = ToScreen(r);
            var c = new GuiControl { Kind = kind, Text = text ?? "", Rect = s, Clipped = !s.Overlaps(Clip) };
            _Rec?.Add(c);
            return c;
        }
        private static bool Clicked(GuiControl c)
        {
            var p = Input._Click;
            if (_ClickTaken || p == null || !c.Rect.Contains(p.Value) || !Clip.Contains(p.Value)) return false;
            _ClickTaken = true;
            return true;
        }
        private static string Typed(string kind, Rect r, string text)
        {
            // Unity sends typing to the control that has keyboard focus. This stub instead looks
            // up typed text by the control's index in this frame's record list, so adding or
            // removing a recorded control ahead of a field changes which field gets the host's
            // text.
            int index = _Rec?.Count ?? -1;
            if (Input._Typed.TryGetValue(index, out var typed)) text = typed;
            Record(kind, r, text);
            return text;
        }

        public static void Label(Rect position, string text, GUIStyle style) => Record("Label", position, text);
        public static void Label(Rect position, Texture image, GUIStyle style) => Record("Label", position, image?.name);
        public static void Box(Rect position, string text, GUIStyle style) => Record("Box", position, text);
        public static bool Button(Rect position, string text, GUIStyle style) => Clicked(Record("Button", position, text));
        public static bool Button(Rect position, Texture image, GUIStyle style) => Clicked(Record("Button", position, image?.name));
        public static void DrawTexture(Rect position, Texture image) => Record("Texture", position, image?.name);
        public static string TextField(Rect position, string text, GUIStyle style) => Typed("TextField", position, text);
        public static string PasswordField(Rect position, string password, char maskChar, GUIStyle style) => Typed("PasswordField", position, password);
        public static string TextArea(Rect position, string text, GUIStyle style) => Typed("TextArea", position, text);

        /// <summary>Records the window, then runs func with the window's origin as offset and its rect as clip.</summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
        {
            Record("Window", clientRect, text);
            Push(clientRect, clientRect.position);
            try { func(id); } finally { _Areas.Pop(); }
            return clientRect;
        }

        /// <summary>Content is shifted by -scrollPosition and clipped to position; the scroll position is returned unchanged.</summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar)
        {
            Push(position, position.position - scrollPosition);
            return scrollPosition;
        }
        public static void EndScrollView() { if (_Areas.Count > 0) _Areas.Pop(); }

        private static void Push(Rect area, Vector2 innerOffset)
        {
            var screen = ToScreen(area); var clip = Clip;
            float x0 = Math.Max(screen.xMin, clip.xMin), y0 = Math.Max(screen.yMin, clip.yMin);
            float x1 = Math.Min(screen.xMax, clip.xMax), y1 = Math.Min(screen.yMax, clip.yMax);
            _Areas.Push((Offset + innerOffset, new Rect(x0, y0, Math.Max(0, x1 - x0), Math.Max(0, y1 - y0))));
        }
    }
}
