// Stand-in for the Unity engine (UnityEngine and UnityEngine.UI): objects, components, simulated
// time, IMGUI labels and a frame loop that the host's part steps. Not the engine; just enough to run
// frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// This does nothing here, while Unity keeps the object alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        public readonly Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)AddComponent(typeof(Transform));
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                PlayerLoop.behaviours.Add(behaviour);
                behaviour.Call("Awake");
            }
            return component;
        }

        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();

        /// <summary>Objects have no children here, so this looks at the object itself.</summary>
        public T GetComponentInChildren<T>() => GetComponent<T>();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        public Vector3 position;
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine();
            coroutine.stack.Push(routine);
            PlayerLoop.coroutines.Add(coroutine);
            return coroutine;
        }

        internal void Call(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, Type.EmptyTypes, null)?.Invoke(this, null);
    }

    public sealed class Coroutine
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal float resumeAt;
        public bool Done => stack.Count == 0;

        /// <summary>Runs until the routine yields for this frame; false once it has finished.</summary>
        internal bool Step()
        {
            if (Time.unscaledTime < resumeAt) return true;
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                if (!top.MoveNext()) { stack.Pop(); continue; }
                if (top.Current is IEnumerator nested) { stack.Push(nested); continue; }
                if (top.Current is WaitForSecondsRealtime wait) resumeAt = Time.unscaledTime + wait.seconds;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// The host's part calls Frame once per frame: Start on new behaviours, Update, the coroutines,
    /// then OnGUI. Time is simulated, one fixed step per frame.
    /// </summary>
    public static class PlayerLoop
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

        public static void Frame()
        {
            Time.unscaledTime += Time.unscaledDeltaTime;
            var now = behaviours.ToArray();
            foreach (var b in now.Where(b => !b.started)) { b.started = true; b.Call("Start"); }
            foreach (var b in now) b.Call("Update");
            foreach (var c in coroutines.ToArray())
                if (!c.Step()) coroutines.Remove(c);
            GUI.Texts.Clear();
            foreach (var b in now) b.Call("OnGUI");
        }
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
        /// <summary>
        /// Each frame advances time by this fixed step, so 20 simulated seconds take 400 frames.
        /// Unity measures the real time between frames instead.
        /// </summary>
        public static float unscaledDeltaTime => 0.05f;
    }

    public class WaitForSecondsRealtime
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f);
    }

    public enum TextAnchor { UpperCenter, MiddleCenter }
    public enum FontStyle { Normal, Bold }

    public class GUIStyleState { public Color textColor; }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public FontStyle fontStyle;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            alignment = other.alignment;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            normal.textColor = other.normal.textColor;
        }
    }

    public class GUISkin { public GUIStyle label = new GUIStyle(); }

    public static class GUI
    {
        public static GUISkin skin = new GUISkin();
        /// <summary>The texts drawn in the last frame, in drawing order.</summary>
        public static readonly List<string> Texts = new List<string>();

        /// <summary>
        /// Only the text is recorded, and position and style are ignored. Unity draws the label on
        /// screen.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => Texts.Add(text);
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed here, while Unity reports the size of the current game window.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    /// <summary>Looks along +z from its position; one world unit is 100 pixels.</summary>
    public class Camera : Component
    {
        public static Camera main;

        public Vector3 WorldToScreenPoint(Vector3 p) =>
            new Vector3(Screen.width / 2f + (p.x - transform.position.x) * 100f,
                Screen.height / 2f + (p.y - transform.position.y) * 100f, p.z - transform.position.z);
    }
}

namespace UnityEngine.UI
{
    public class Text : Component { public string text; }

    public class Toggle : Component
    {
        /// <summary>
        /// Setting isOn here never calls onValueChanged. Unity's Toggle invokes its onValueChanged
        /// event whenever isOn changes value.
        /// </summary>
        public bool isOn;
        public Action<bool> onValueChanged;
    }
}
