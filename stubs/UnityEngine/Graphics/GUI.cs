// Stand-in for the Unity engine's immediate-mode GUI (UnityEngine: GUI, GUILayout, GUIStyle, GUIStyleState, GUISkin,
// GUIContent, Event): nothing is drawn. The player loop runs one IMGUI pass a frame (OnGUI); the labels' and boxes'
// text of the last pass can be read (GUI.Drawn). For the next pass a host may press a button by its text
// (GUI.Press) and type into the text field that has the keyboard focus (GUI.focusedControl, GUI.Type), and set the
// event that OnGUI reads.
using System.Collections.Generic;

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

        public string text { get; set; } = string.Empty;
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

        private static readonly List<string> presses = new List<string>();
        private static readonly List<string> pressed = new List<string>();
        private static string typing;
        private static string typed;
        private static string nextControlName;

        /// <summary>Stand-in only: the text that labels and boxes drew in the last pass, in order.</summary>
        public static readonly List<string> Drawn = new List<string>();

        /// <summary>Stand-in only: the button with this text answers true once in the next pass.</summary>
        public static void Press(string text) { presses.Add(text); }

        /// <summary>Stand-in only: the text is typed over the focused text field's content in the next pass.</summary>
        public static void Type(string text) { typing = text; }

        public static void Label(Rect position, string text) { Draw(text); }

        public static void Label(Rect position, string text, GUIStyle style) { Draw(text); }

        public static void Box(Rect position, GUIContent content) { Draw(content.text); }

        public static bool Button(Rect position, string text)
        {
            nextControlName = null;
            return pressed.Remove(text);
        }

        public static string TextField(Rect position, string text)
        {
            if (typed != null && nextControlName != null && nextControlName == focusedControl)
            {
                text = typed;
                typed = null;
            }

            nextControlName = null;
            return text;
        }

        public static bool Toggle(Rect position, bool value, string text) { return value; }

        public static void SetNextControlName(string name) { nextControlName = name; }

        /// <summary>Stand-in only: the name of the control that has the keyboard focus; none unless the host sets one.</summary>
        public static string focusedControl { get; set; } = string.Empty;

        public static string GetNameOfFocusedControl() { return focusedControl; }

        internal static void Draw(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                Drawn.Add(text);
            }
        }

        /// <summary>Starts a pass: the presses and typing asked for take effect, and nothing is drawn yet.</summary>
        internal static void BeginPass()
        {
            pressed.Clear();
            pressed.AddRange(presses);
            presses.Clear();
            typed = typing;
            typing = null;
            nextControlName = null;
            Drawn.Clear();
        }

        internal static void Reset()
        {
            presses.Clear();
            typing = null;
            BeginPass();
            focusedControl = string.Empty;
            Event.current = new Event();
        }
    }

    public static partial class GUILayout
    {
        public static void BeginArea(Rect screenRect, GUIStyle style) { }

        public static void EndArea() { }

        public static Vector2 BeginScrollView(Vector2 scrollPosition) { return scrollPosition; }

        public static void EndScrollView() { }

        public static void Label(string text) { GUI.Draw(text); }
    }
}
