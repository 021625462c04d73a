/*
 * Stand-in for Unity's runtime (not Unity): values (vectors, colours, rects), Mathf, Time, Input,
 * Random, Screen, Camera, Application, Debug, sound, line and physics components, scenes and the
 * attributes the scripts carry. Nothing is drawn or heard: sounds played are listed for the host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public override string ToString() => $"({x:0.##}, {y:0.##})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public Vector3(float x, float y) : this(x, y, 0) { }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            Vector3 d = target - current;
            float distance = d.magnitude;
            if (distance <= maxDistanceDelta || distance == 0) return target;
            return current + d * (maxDistanceDelta / distance);
        }
        public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public static Quaternion identity => new Quaternion { w = 1 };
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        public static Color red => new Color(1, 0, 0);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Vector2 size => new Vector2(width, height);
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0, 1);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Abs(float f) => Math.Abs(f);
        /// <summary>
        /// Math.Clamp throws when min is above max, unlike Unity's Mathf.Clamp, which does not
        /// throw in that case.
        /// </summary>
        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive <= minInclusive ? minInclusive : random.Next(minInclusive, maxExclusive);
        /// <summary>
        /// NextDouble stays below 1, so this stub never returns maxInclusive exactly, unlike Unity,
        /// whose float Range can.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete, UpArrow, DownArrow, RightArrow, LeftArrow,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly bool[] buttonsDown = new bool[3];
        static readonly bool[] buttonsHeld = new bool[3];
        static float wheel;

        public static Vector3 mousePosition { get; set; }
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetMouseButtonDown(int button) => buttonsDown[button];
        public static bool GetMouseButton(int button) => buttonsHeld[button];
        /// <summary>
        /// Any axis other than the wheel gives 0 here, where Unity reads its configured axes, such
        /// as Horizontal, and throws for a name that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? wheel : 0f;

        /// <summary>Host: the key is down for the next frame.</summary>
        public static void PressKey(KeyCode key) => keysDown.Add(key);
        /// <summary>Host: the button goes down (and is held) for the next frame.</summary>
        public static void PressButton(int button) { buttonsDown[button] = true; buttonsHeld[button] = true; }
        /// <summary>Host: the wheel turns for the next frame (positive is up).</summary>
        public static void Scroll(float delta) => wheel = delta;

        internal static void EndFrame()
        {
            keysDown.Clear();
            for (int i = 0; i < 3; i++)
            {
                if (!buttonsDown[i]) buttonsHeld[i] = false;
                buttonsDown[i] = false;
            }
            wheel = 0;
        }

        internal static void Clear()
        {
            EndFrame();
            EndFrame();
            mousePosition = Vector3.zero;
        }
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen { get; set; }

        /// <summary>
        /// The new size applies at once in this stub, while Unity applies a resolution change when
        /// the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode mode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = mode != FullScreenMode.Windowed;
        }
    }

    /// <summary>Screen and world coordinates are the same here: a pixel is a unit.</summary>
    public class Camera : Behaviour
    {
        public Rect rect = new Rect(0, 0, 1, 1);

        /// <summary>
        /// Takes the first Camera on an active root object and ignores tags and children, where
        /// Unity looks for an enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main =>
            Engine.Roots().Where(r => r.activeInHierarchy).Select(r => r.GetComponent<Camera>()).FirstOrDefault(c => c != null);

        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        /// <summary>
        /// A fixed value here, where Unity returns the project's version setting.
        /// </summary>
        public static string version => "1.0";

        /// <summary>The Assets folder beside the program.</summary>
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Assets");

        /// <summary>A per-user folder under XDG_CONFIG_HOME (or HOME/.config).</summary>
        public static string persistentDataPath
        {
            get
            {
                string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
                if (string.IsNullOrEmpty(config))
                    config = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? Path.GetTempPath(), ".config");
                // The last folder is always Program here, where Unity uses the company and product
                // names.
                return Path.Combine(config, "unity3d", "Program");
            }
        }

        internal static void Log(string message, LogType type)
        {
            Console.WriteLine((type == LogType.Log ? "" : type + ": ") + message);
            // The stack trace passed on is always empty here, unlike Unity's.
            logMessageReceived?.Invoke(message, "", type);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Application.Log(message?.ToString() ?? "Null", LogType.Log);
        public static void LogWarning(object message) => Application.Log(message?.ToString() ?? "Null", LogType.Warning);
        public static void LogError(object message) => Application.Log(message?.ToString() ?? "Null", LogType.Error);
    }

    public class Sprite : Object { }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public float volume = 1;
        public AudioClip clip;
        public void Play()
        {
            if (clip != null) Engine.SoundsPlayed.Add($"BGM {clip.name} (volume {volume:0.##})");
        }
        /// <summary>
        /// Does nothing here, so a sound already listed stays listed.
        /// </summary>
        public void Stop() { }
        public void PlayOneShot(AudioClip clip) => Engine.SoundsPlayed.Add($"SE {clip.name} (volume {volume:0.##})");
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always makes a shader, where Unity returns null for a name it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; }
    }

    public class LineRenderer : Behaviour
    {
        public float startWidth, endWidth;
        public Material material;
        public Color startColor, endColor;
        public Vector3[] positions = new Vector3[2];
        public void SetPositions(Vector3[] positions) => this.positions = positions.ToArray();
    }

    /// <summary>No physics here: a force only moves the body by its size once.</summary>
    public class Rigidbody2D : Behaviour
    {
        public void AddForce(Vector2 force) => transform.position += (Vector3)(force * 0.01f);
    }

    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }
    public class ExecuteAlways : Attribute { }
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    public class AsyncOperation
    {
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static string active = "";
        static (string scene, AsyncOperation operation)? loading;

        public static Scene GetActiveScene() => new Scene { name = active };

        /// <summary>Loads a scene at once (the host's first scene).</summary>
        public static void LoadScene(string sceneName)
        {
            // The scene changes before this call returns, unlike Unity, which finishes a LoadScene
            // in the next frame.
            Engine.UnloadScene();
            active = sceneName;
            Layout.LoadScene(sceneName);
            Engine.ProcessDestroys();
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var operation = new AsyncOperation();
            loading = (sceneName, operation);
            return operation;
        }

        /// <summary>End of a frame: the load goes on to 0.9, then waits for allowSceneActivation.</summary>
        internal static void Advance()
        {
            if (loading == null) return;
            var (scene, operation) = loading.Value;
            if (operation.progress < 0.9f)
            {
                operation.progress = Math.Min(0.9f, operation.progress + 0.3f);
                return;
            }
            if (!operation.allowSceneActivation) return;
            loading = null;
            LoadScene(scene);
            operation.progress = 1;
            operation.isDone = true;
        }

        internal static void Clear()
        {
            loading = null;
            active = "";
        }
    }
}

namespace Unity.Mathematics
{
    public static class math
    {
        public static float max(float x, float y) => Math.Max(x, y);
    }
}
