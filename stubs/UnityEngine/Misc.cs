// Stands in for Unity's engine API: scenes, profiler, Android bridge (throws off-device), IMGUI bits, RectOffset, RectTransformUtility helpers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
        public override string ToString() => $"RectOffset (l:{left} r:{right} t:{top} b:{bottom})";
    }

    // world space of the stand-in: the screen's centre is the origin, one unit a pixel
    public static class RectTransformUtility
    {
        static Vector3 ScreenToWorld(Vector2 p, Camera cam) => cam != null ? cam.ScreenToWorldPoint(p) : new Vector3(p.x - Screen.width / 2f, p.y - Screen.height / 2f, 0);
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam != null ? (Vector2)cam.WorldToScreenPoint(worldPoint) : new Vector2(worldPoint.x + Screen.width / 2f, worldPoint.y + Screen.height / 2f);
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect != null ? (Vector2)rect.InverseTransformPoint(ScreenToWorld(screenPoint, cam)) : Vector2.zero;
            return rect != null;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var p) && rect.rect.Contains(p);
    }

    #region Android (off-device: every use throws)
    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }
    public class AndroidJavaObject : IDisposable
    {
        protected static Exception OffDevice(string what) => new AndroidJavaException("java.lang.UnsatisfiedLinkError: " + what + " (no Android runtime)");
        protected AndroidJavaObject() { }
        public AndroidJavaObject(string className, params object[] args) { throw OffDevice(className); }
        public void Call(string methodName, params object[] args) => throw OffDevice(methodName);
        public T Call<T>(string methodName, params object[] args) => throw OffDevice(methodName);
        public void CallStatic(string methodName, params object[] args) => throw OffDevice(methodName);
        public T CallStatic<T>(string methodName, params object[] args) => throw OffDevice(methodName);
        public T Get<T>(string fieldName) => throw OffDevice(fieldName);
        public void Set<T>(string fieldName, T val) => throw OffDevice(fieldName);
        public T GetStatic<T>(string fieldName) => throw OffDevice(fieldName);
        public void Dispose() { }
    }
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { throw OffDevice(className); }
    }
    #endregion

    #region IMGUI (OnGUI is never drawn)
    public class GUIStyleState { public Color textColor { get; set; } = Color.black; public Texture2D background { get; set; } }
    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; richText = other.richText; wordWrap = other.wordWrap;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
        }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool richText { get; set; }
        public bool wordWrap { get; set; }
        public Font font { get; set; }
        public RectOffset padding { get; set; } = new RectOffset();
    }
    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static int depth { get; set; }
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        /// <summary>
        /// Always false in this stub, so code guarded by a button press never runs. Unity returns
        /// true on the frame the button is clicked.
        /// </summary>
        public static bool Button(Rect position, string text) => false;
        public static void Box(Rect position, string text) { }
    }
    #endregion

    public sealed class Ping
    {
        public Ping(string address) { ip = address; }
        /// <summary>
        /// The ping counts as finished at once, with time -1, so no round trip is ever measured.
        /// Unity's Ping sends a real ping to the address.
        /// </summary>
        public bool isDone => true;
        public int time => -1;
        public string ip { get; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        internal string m_Name;
        public string name => m_Name ?? SceneManager.ActiveName;
        public string path => "Assets/Scenes/" + name + ".unity";
        public bool isLoaded => true;
        public bool IsValid() => true;
        public int handle => 1;
        public int rootCount => EngineHost.Roots.Count;
        public GameObject[] GetRootGameObjects() => EngineHost.Roots.ToArray();
        public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(EngineHost.Roots); }
        /// <summary>
        /// Scenes compare by name here, and handle is fixed at 1, while Unity compares scenes by
        /// their handle.
        /// </summary>
        public bool Equals(Scene o) => name == o.name;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => name.GetHashCode();
        public static bool operator ==(Scene a, Scene b) => a.Equals(b);
        public static bool operator !=(Scene a, Scene b) => !a.Equals(b);
    }

    // one scene holding every root object; LoadScene only renames it (and raises sceneLoaded)
    public static class SceneManager
    {
        internal static string ActiveName = "Main";
        public static int sceneCount => 1;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => new Scene { m_Name = ActiveName };
        public static Scene GetSceneAt(int index) => GetActiveScene();
        internal static void RaiseLoaded() => sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
        /// <summary>
        /// The mode is ignored, and sceneLoaded always reports Single and fires before this call
        /// returns. Unity finishes a LoadScene in the next frame, and with Additive it keeps the
        /// current scene loaded.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Debug.Log("SceneManager.LoadScene " + sceneName);
            ActiveName = sceneName;
            RaiseLoaded();
        }
        /// <summary>
        /// The index only forms a name such as "Scene2" here, rather than picking a scene from the
        /// build list as Unity does.
        /// </summary>
        public static void LoadScene(int index, LoadSceneMode mode = LoadSceneMode.Single) => LoadScene("Scene" + index, mode);
    }
}

namespace UnityEngine.Profiling
{
    // memory numbers come from the managed heap
    public static class Profiler
    {
        public static bool enabled { get; set; }
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);
        public static long GetTotalReservedMemoryLong() => GC.GetGCMemoryInfo().HeapSizeBytes;
        public static long GetMonoUsedSizeLong() => GC.GetTotalMemory(false);
        public static long GetAllocatedMemoryForGraphicsDriver() => 0;
        /// <summary>
        /// Gives a fixed 1024 for anything but a texture, and four bytes per pixel for textures
        /// whatever their format or mipmaps, while Unity reports the object's actual native memory.
        /// </summary>
        public static long GetRuntimeMemorySizeLong(Object o) => o is Texture t ? (long)t.width * t.height * 4 : 1024;
    }
}

namespace UnityEngine.Rendering
{
    public static class GraphicsSettings { }
}
