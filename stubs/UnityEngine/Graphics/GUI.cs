// Stand-in for the Unity engine's immediate-mode GUI (UnityEngine: GUI, GUILayout, GUIStyle, GUIStyleState, GUISkin,
// GUIContent, Event): plain holders; nothing is drawn, no button is ever pressed and every field keeps its input. A
// host may give a named control the keyboard focus (GUI.focusedControl) and set the event that OnGUI reads.
namespace UnityEngine
{
    public enum EventType
    {
        KeyDown = 4,
        Layout = 8
    }

    public enum FontStyle
    {
        Bold = 1
    }

    public partial class Event
    {
        /// <summary>The event being handled; the host may set it.</summary>
        public static Event current { get; set; } = new Event();

        public EventType type { get; set; } = EventType.Layout;

        public KeyCode keyCode { get; set; }
    }

    public partial class GUIContent
    {
        public static readonly GUIContent none = new GUIContent();
    }

    public partial class GUIStyleState
    {
        public Texture2D background { get; set; }

        public Color textColor { get; set; }
    }

    public partial class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();

        public int fontSize { get; set; }

        public FontStyle fontStyle { get; set; }
    }

    public partial class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = new GUIStyle();
    }

    public static partial class GUI
    {
        private static GUISkin currentSkin;

        public static Color color { get; set; } = Color.white;

        public static GUISkin skin
        {
            get { return currentSkin ? currentSkin : (currentSkin = ScriptableObject.CreateInstance<GUISkin>()); }
            set { currentSkin = value; }
        }

        public static void Label(Rect position, string text) { }

        public static void Label(Rect position, string text, GUIStyle style) { }

        public static void Box(Rect position, GUIContent content) { }

        public static bool Button(Rect position, string text) { return false; }

        public static string TextField(Rect position, string text) { return text; }

        public static bool Toggle(Rect position, bool value, string text) { return value; }

        public static void SetNextControlName(string name) { }

        /// <summary>Stand-in only: the name of the control that has the keyboard focus; none unless the host sets one.</summary>
        public static string focusedControl { get; set; } = string.Empty;

        public static string GetNameOfFocusedControl() { return focusedControl; }
    }

    public static partial class GUILayout
    {
        public static void BeginArea(Rect screenRect, GUIStyle style) { }

        public static void EndArea() { }

        public static Vector2 BeginScrollView(Vector2 scrollPosition) { return scrollPosition; }

        public static void EndScrollView() { }

        public static void Label(string text) { }
    }
}
