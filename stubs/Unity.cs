// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.SceneManagement): plain C#
// objects with only the members the mod calls; IMGUI draws each control as a line of text.
namespace UnityEngine
{
    // The main thread: posted work runs after a wait; texts refuse other threads.
    public class MainThread : SynchronizationContext
    {
        static readonly System.Collections.Concurrent.ConcurrentQueue<Action> posted = new();

        public override void Post(SendOrPostCallback callback, object state)
        {
            posted.Enqueue(() => callback(state));
        }

        /// <summary>
        /// Unity runs posted work every frame; here it runs only when a wait command has slept and
        /// then drains the queue.
        /// </summary>
        public static void Run(int milliseconds)
        {
            Thread.Sleep(milliseconds);
            while (posted.TryDequeue(out Action work))
            {
                work();
            }
        }
    }

    public class Object
    {
    }

    public class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();
        public Transform transform;

        public GameObject()
        {
            // Every object here is laid out as UI, so its transform is a RectTransform.
            transform = AddComponent<RectTransform>();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class Transform : Component
    {
        public Transform parent;
    }

    public class RectTransform : Transform
    {
        public Vector3 localPosition;
        public Vector2 sizeDelta;
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
    }

    public class Font : Object
    {
    }

    /// <summary>
    /// Keeps no pixels: the size, SetPixel and Apply are ignored, unlike Unity, where a texture
    /// stores its pixels and uploads them on Apply.
    /// </summary>
    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
        }

        public void SetPixel(int x, int y, Color color)
        {
        }

        public void Apply()
        {
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Ignores the path and returns a new empty instance of the type, where Unity loads the
        /// named built-in asset.
        /// </summary>
        public static Object GetBuiltinResource(Type type, string path)
        {
            return (Object)Activator.CreateInstance(type);
        }
    }

    public enum RenderMode { ScreenSpaceOverlay }

    public enum FontStyle { Normal, Bold }

    public enum TextAnchor { MiddleCenter }

    public struct Color
    {
        /// <summary>
        /// The components are dropped, unlike Unity's Color, which keeps r, g, b and a.
        /// </summary>
        public Color(float r, float g, float b, float a)
        {
        }

        public static Color white => new Color(1, 1, 1, 1);
    }

    public struct Vector2
    {
        public Vector2(float x, float y)
        {
        }
    }

    public struct Vector3
    {
        public Vector3(float x, float y, float z)
        {
        }
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max)
        {
            return Math.Min(Math.Max(value, min), max);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080, where Unity reports the current window size.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    public class RectOffset
    {
        public int left, right;
    }

    public class GUIStyleState
    {
        public Texture2D background;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public RectOffset margin = new RectOffset();
    }

    public class GUILayoutOption
    {
    }

    public static class GUILayout
    {
        // One frame's input: the start of the label to click, and where to move the slider.
        public static string Click;
        public static float? Slide;

        public static GUILayoutOption ExpandWidth(bool expand)
        {
            return new GUILayoutOption();
        }

        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options)
        {
        }

        public static void EndVertical()
        {
        }

        public static void FlexibleSpace()
        {
        }

        public static void Label(string text, params GUILayoutOption[] options)
        {
            Console.WriteLine(text);
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            value ^= Clicked(text);
            Console.WriteLine((value ? "[x] " : "[ ] ") + text);
            return value;
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            Console.WriteLine("(" + text + ")");
            return Clicked(text);
        }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            if (Slide.HasValue)
            {
                value = Math.Clamp(Slide.Value, leftValue, rightValue);
                Slide = null;
            }
            Console.WriteLine("slider " + leftValue + ".." + rightValue + ": " + value);
            return value;
        }

        static bool Clicked(string text)
        {
            if (Click == null || !text.StartsWith(Click))
            {
                return false;
            }
            Click = null;
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        // Every text made, for the game to print.
        public static readonly List<Text> All = new List<Text>();

        public Font font;
        public FontStyle fontStyle;
        string shown;
        public string text { get => shown; set => shown = SynchronizationContext.Current is MainThread ? value : throw new InvalidOperationException(); }
        public Color color;
        public int fontSize;
        public TextAnchor alignment;

        public Text()
        {
            All.Add(this);
        }
    }

    public class CanvasScaler : Behaviour
    {
    }

    public class GraphicRaycaster : Behaviour
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        static Scene activeScene;

        public static event Action<Scene, Scene> activeSceneChanged;

        /// <summary>
        /// Fires activeSceneChanged at once, whereas Unity finishes loading the scene in the next
        /// frame.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            Scene oldScene = activeScene;
            activeScene = new Scene { name = sceneName };
            activeSceneChanged?.Invoke(oldScene, activeScene);
        }
    }
}
