// Stand-in for UnityEngine IMGUI (GUI, GUILayout, GUIStyle, GUISkin) and Gizmos: settings held, nothing is drawn; a button
// the host clicks (GUILayout.Click) answers true once.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            name = other.name;
            alignment = other.alignment;
        }

        public string name { get; set; } = "";

        public TextAnchor alignment { get; set; }
    }

    public sealed class GUISkin : Object
    {
        private Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();

        public GUIStyle GetStyle(string styleName)
        {
            if (!styles.TryGetValue(styleName, out GUIStyle style))
            {
                styles[styleName] = style = new GUIStyle { name = styleName };
            }

            return style;
        }
    }

    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();
    }

    public static class GUILayout
    {
        private static readonly HashSet<string> clicked = new HashSet<string>();

        static GUILayout()
        {
            EngineLoop.Resetting += clicked.Clear;
        }

        // Host side: the next button drawn with this label answers true, once.
        public static void Click(string text) => clicked.Add(text);

        public static bool Button(string text, GUIStyle style) => clicked.Remove(text);

        public static void Label(string text)
        {
        }

        /// <summary>
        /// Returns the text unchanged because no typing reaches it, while Unity returns the string
        /// carrying the user's edits.
        /// </summary>
        public static string TextArea(string text) => text;

        public static void Space(float pixels)
        {
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawRay(Vector3 from, Vector3 direction)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }
}
