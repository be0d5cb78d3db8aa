// Stand-in of the Unity engine: Time and Input, whose values the host sets.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public static class Time
    {
        public const float FrameStep = 1f / 60f;
        static float s_timeScale = 1f;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale
        {
            get { return s_timeScale; }
            set { s_timeScale = value < 0f ? 0f : value; }
        }

        internal static void BeginFrame()
        {
            frameCount++;
            // Every frame advances by exactly one sixtieth of a second, unlike Unity, where
            // deltaTime is the measured length of the last frame.
            unscaledDeltaTime = FrameStep;
            deltaTime = FrameStep * s_timeScale;
            unscaledTime += unscaledDeltaTime;
            time += deltaTime;
        }
        internal static void Reset()
        {
            s_timeScale = 1f;
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0f;
            frameCount = 0;
        }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
    }

    public static class Input
    {
        static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_keysLast = new HashSet<KeyCode>(), s_keysDown = new HashSet<KeyCode>();
        static readonly bool[] s_mouse = new bool[3];
        static readonly List<Touch> s_touches = new List<Touch>();
        static string[] s_joysticks = new string[0];

        public static bool simulateMouseWithTouches { get; set; } = true;
        public static Vector3 mousePosition { get; set; }
        public static int touchCount { get { return s_touches.Count; } }
        public static Touch GetTouch(int index) { return s_touches[index]; }
        public static string[] GetJoystickNames() { return (string[])s_joysticks.Clone(); }

        /// <summary>
        /// Returns the value last set, with no smoothing, and 0 for an axis never set, unlike
        /// Unity, where keyboard axes ease in and out and an unknown axis name throws; GetButton
        /// reads the same table.
        /// </summary>
        public static float GetAxis(string axisName) { float v; return PadConnected(axisName) && s_axes.TryGetValue(axisName, out v) ? v : 0f; }
        public static bool GetButton(string buttonName) { return GetAxis(buttonName) != 0f; }
        public static bool GetKey(KeyCode key) { return s_keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_keysDown.Contains(key); }
        public static bool GetMouseButton(int button) { return s_mouse[button]; }

        // Pad n's names read "J<n>…": a pad that isn't connected gives nothing.
        static bool PadConnected(string name)
        {
            Match pad = Regex.Match(name, @"^J(\d+)");
            return !pad.Success || int.Parse(pad.Groups[1].Value) <= s_joysticks.Length;
        }

        // Host side: values hold until changed; a key is "down" in the first frame that starts with it held.
        public static void SetAxis(string name, float value) { s_axes[name] = value; }
        public static void SetKey(KeyCode key, bool held) { if (held) s_keys.Add(key); else s_keys.Remove(key); }
        public static void SetMouseButton(int button, bool held) { s_mouse[button] = held; }
        public static void SetTouches(params Touch[] touches) { s_touches.Clear(); s_touches.AddRange(touches); }
        public static void SetJoystickNames(string[] names) { s_joysticks = names == null ? new string[0] : (string[])names.Clone(); }
        public static void ReleaseAll()
        {
            s_axes.Clear();
            s_keys.Clear();
            s_touches.Clear();
            for (int i = 0; i < s_mouse.Length; i++) s_mouse[i] = false;
        }

        internal static void BeginFrame()
        {
            s_keysDown = new HashSet<KeyCode>(s_keys);
            s_keysDown.ExceptWith(s_keysLast);
            s_keysLast = new HashSet<KeyCode>(s_keys);
        }
        internal static void Reset()
        {
            ReleaseAll();
            s_keysLast.Clear();
            s_keysDown.Clear();
            s_joysticks = new string[0];
            mousePosition = Vector3.zero;
            simulateMouseWithTouches = true;
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2
    }
}
