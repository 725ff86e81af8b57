// Stands in for Unity's engine API: the player loop (boot, frame order, main-thread context, scene roots).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        sealed class MainContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback cb, object state)> m_Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) => m_Queue.Enqueue((d, state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread) { d(state); return; }
                using var done = new ManualResetEventSlim();
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
            public override SynchronizationContext CreateCopy() => this;
            public void Drain()
            {
                // work posted while draining runs next drain (so a Yield resumes on a later frame)
                int n = m_Queue.Count;
                for (int i = 0; i < n && m_Queue.TryDequeue(out var w); i++)
                {
                    try { w.cb(w.state); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }

        static readonly MainContext s_Context = new MainContext();
        static int s_MainThreadId = -1;
        static readonly List<GameObject> s_Roots = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static Assembly s_Game;

        public static string AssetsRoot { get; set; } = Path.Combine(AppContext.BaseDirectory, "assets");
        public static SynchronizationContext MainThreadContext => s_Context;
        public static bool IsMainThread => s_MainThreadId < 0 || Environment.CurrentManagedThreadId == s_MainThreadId;
        public static IReadOnlyList<GameObject> Roots => s_Roots;
        public static event Action Update;
        public static event Action BeforeRender;   // after Canvas.willRenderCanvases: dirty graphics rebuild here

        public static void Boot(Assembly game)
        {
            s_MainThreadId = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(s_Context);
            if (s_Game == game) return;
            s_Game = game;
            var methods = new[] { game, typeof(EngineHost).Assembly }.Distinct()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.a != null).ToList();
            // SubsystemRegistration, AfterAssembliesLoaded, BeforeSplashScreen, BeforeSceneLoad, (scene), AfterSceneLoad
            int Rank(RuntimeInitializeLoadType t) => t switch
            {
                RuntimeInitializeLoadType.SubsystemRegistration => 0, RuntimeInitializeLoadType.AfterAssembliesLoaded => 1,
                RuntimeInitializeLoadType.BeforeSplashScreen => 2, RuntimeInitializeLoadType.BeforeSceneLoad => 3, _ => 4
            };
            bool sceneLoaded = false;
            foreach (var (m, a) in methods.OrderBy(x => Rank(x.a.loadType)))
            {
                if (!sceneLoaded && Rank(a.loadType) == 4) { sceneLoaded = true; SceneManagement.SceneManager.RaiseLoaded(); }
                try { m.Invoke(null, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
            if (!sceneLoaded) SceneManagement.SceneManager.RaiseLoaded();
        }

        /// <summary>
        /// Unlike Unity's player loop, a tick sends no FixedUpdate or OnGUI messages; each frame
        /// here is only Start, Update, coroutines, Invokes, the Update event, LateUpdate and the
        /// pre-render hooks.
        /// </summary>
        public static void Tick(float deltaTime = 1f / 60f)
        {
            s_MainThreadId = Environment.CurrentManagedThreadId;   // the main thread is the one that ticks
            if (SynchronizationContext.Current != s_Context) SynchronizationContext.SetSynchronizationContext(s_Context);
            Time.Advance(deltaTime);
            s_Context.Drain();
            var list = s_Behaviours.ToArray();
            foreach (var b in list)
                if (!b.m_Destroyed && b.m_EnabledState && !b.m_Started) { b.m_Started = true; b.CallMessage("Start"); }
            foreach (var b in list)
                if (!b.m_Destroyed && b.m_EnabledState && b.m_Started) b.CallMessage("Update");
            Coroutine.RunAll(false);
            MonoBehaviour.RunInvokes();
            Raise(Update);
            foreach (var b in s_Behaviours.ToArray())
                if (!b.m_Destroyed && b.m_EnabledState && b.m_Started) b.CallMessage("LateUpdate");
            s_Context.Drain();
            Canvas.RaiseWillRender();
            Raise(BeforeRender);
            Coroutine.RunAll(true);
            Object.FlushDestroy(false);
        }

        static void Raise(Action a)
        {
            if (a == null) return;
            foreach (Action h in a.GetInvocationList())
            {
                try { h(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>
        /// Frames here are fixed 1/60 s steps, not real time as in Unity: the small subtraction
        /// keeps float error from adding a frame, so 0.5 s gives ceil(30 - 0.001) = 30 frames, and
        /// 0 s is raised to the minimum of 1.
        /// </summary>
        public static void RunFor(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Ceiling(seconds * 60f - 1e-3f));
            for (int i = 0; i < frames; i++) Tick(1f / 60f);
        }

        // a message to every live behaviour (OnApplicationQuit, OnApplicationPause(bool), OnApplicationFocus(bool))
        public static void Broadcast(string message, object arg = null)
        {
            foreach (var b in s_Behaviours.ToArray())
                if (!b.m_Destroyed) b.CallMessage(message, arg);
        }

        #region registries
        internal static void AddRoot(GameObject go) { if (!s_Roots.Contains(go)) s_Roots.Add(go); }
        internal static void RemoveRoot(GameObject go) => s_Roots.Remove(go);
        internal static int RootIndex(GameObject go) => s_Roots.IndexOf(go);
        internal static void Register(MonoBehaviour b) => s_Behaviours.Add(b);
        internal static void Unregister(MonoBehaviour b) => s_Behaviours.Remove(b);
        #endregion
    }
}
