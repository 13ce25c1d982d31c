// Stand-in for the Unity engine (IMGUI: GUI, GUILayout; AndroidJavaClass, AndroidJavaObject): IMGUI draws nothing;
// the Android classes throw as they do off Android.
using System;

namespace UnityEngine
{
    public class GUIStyle { }
    public class GUISkin { public GUIStyle label { get; } = new GUIStyle(); }
    public static class GUI { public static GUISkin skin { get; } = new GUISkin(); }
    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginVertical(params object[] options) { }
        public static void EndVertical() { }
        public static void Label(string text, GUIStyle style) { }
        /// <summary>
        /// Always false and nothing is drawn; Unity returns true on the frame the button is
        /// clicked.
        /// </summary>
        public static bool Button(string text) => false;
        public static void Space(float pixels) { }
    }

    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) => throw new Exception("AndroidJavaObject: Android Java classes are only available on Android (" + className + ")");
        public T GetStatic<T>(string fieldName) => throw new Exception("AndroidJavaObject: only available on Android");
        public void Dispose() { }
    }
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
