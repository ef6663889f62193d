// Stand-in for the engine's immediate-mode GUI (UnityEngine IMGUI). Nothing is rendered: each pass
// records what it drew, labels as their text and buttons in brackets, and a click queued by a
// button's text makes that button answer true once.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static readonly List<string> Drawn = new List<string>();
        private static readonly List<string> Clicks = new List<string>();

        public static GUISkin skin { get; } = new GUISkin();
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f, 1f, 1f));

        public static void Click(string buttonText) { Clicks.Add(buttonText); }

        internal static void BeginPass() { Drawn.Clear(); }

        // A click that no button took this frame is dropped.
        internal static void EndPass() { Clicks.Clear(); }

        internal static bool TakeClick(string buttonText) { return Clicks.Remove(buttonText); }

        /// <summary>
        /// The window function runs at once and the rect comes back exactly as given, so a window
        /// here never moves; Unity returns the rect the window ends up at, which dragging can
        /// change.
        /// </summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content, GUIStyle style)
        {
            func(id);
            return clientRect;
        }
    }

    public static class GUILayout
    {
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Drawn.Add(text); }

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUI.Drawn.Add("[" + text + "]");
            return GUI.TakeClick(text);
        }

        // Layout only places what is drawn, and nothing is rendered here.
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void EndScrollView() { }

        /// <summary>
        /// The position passed in is handed straight back, so nothing ever scrolls; in Unity the
        /// returned position follows the user's scrolling.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical,
            params GUILayoutOption[] options)
        {
            return scrollPosition;
        }

        public static GUILayoutOption Width(float width) { return new GUILayoutOption { Width = width }; }
    }

    public sealed class GUILayoutOption
    {
        public float Width;
    }

    public enum FontStyle { Normal, Bold, Italic }

    public sealed class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;
    }

    public sealed class GUIStyle
    {
        public RectOffset padding = new RectOffset(0, 0, 0, 0);
        public RectOffset margin = new RectOffset(0, 0, 0, 0);
        public int fontSize;
        public FontStyle fontStyle;
        public bool wordWrap;
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyleState onNormal = new GUIStyleState();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            padding = other.padding;
            margin = other.margin;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            wordWrap = other.wordWrap;
            normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
            onNormal = new GUIStyleState { background = other.onNormal.background, textColor = other.onNormal.textColor };
        }
    }

    public sealed class GUISkin
    {
        public GUIStyle window = new GUIStyle();
        public GUIStyle label = new GUIStyle();
        public GUIStyle button = new GUIStyle();
    }

    public sealed class GUIContent
    {
        public static readonly GUIContent none = new GUIContent();
    }

    public static class GUIUtility
    {
        public static int keyboardControl { get; set; }
    }

    public enum EventType { Repaint = 7 }

    // One pass per frame, and it paints.
    public sealed class Event
    {
        public static Event current { get; } = new Event();
        public EventType type = EventType.Repaint;
    }

    public sealed class Texture2D : Object
    {
        private readonly int _width;
        private readonly Color[] _pixels;

        public Texture2D(int width, int height)
        {
            _width = width;
            _pixels = new Color[width * height];
        }

        /// <summary>
        /// Coordinates index the array directly here, with no clamping or repeating by wrap mode as
        /// Unity does for points outside the texture.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { _pixels[y * _width + x] = color; }

        // Nothing is uploaded: there is no graphics device.
        public void Apply() { }
    }
}

namespace TMPro
{
    // Stand-in for the engine's text component (TMPro): the text it shows.
    public class TMP_Text : UnityEngine.Component
    {
        public string text { get; set; }
    }
}
