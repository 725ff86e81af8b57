// Stands in for Unity's engine API: assets (ScriptableObject, TextAsset, art placeholders), Camera, Canvas, audio, renderers, Resources.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity asset, audio, rendering and resource types using in-memory state only. A
    /// ScriptableObject is built by reflection and filled with its serialized members before it
    /// receives Awake and OnEnable. AudioSource judges whether it is playing from unscaled time.
    /// Material keeps its properties in a dictionary. Resources forwards loads to AssetLoader and
    /// completes each async request through a callback posted to the main thread.
    /// </summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) => CreateInstance(type, null);
        // fill: sets the serialized members before Awake/OnEnable, as loading an asset does
        internal static ScriptableObject CreateInstance(Type type, Action<ScriptableObject> fill)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.m_Name = "";
            fill?.Invoke(so);
            so.Call("Awake"); so.Call("OnEnable");
            return so;
        }
        internal void Call(string name)
        {
            var m = GetType().GetMethod(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try { m?.Invoke(this, null); }
            catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public string text => Encoding.UTF8.GetString(m_Bytes);
        public byte[] bytes => m_Bytes;
        public long dataSize => m_Bytes.Length;
        public override string ToString() => text;
    }

    #region art placeholders
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, ETC2_RGBA8 = 47, ASTC_6x6 = 50 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, RGB565 = 4, ARGB4444 = 5 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 64;
        public virtual int height { get; set; } = 64;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }
    public class Texture2D : Texture
    {
        Color32[] m_Pixels;
        public TextureFormat format { get; }
        public Texture2D() { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; this.format = format; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear) : this(width, height, format, mipChain) { }
        Color32[] Px => m_Pixels ??= new Color32[Math.Max(0, width * height)];
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) Px[y * width + x] = c; }
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
    }
    public class RenderTexture : Texture
    {
        bool m_Created;
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }
        public int antiAliasing { get; set; } = 1;
        public static RenderTexture active { get; set; }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; this.depth = depth; this.format = format; }
        public bool Create() { m_Created = true; return true; }
        public bool IsCreated() => m_Created;
        public void Release() { m_Created = false; }
    }
    public sealed class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
        public Rect rect { get; internal set; } = new Rect(0, 0, 64, 64);
        public Vector2 pivot { get; internal set; } = new Vector2(32, 32);
        public Vector4 border { get; internal set; }
        public float pixelsPerUnit { get; internal set; } = 100f;
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
        /// <summary>
        /// Always the four unit-square corners, unlike Unity, whose uv follows the sprite's mesh
        /// and texture rect.
        /// </summary>
        public Vector2[] uv => new[] { Vector2.zero, Vector2.up, Vector2.one, Vector2.right };
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border, name = texture != null ? texture.name : "" };
    }
    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public Material material { get; set; }
        public int fontSize => 16;
    }
    public sealed class Shader : Object
    {
        /// <summary>
        /// Always returns a new Shader with the given name, unlike Unity, which returns null when
        /// no shader of that name exists.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }
    public class Material : Object
    {
        readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
        public Material() { }
        public Material(Shader shader) { this.shader = shader; name = shader?.name; }
        public Material(Material source) { shader = source.shader; name = source.name; mainTexture = source.mainTexture; color = source.color; foreach (var kv in source.m_Props) m_Props[kv.Key] = kv.Value; }
        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get; set; }
        /// <summary>
        /// Both overloads answer true for any property, unlike Unity, which returns false when the
        /// material's shader lacks it.
        /// </summary>
        public bool HasProperty(string n) => true;
        public bool HasProperty(int id) => true;
        public void SetFloat(string n, float v) => m_Props[n] = v;
        public void SetFloat(int id, float v) => m_Props[id.ToString()] = v;
        public float GetFloat(string n) => m_Props.TryGetValue(n, out var v) && v is float f ? f : 0f;
        public float GetFloat(int id) => GetFloat(id.ToString());
        public void SetInt(string n, int v) => m_Props[n] = (float)v;
        public int GetInt(string n) => (int)GetFloat(n);
        public void SetColor(string n, Color v) => m_Props[n] = v;
        public void SetColor(int id, Color v) => m_Props[id.ToString()] = v;
        public Color GetColor(string n) => m_Props.TryGetValue(n, out var v) && v is Color c ? c : Color.white;
        public Color GetColor(int id) => GetColor(id.ToString());
        public void SetVector(string n, Vector4 v) => m_Props[n] = v;
        public void SetVector(int id, Vector4 v) => m_Props[id.ToString()] = v;
        public void SetTexture(string n, Texture t) => m_Props[n] = t;
        public void SetTexture(int id, Texture t) => m_Props[id.ToString()] = t;
        public Texture GetTexture(string n) => m_Props.TryGetValue(n, out var v) ? v as Texture : null;
    }
    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = Array.Empty<Vector3>();
        public int[] triangles { get; set; } = Array.Empty<int>();
        public Color32[] colors32 { get; set; } = Array.Empty<Color32>();
        public Vector2[] uv { get; set; } = Array.Empty<Vector2>();
        public Bounds bounds { get; set; }
        public void Clear() { vertices = Array.Empty<Vector3>(); triangles = Array.Empty<int>(); colors32 = Array.Empty<Color32>(); uv = Array.Empty<Vector2>(); }
    }
    public sealed class AudioClip : Object
    {
        public float length { get; set; } = 1f;
        public int frequency { get; set; } = 44100;
        public int channels { get; set; } = 2;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip { name = name, channels = channels, frequency = frequency, length = (float)lengthSamples / frequency };
    }
    #endregion

    #region audio
    public class AudioSource : Behaviour
    {
        float m_StartTime;
        bool m_Playing, m_Paused;
        AudioClip m_Shot;   // a one-shot plays this clip and leaves clip as it is
        public AudioClip clip { get; set; }
        internal AudioClip playingClip => m_Shot ?? clip;
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        // "plays" for the clip's length of game time unless looping
        public bool isPlaying => m_Playing && !m_Paused && isActiveAndEnabled && (loop && m_Shot == null || playingClip == null || Time.unscaledTime - m_StartTime < playingClip.length);
        public float time { get => m_Playing ? Time.unscaledTime - m_StartTime : 0f; set => m_StartTime = Time.unscaledTime - value; }
        public void Play()
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            if (clip == null) return;
            m_Shot = null; m_Playing = true; m_Paused = false; m_StartTime = Time.unscaledTime;
        }
        /// <summary>
        /// The delay is ignored and playback starts at once, unlike Unity, which waits the given
        /// number of samples.
        /// </summary>
        public void Play(ulong delay) => Play();
        public void PlayOneShot(AudioClip c)
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            if (c == null) return;
            m_Shot = c; m_Playing = true; m_Paused = false; m_StartTime = Time.unscaledTime;
        }
        public void Stop() { m_Shot = null; m_Playing = false; m_Paused = false; }
        public void Pause() { if (m_Playing) m_Paused = true; }
        public void UnPause() { m_Paused = false; }
    }
    #endregion

    #region rendering
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public class Camera : Behaviour
    {
        static Camera s_Main;
        public static Camera main
        {
            get
            {
                if (s_Main != null && s_Main.isActiveAndEnabled) return s_Main;
                s_Main = Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));
                return s_Main;
            }
        }
        public static Camera current => main;
        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; }
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        public float aspect => (float)pixelWidth / Math.Max(1, pixelHeight);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = Color.black;
        public int cullingMask { get; set; } = -1;
        public bool useOcclusionCulling { get; set; } = true;
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; }
        public RenderTexture targetTexture { get; set; }
        /// <summary>
        /// Draws nothing, unlike Unity, which renders the camera's view.
        /// </summary>
        public void Render() { }
        /// <summary>
        /// Only shifts the point by half the screen size, with no projection or camera transform,
        /// unlike Unity. ScreenToWorldPoint undoes the same shift.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 p) => new Vector3(p.x + Screen.width / 2f, p.y + Screen.height / 2f, p.z);
        public Vector3 ScreenToWorldPoint(Vector3 p) => new Vector3(p.x - Screen.width / 2f, p.y - Screen.height / 2f, p.z);
    }

    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();
        public static event WillRenderCanvases willRenderCanvases;
        public static event WillRenderCanvases preWillRenderCanvases;
        internal static void RaiseWillRender()
        {
            preWillRenderCanvases?.Invoke();
            if (willRenderCanvases == null) return;
            foreach (WillRenderCanvases h in willRenderCanvases.GetInvocationList())
            {
                try { h(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
        public static void ForceUpdateCanvases() { RaiseWillRender(); UI.Graphic.PerformUpdate(); }   // layout, then dirty graphics
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool overrideSorting { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public Canvas rootCanvas
        {
            get
            {
                Canvas r = this;
                for (var t = transform.parent; t != null; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c != null) r = c; }
                return r;
            }
        }
        /// <summary>
        /// Always the full screen, whatever the render mode, unlike Unity, where it depends on the
        /// canvas's mode and camera.
        /// </summary>
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; }
        public Material[] materials { get; set; } = Array.Empty<Material>();
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        /// <summary>
        /// A unit cube at the transform's position, unlike Unity, which computes bounds from the
        /// rendered geometry.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.one);
    }
    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; } = Vector2.one;
    }

    public static class Graphics
    {
        /// <summary>
        /// Both overloads copy nothing, unlike Unity, which draws the source into the destination.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public sealed class Animation : Behaviour
    {
        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }
        bool m_Playing;
        public bool isPlaying => m_Playing;
        public bool Play() { m_Playing = clip != null; return m_Playing; }
        /// <summary>
        /// Reports playing and returns true for any name, unlike Unity, which returns false when no
        /// clip by that name exists.
        /// </summary>
        public bool Play(string animation) { m_Playing = true; return true; }
        public void Stop() { m_Playing = false; }
        public void Stop(string name) { m_Playing = false; }
        public bool IsPlaying(string name) => m_Playing;
    }
    public sealed class AnimationClip : Object { public float length { get; set; } = 1f; public bool legacy { get; set; } }
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
    #endregion

    #region resources
    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset => m_Asset;
    }

    public static class Resources
    {
        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type systemTypeInstance) => AssetLoader.Load("Resources", path, systemTypeInstance);
        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var r = new ResourceRequest { m_Asset = Load(path, type) };
            EngineHost.MainThreadContext.Post(_ => r.Complete(), null);   // done on a later frame
            return r;
        }
        public static T GetBuiltinResource<T>(string path) where T : Object => (T)GetBuiltinResource(typeof(T), path);
        /// <summary>
        /// Creates a fresh object on each call, named after the path's file name, unlike Unity,
        /// which returns an existing built-in asset.
        /// </summary>
        public static Object GetBuiltinResource(Type type, string path)
        {
            var o = (Object)Activator.CreateInstance(type, true);
            o.name = System.IO.Path.GetFileNameWithoutExtension(path);
            return o;
        }
        // live objects of a type, scene and loaded templates alike (the stand-in only sees scene objects and loaded assets)
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfTypeAll(Type type) => Object.FindObjectsOfType(type, true).Concat(AssetLoader.Loaded.Where(type.IsInstanceOfType)).Distinct().ToArray();
    }
    #endregion
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_Values = new Dictionary<string, float>();
        /// <summary>
        /// Accepts any name and returns true, unlike Unity, which returns false for a parameter the
        /// mixer does not expose. GetFloat finds only values set here.
        /// </summary>
        public bool SetFloat(string name, float value) { m_Values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => m_Values.TryGetValue(name, out value);
    }
}
