// Stand-in for UnityEngine.Events (UnityEvent, UnityAction): runtime listeners, and the persistent calls a view
// sets in its inspector (target component, method name, one optional argument), invoked before them as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract class UnityEventBase
    {
        // 執行期監聽者不隨 Instantiate 複製（同 Unity）
        [NonSerialized] private List<Delegate> _calls;
        protected List<Delegate> Calls => _calls ??= new List<Delegate>();

        protected void Add(Delegate d) { if (d != null) Calls.Add(d); }
        protected void Remove(Delegate d) { Calls.Remove(d); }
        public void RemoveAllListeners() => Calls.Clear();
        // 呼叫時複製一份，監聽者在呼叫中增減不影響這一輪
        protected Delegate[] Snapshot() => Calls.ToArray();

        // 面板上設定的呼叫（prefab 的 m_PersistentCalls）
        [SerializeField] private PersistentCall[] m_PersistentCalls;

        protected void InvokePersistent()
        {
            if (m_PersistentCalls == null) return;
            foreach (var call in m_PersistentCalls) call?.Invoke();
        }
    }

    [Serializable]
    public class PersistentCall
    {
        public Object m_Target;
        public string m_MethodName;
        public string m_Argument;

        // 目標為節點時找第一個有此方法的元件；引數依參數型別轉換
        internal void Invoke()
        {
            // A GameObject target here only searches its components, so a call stored on the
            // GameObject itself, such as SetActive, logs an error instead of running, unlike
            // Unity, which calls it.
            var targets = m_Target is GameObject go ? (IEnumerable<object>)go.GetComponents<Component>() : new object[] { m_Target };
            foreach (var t in targets)
            {
                if (t == null) continue;
                var m = t.GetType().GetMethod(m_MethodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                if (m == null) continue;
                var ps = m.GetParameters();
                m.Invoke(t, ps.Length == 0 ? null : new[] { System.Convert.ChangeType(m_Argument, ps[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture) });
                return;
            }
            Debug.LogError($"UnityEvent: no method {m_MethodName} on {m_Target?.name}");
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { InvokePersistent(); foreach (var d in Snapshot()) ((UnityAction)d)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        /// <summary>
        /// The generic events skip persistent calls in this stub, unlike Unity, which also runs
        /// inspector-set calls for UnityEvent with arguments.
        /// </summary>
        public void Invoke(T0 arg0) { foreach (var d in Snapshot()) ((UnityAction<T0>)d)(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1) { foreach (var d in Snapshot()) ((UnityAction<T0, T1>)d)(arg0, arg1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (var d in Snapshot()) ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2); }
    }
}
