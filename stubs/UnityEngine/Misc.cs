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
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = ScreenToWorld(screenPoint, cam);
            return rect != null;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var p) && rect.rect.Contains(p);
        public static Vector2 PixelAdjustPoint(Vector2 point, Transform elementTransform, Canvas canvas) => point;
        public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas) => rectTransform.rect;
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
        public void SetStatic<T>(string fieldName, T val) => throw OffDevice(fieldName);
        public IntPtr GetRawObject() => IntPtr.Zero;
        public void Dispose() { }
    }
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { throw OffDevice(className); }
    }
    public class AndroidJavaProxy
    {
        public readonly string javaInterface;
        public AndroidJavaProxy(string javaInterface) { this.javaInterface = javaInterface; }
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
        public RectOffset margin { get; set; } = new RectOffset();
        public Vector2 CalcSize(GUIContent content) => new Vector2((content?.text?.Length ?? 0) * fontSize * 0.6f, fontSize * 1.2f);
    }
    public class GUIContent
    {
        public string text { get; set; }
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
    }
    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static int depth { get; set; }
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static bool Button(Rect position, string text) => false;
        public static void Box(Rect position, string text) { }
        public static void DrawTexture(Rect position, Texture image) { }
    }
    public static class GUILayout
    {
        public static void Label(string text, params object[] options) { }
        public static bool Button(string text, params object[] options) => false;
    }
    #endregion

    public sealed class Ping
    {
        public Ping(string address) { ip = address; }
        public bool isDone => true;
        public int time => -1;
        public string ip { get; }
        public void DestroyPing() { }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) => Newtonsoft.Json.JsonConvert.SerializeObject(obj);
        public static string ToJson(object obj, bool prettyPrint) => Newtonsoft.Json.JsonConvert.SerializeObject(obj, prettyPrint ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None);
        public static T FromJson<T>(string json) => Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        public static object FromJson(string json, Type type) => Newtonsoft.Json.JsonConvert.DeserializeObject(json, type);
        public static void FromJsonOverwrite(string json, object target) => Newtonsoft.Json.JsonConvert.PopulateObject(json, target);
    }

    public class AssetBundle : Object
    {
        public static void UnloadAllAssetBundles(bool unloadAllObjects) { }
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
        public int buildIndex => 0;
        public int handle => 1;
        public int rootCount => EngineHost.Roots.Count;
        public GameObject[] GetRootGameObjects() => EngineHost.Roots.ToArray();
        public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(EngineHost.Roots); }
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
        public static int sceneCountInBuildSettings => 1;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;
        public static Scene GetActiveScene() => new Scene { m_Name = ActiveName };
        public static Scene GetSceneAt(int index) => GetActiveScene();
        public static Scene GetSceneByName(string name) => GetActiveScene();
        public static bool SetActiveScene(Scene scene) => true;
        internal static void RaiseLoaded() => sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Debug.Log("SceneManager.LoadScene " + sceneName);
            ActiveName = sceneName;
            RaiseLoaded();
        }
        public static void LoadScene(int index, LoadSceneMode mode = LoadSceneMode.Single) => LoadScene("Scene" + index, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            EngineHost.MainThreadContext.Post(_ => { LoadScene(sceneName, mode); op.Complete(); }, null);
            return op;
        }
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
        public static long GetTotalUnusedReservedMemoryLong() => Math.Max(0, GetTotalReservedMemoryLong() - GetTotalAllocatedMemoryLong());
        public static long GetMonoUsedSizeLong() => GC.GetTotalMemory(false);
        public static long GetMonoHeapSizeLong() => GC.GetGCMemoryInfo().HeapSizeBytes;
        public static long GetAllocatedMemoryForGraphicsDriver() => 0;
        public static long GetRuntimeMemorySizeLong(Object o) => o is Texture t ? (long)t.width * t.height * 4 : 1024;
        public static void BeginSample(string name) { }
        public static void BeginSample(string name, Object targetObject) { }
        public static void EndSample() { }
    }
}

namespace UnityEngine.Rendering
{
    public static class GraphicsSettings { }
}
