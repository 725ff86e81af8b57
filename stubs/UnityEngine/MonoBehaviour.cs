// Stands in for Unity's engine API: MonoBehaviour (messages by reflection, coroutines, Invoke) and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started, m_EnabledState;
        CancellationTokenSource m_DestroyCts;
        public CancellationToken destroyCancellationToken => m_Destroyed ? new CancellationToken(true) : (m_DestroyCts ??= new CancellationTokenSource()).Token;

        #region messages
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
        // a message method by name (private ones and base classes' too), with that many parameters (-1: either)
        internal static MethodInfo FindMethod(Type type, string name, int parameters = -1)
        {
            if (parameters < 0) return FindMethod(type, name, 0) ?? FindMethod(type, name, 1);
            lock (s_Methods)
            {
                if (s_Methods.TryGetValue((type, name, parameters), out var m)) return m;
                for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == parameters && !x.IsGenericMethodDefinition);
                    if (m != null) break;
                }
                return s_Methods[(type, name, parameters)] = m;
            }
        }
        internal bool CallMessage(string name, object arg = null)
        {
            var m = arg == null ? FindMethod(GetType(), name, 0) : FindMethod(GetType(), name, 1) ?? FindMethod(GetType(), name, 0);
            if (m == null) return false;
            try
            {
                var r = m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { arg });
                if (r is IEnumerator e && m_GameObject != null && m_GameObject.activeInHierarchy) StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, this); }
            return true;
        }

        // Runs Awake/OnEnable/OnDisable as the object's active state and enabled flag change.
        internal void Sync(bool goActive)
        {
            if (m_Destroyed || m_GameObject == null || !m_GameObject.m_InScene) return;
            if (goActive && !m_Awoken)
            {
                m_Awoken = true;
                EngineHost.Register(this);
                CallMessage("Awake");
                if (m_Destroyed) return;
                goActive = m_GameObject.m_InScene && m_GameObject.activeInHierarchy;
            }
            bool want = goActive && m_Enabled && m_Awoken;
            if (want && !m_EnabledState)
            {
                m_EnabledState = true;
                CallMessage("OnEnable");
            }
            else if (!want && m_EnabledState)
            {
                m_EnabledState = false;
                CallMessage("OnDisable");
                if (!goActive) StopAllCoroutines();
            }
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            if (m_EnabledState) { m_EnabledState = false; CallMessage("OnDisable"); }
            StopAllCoroutines();
            CancelInvoke();
            if (m_Awoken) CallMessage("OnDestroy");
            try { m_DestroyCts?.Cancel(); } catch (Exception e) { Debug.LogException(e); }
            EngineHost.Unregister(this);
            base.DestroyNow();
        }

        #endregion

        #region coroutines
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_GameObject == null || !m_GameObject.activeInHierarchy || m_Destroyed)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            Coroutine.s_All.Add(c);
            c.Step();
            return c;
        }
        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var m = FindMethod(GetType(), methodName);
            return m == null ? null : StartCoroutine((IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }));
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in Coroutine.s_All.ToArray()) if (c.m_Owner == this && c.m_Root == routine) c.Stop(); }
        /// <summary>
        /// The stop is by name match: this stops every coroutine of this behaviour whose root
        /// iterator's type name contains the method name in angle brackets, so it also stops ones
        /// started from an IEnumerator, unlike Unity, where StopCoroutine(string) stops only
        /// coroutines that were started by name.
        /// </summary>
        public void StopCoroutine(string methodName) { foreach (var c in Coroutine.s_All.ToArray()) if (c.m_Owner == this && c.m_Root.GetType().Name.Contains("<" + methodName + ">")) c.Stop(); }
        public void StopAllCoroutines() { foreach (var c in Coroutine.s_All.ToArray()) if (c.m_Owner == this) c.Stop(); }
        #endregion

        #region invoke
        internal sealed class Invocation { public MonoBehaviour owner; public string method; public float time, rate; }
        internal static readonly List<Invocation> s_Invokes = new List<Invocation>();
        public void Invoke(string methodName, float time) => s_Invokes.Add(new Invocation { owner = this, method = methodName, time = Time.time + time, rate = -1 });
        public void CancelInvoke() => s_Invokes.RemoveAll(i => i.owner == this);
        public void CancelInvoke(string methodName) => s_Invokes.RemoveAll(i => i.owner == this && i.method == methodName);
        public bool IsInvoking() => s_Invokes.Any(i => i.owner == this);
        public bool IsInvoking(string methodName) => s_Invokes.Any(i => i.owner == this && i.method == methodName);
        internal static void RunInvokes()
        {
            foreach (var i in s_Invokes.ToArray())
            {
                if (!s_Invokes.Contains(i) || i.time > Time.time) continue;
                if (i.owner.m_Destroyed) { s_Invokes.Remove(i); continue; }
                if (i.rate > 0) i.time += Math.Max(i.rate, 1e-4f); else s_Invokes.Remove(i);
                if (i.owner.isActiveAndEnabled || i.rate <= 0) i.owner.CallMessage(i.method);
            }
        }
        #endregion
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_End = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_End < 0) m_End = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < m_End) return true;
                m_End = -1; return false;
            }
        }
        public override void Reset() { m_End = -1; }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> s_All = new List<Coroutine>();
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        object m_Wait;
        float m_WaitEnd;
        int m_WaitFrame;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator root) { m_Owner = owner; m_Root = root; m_Stack.Push(root); }
        internal void Stop() { m_Done = true; s_All.Remove(this); }

        internal bool Ready(bool endOfFrame)
        {
            if (m_Done) return false;
            switch (m_Wait)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds _: return !endOfFrame && Time.time >= m_WaitEnd && Time.frameCount > m_WaitFrame;
                case Coroutine c: return !endOfFrame && c.m_Done;
                case AsyncOperation op: return !endOfFrame && op.isDone;
                case CustomYieldInstruction y: return !endOfFrame && !y.keepWaiting;
                // A yielded Task holds the coroutine here until the task completes, unlike Unity,
                // which treats a Task like any other unrecognized yield value and resumes after
                // one frame.
                case System.Threading.Tasks.Task t: return !endOfFrame && t.IsCompleted;
                default: return !endOfFrame && Time.frameCount > m_WaitFrame;
            }
        }

        internal void Step()
        {
            while (!m_Done)
            {
                var top = m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, m_Owner); Stop(); return; }
                if (!moved)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0) { Stop(); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator e2 && !(y is CustomYieldInstruction)) { m_Stack.Push(e2); continue; }
                m_Wait = y;
                m_WaitFrame = Time.frameCount;
                if (y is WaitForSeconds w) m_WaitEnd = Time.time + w.m_Seconds;
                return;
            }
        }

        // one pass over the running coroutines (normal phase after Update, or end of frame)
        internal static void RunAll(bool endOfFrame)
        {
            foreach (var c in s_All.ToArray())
            {
                if (c.m_Done) continue;
                if (c.m_Owner == null || c.m_Owner.m_Destroyed) { c.Stop(); continue; }
                if (c.Ready(endOfFrame)) c.Step();
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool m_IsDone;
        Action<AsyncOperation> m_Completed;
        public bool isDone => m_IsDone;
        public virtual float progress => m_IsDone ? 1f : 0f;
        public int priority { get; set; }
        bool m_Fired;
        public event Action<AsyncOperation> completed
        {
            add { bool now; lock (this) { now = m_Fired; if (!now) m_Completed += value; } if (now) value(this); }
            remove { lock (this) m_Completed -= value; }
        }
        // isDone flips at once (any thread); the completed callbacks run on the main thread
        internal void Complete()
        {
            lock (this) { if (m_IsDone) return; m_IsDone = true; }
            if (EngineHost.IsMainThread) Fire(); else EngineHost.MainThreadContext.Post(_ => Fire(), null);
        }
        void Fire()
        {
            Action<AsyncOperation> cb;
            lock (this) { cb = m_Completed; m_Completed = null; m_Fired = true; }
            cb?.Invoke(this);
        }
    }
}
