// Stand-in for the Unity engine (Input, KeyCode, Touch): the host sets keys, mouse and touches before each frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        LeftBracket = 91, RightBracket = 93,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        LeftShift = 304, Mouse0 = 323, Mouse1 = 324
    }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly bool[] mouseHeld = new bool[3], mouseDown = new bool[3], mouseUp = new bool[3];
        static readonly List<Touch> touchList = new List<Touch>();

        public static Vector3 mousePosition { get; set; }
        public static bool mousePresent => true;
        /// <summary>
        /// Fixed values here, not read from the device as in Unity.
        /// </summary>
        public static bool touchSupported => false;
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static bool anyKey => held.Count > 0 || mouseHeld.Any(b => b);
        public static bool anyKeyDown => down.Count > 0 || mouseDown.Any(b => b);
        public static int touchCount => touchList.Count;
        public static Touch[] touches => touchList.ToArray();
        public static Touch GetTouch(int index) => touchList[index];

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetKey(string name) => GetKey(KeyFromName(name));
        public static bool GetKeyDown(string name) => GetKeyDown(KeyFromName(name));
        static KeyCode KeyFromName(string name) => name == "space" ? KeyCode.Space : name == "escape" ? KeyCode.Escape : System.Enum.TryParse(name, true, out KeyCode k) ? k : KeyCode.None;
        public static bool GetMouseButton(int button) => mouseHeld[button];
        public static bool GetMouseButtonDown(int button) => mouseDown[button];
        public static bool GetMouseButtonUp(int button) => mouseUp[button];
        public static float GetAxisRaw(string axisName) => axisName == "Horizontal"
            ? (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1f : 0f) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1f : 0f)
            : axisName == "Vertical" ? (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1f : 0f) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1f : 0f) : 0f;
        /// <summary>
        /// Same as GetAxisRaw here, jumping straight to -1, 0 or 1; Unity's GetAxis eases toward
        /// the key state using the axis sensitivity and gravity.
        /// </summary>
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);
        public static void ResetInputAxes() { held.Clear(); down.Clear(); up.Clear(); }

        // ---- set by the host ----
        public static void PressKey(KeyCode key) { if (held.Add(key)) down.Add(key); }
        public static void ReleaseKey(KeyCode key) { if (held.Remove(key)) up.Add(key); }
        public static void PressMouse(int button, Vector2 position) { mousePosition = position; if (!mouseHeld[button]) { mouseHeld[button] = true; mouseDown[button] = true; } }
        public static void ReleaseMouse(int button, Vector2 position) { mousePosition = position; if (mouseHeld[button]) { mouseHeld[button] = false; mouseUp[button] = true; } }
        public static void SetTouches(IEnumerable<Touch> list) { touchList.Clear(); touchList.AddRange(list); }
        internal static void EndFrame()
        {
            down.Clear(); up.Clear(); for (int i = 0; i < 3; i++) mouseDown[i] = mouseUp[i] = false;
            touchList.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < touchList.Count; i++) { var t = touchList[i]; t.phase = TouchPhase.Stationary; touchList[i] = t; }
        }
        internal static void Reset() { held.Clear(); EndFrame(); touchList.Clear(); for (int i = 0; i < 3; i++) mouseHeld[i] = false; mousePosition = Vector3.zero; }
    }
}
