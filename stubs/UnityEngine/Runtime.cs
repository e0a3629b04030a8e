// Stand-in for the Unity engine's static services (Time, Screen, Input, Application, Debug, GUI), the camera and the
// script attributes. What a screen would show is printed by Engine instead.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MultilineAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent, Type requiredComponent2)
        {
        }
    }

    public enum KeyCode
    {
        None,
        Escape,
        F9,
        Q,
        A,
        W,
        S,
        Alpha0,
        Alpha1,
        Alpha2,
        Alpha3,
        Alpha4,
        Alpha5,
        Alpha6,
        Alpha7,
        Alpha8,
        Alpha9
    }

    public enum TextAlignment
    {
        Left,
        Center,
        Right
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get { return deltaTime; } }
        /// <summary>
        /// Both smoothDeltaTime and unscaledDeltaTime give the raw last step here. Unity smooths
        /// the first over several frames and keeps the second free of timeScale.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float time { get; private set; }
        /// <summary>
        /// This is fixed at 0.02 and has no setter. In Unity, 0.02 is only the default and the
        /// value can be set.
        /// </summary>
        public static float fixedDeltaTime { get { return 0.02f; } }

        internal static void Advance(float delta)
        {
            deltaTime = delta;
            time += delta;
        }

        internal static void Reset()
        {
            deltaTime = 0;
            time = 0;
        }
    }

    public static class Screen
    {
        private static int screenWidth = 1920;
        private static int screenHeight = 1080;

        public static int width
        {
            get { return screenWidth; }
            set { screenWidth = value; }
        }

        public static int height
        {
            get { return screenHeight; }
            set { screenHeight = value; }
        }

        public static bool showCursor { get; set; }
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key)
        {
            return Engine.IsKeyDown(key);
        }
    }

    public static class Application
    {
        public static bool isEditor
        {
            // This is always false in the stub, whereas Unity reports true when running inside the
            // editor.
            get { return false; }
        }

        public static int loadedLevel
        {
            get { return Engine.LoadedLevel; }
        }

        public static void LoadLevel(string name)
        {
            Engine.RequestLoad(name);
        }

        public static void LoadLevel(int index)
        {
            Engine.RequestLoad(index);
        }

        public static void Quit()
        {
            Engine.QuitRequested = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Engine.Print("log: " + message);
        }

        public static void LogWarning(object message)
        {
            Engine.Print("warning: " + message);
        }

        public static void LogError(object message)
        {
            Engine.Print("error: " + message);
        }

        public static void LogError(object message, Object context)
        {
            LogError(message);
        }

        public static void LogException(Exception exception)
        {
            Engine.Print("error: " + exception);
        }
    }

    public class GUIContent
    {
        public GUIContent(string text)
        {
            this.text = text;
        }

        public string text { get; set; }
    }

    public class GUIStyle
    {
        public Font font { get; set; }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }

        /// <summary>
        /// A plain estimate: half the font size a character, and the font size a line.
        /// </summary>
        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = (content.text ?? string.Empty).Split('\n');
            int longest = 0;
            foreach (string line in lines)
            {
                longest = Math.Max(longest, line.Length);
            }
            return new Vector2(longest * fontSize * 0.5f, lines.Length * fontSize * 1.2f);
        }
    }

    public static class GUI
    {
        public static Matrix4x4 matrix { get; set; }

        public static Color color { get; set; }

        /// <summary>
        /// Position and style are ignored and only the text is printed. Unity draws the label
        /// inside the given rectangle.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style)
        {
            Engine.ShowLabel(text);
        }
    }

    public static class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            GUI.matrix = Matrix4x4.TRS(pivotPoint, Quaternion.Euler(0, 0, angle), Vector3.one)
                * Matrix4x4.TRS(-(Vector3)pivotPoint, Quaternion.identity, Vector3.one) * GUI.matrix;
        }
    }

    /// <summary>
    /// An orthographic camera looking down the z axis; orthographicSize is half the visible height in world units.
    /// </summary>
    public class Camera : Behaviour
    {
        private float size = 5;

        public float orthographicSize
        {
            get { return size; }
        }

        public Color backgroundColor { get; set; }

        public int cullingMask { get; set; }

        /// <summary>
        /// The first enabled camera of the scene.
        /// </summary>
        public static Camera main
        {
            // Unity returns the first enabled camera tagged MainCamera. This stub takes any
            // enabled camera, in the order FindObjectsOfType gives them.
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera.enabled)
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        private float WorldUnitsPerPixel
        {
            get { return 2 * size / Screen.height; }
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 center = transform.position;
            return new Vector3(center.x + (position.x - Screen.width / 2f) * WorldUnitsPerPixel,
                center.y + (position.y - Screen.height / 2f) * WorldUnitsPerPixel, center.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 center = transform.position;
            return new Vector3((position.x - center.x) / WorldUnitsPerPixel + Screen.width / 2f,
                (position.y - center.y) / WorldUnitsPerPixel + Screen.height / 2f, position.z - center.z);
        }
    }
}
