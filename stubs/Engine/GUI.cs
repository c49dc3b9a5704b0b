// Stand-in for Unity's immediate-mode GUI (UnityEngine.GUI, GUILayout), plain: layout calls are
// accepted, windows call their function, and labels, buttons, toggles and text fields record what
// they show in GUI.Shown. The device side (Click, Type) answers them as a player would. Written for
// this project.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        public delegate void WindowFunction(int id);

        /// <summary>The texts shown in this frame's OnGUI pass.</summary>
        public static List<string> Shown { get; private set; } = new();
        static HashSet<string> clicks = new(), clicksThisPass = new();
        static readonly Dictionary<string, string> typed = new();
        static string lastLabel;

        /// <summary>The button (or toggle) with this text answers true (flips) in the next OnGUI pass.</summary>
        public static void Click(string text) => clicks.Add(text);
        /// <summary>The text field drawn right after this label returns text from now on.</summary>
        public static void Type(string label, string text) => typed[label] = text;

        internal static void BeginPass()
        {
            Shown = new List<string>();
            clicksThisPass = clicks;
            clicks = new HashSet<string>();
            lastLabel = null;
        }
        internal static void Reset()
        {
            Shown = new List<string>();
            clicks.Clear();
            clicksThisPass.Clear();
            typed.Clear();
        }

        internal static void Label(string text)
        {
            Shown.Add(text);
            lastLabel = text;
        }
        internal static bool Button(string text)
        {
            Shown.Add(text);
            return clicksThisPass.Remove(text);
        }
        internal static string TextField(string text)
        {
            if (lastLabel != null && typed.TryGetValue(lastLabel, out var t)) text = t;
            Shown.Add(text);
            return text;
        }

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            Label(text);
            func(id);
            return clientRect;
        }
        public static void DragWindow() { }
    }

    public class GUILayoutOption { }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static void Label(string text, params GUILayoutOption[] options) => GUI.Label(text);
        public static bool Button(string text, params GUILayoutOption[] options) => GUI.Button(text);
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => GUI.Button(text) ? !value : value;
        public static string TextField(string text, params GUILayoutOption[] options) => GUI.TextField(text);
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(string style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(string style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
    }
}
