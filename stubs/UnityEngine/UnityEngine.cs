// Stand-in for the Unity engine's API: only the types and members that the mods call, with the few
// hooks (marked "host") that the example uses to run frames, hold keys and click GUI buttons.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component
    {
        // No game objects here: each component is its own only component.
        public T GetComponent<T>() => this is T found ? found : default;
    }

    public class MonoBehaviour : Component
    {
        public bool enabled = true;
        private readonly List<KeyValuePair<IEnumerator, float>> routines = new List<KeyValuePair<IEnumerator, float>>();

        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext()) routines.Add(new KeyValuePair<IEnumerator, float>(routine, (routine.Current as WaitForSeconds)?.seconds ?? 0f));
        }

        // host: moves each waiting coroutine on by this frame's Time.deltaTime.
        public void StepCoroutines()
        {
            var waiting = routines.ToArray();
            routines.Clear();
            foreach (var entry in waiting)
            {
                float left = entry.Value - Time.deltaTime;
                if (left > 0f) routines.Add(new KeyValuePair<IEnumerator, float>(entry.Key, left));
                else StartCoroutine(entry.Key);
            }
        }
    }

    public class WaitForSeconds
    {
        public readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public enum LogType { Error, Warning, Log }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        internal static void Log(object message, LogType type)
        {
            Console.WriteLine("[log] " + message);
            logMessageReceived?.Invoke(message?.ToString(), "", type);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Application.Log(message, LogType.Log);
        public static void LogError(object message) => Application.Log(message, LogType.Error);
    }

    public static class Mathf
    {
        /// <summary>
        /// Near zero this counts any difference under 1e-6 as equal, whereas Unity's tolerance
        /// there falls to a few float epsilons.
        /// </summary>
        public static bool Approximately(float a, float b) => Math.Abs(a - b) < 1e-6f * Math.Max(1f, Math.Max(Math.Abs(a), Math.Abs(b)));
    }

    public static class Random
    {
        private static readonly System.Random generator = new System.Random();
        public static int Range(int min, int max) => generator.Next(min, max);
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public enum KeyCode { F4 }

    public static class Input
    {
        // host: the keys that went down this frame.
        public static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1f; }
        public static Color red => new Color(1f, 0f, 0f);
        public static Color green => new Color(0f, 1f, 0f);
        public static Color cyan => new Color(0f, 1f, 1f);
        public static Color white => new Color(1f, 1f, 1f);
    }

    public class Texture { }
    public class Texture2D : Texture { }

    public class GUIStyle { }
    public class GUISkin { public GUIStyle box = new GUIStyle(); }
    public class GUILayoutOption { }

    public static class GUI
    {
        public delegate void WindowFunction(int id);
        public static GUISkin skin = new GUISkin();
        public static Color color = Color.white;
        public static Color backgroundColor = Color.white;
        /// <summary>
        /// Empty here, whereas Unity lets the user drag the window.
        /// </summary>
        public static void DragWindow() { }
    }

    public static class GUILayout
    {
        // host: what the windows drew this frame, and the button text clicked in it.
        public static readonly List<string> drawn = new List<string>();
        public static string clicked;

        public static Rect Window(int id, Rect rect, GUI.WindowFunction draw, string text, params GUILayoutOption[] options)
        {
            drawn.Add("== " + text + " ==");
            draw(id);
            return rect;
        }

        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void Space(float pixels) { }
        public static void Label(string text, params GUILayoutOption[] options) => drawn.Add(text);

        /// <summary>
        /// Reports a press only when the text equals the host's clicked text, and then only for the
        /// first such button in the frame, whereas in Unity the user's click decides.
        /// </summary>
        public static bool Button(string text, params GUILayoutOption[] options)
        {
            drawn.Add("[" + text + "]");
            if (text != clicked) return false;
            clicked = null;
            return true;
        }

        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption();
    }
}
