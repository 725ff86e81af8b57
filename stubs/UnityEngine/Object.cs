// Stands in for Unity's engine API: UnityEngine.Object (destroyed-as-null, Instantiate, Destroy) and the script attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        internal bool m_Destroyed;
        internal string m_Name;
        readonly int m_InstanceId = System.Threading.Interlocked.Increment(ref s_NextId);

        public virtual string name { get => m_Name; set => m_Name = value; }

        static bool IsNull(Object o) => o is null || o.m_Destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object u ? this == u : o is null && m_Destroyed;
        public override int GetHashCode() => m_InstanceId;
        public override string ToString() => IsNull(this) ? "null" : $"{name} ({GetType().FullName})";

        #region Instantiate
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var r = Instantiate(original, parent, false);
            var t = r is GameObject g ? g.transform : (r as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return r;
        }
        public static Object Instantiate(Object original) => Instantiate(original, null, false);
        public static Object Instantiate(Object original, Transform parent) => Instantiate(original, parent, false);
        /// <summary>
        /// worldPositionStays is accepted but never passed on, so it has no effect in this stub;
        /// Unity uses it when parenting the clone, keeping its world position and rotation when
        /// true.
        /// </summary>
        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return Prefab.Clone(go, parent, null);
            if (original is Component c)
            {
                var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                Prefab.Clone(c.gameObject, parent, map);
                return (Object)map[c];
            }
            // Objects that are neither GameObjects nor Components are copied field by field, so
            // arrays, lists and other reference fields stay shared with the original; Unity
            // instead copies their serialized data, giving the clone its own arrays and lists.
            var copy = (Object)original.MemberwiseClone();
            copy.m_Destroyed = false;
            copy.name = original.name + "(Clone)";
            typeof(Object).GetField(nameof(m_InstanceId), BindingFlags.Instance | BindingFlags.NonPublic).SetValue(copy, System.Threading.Interlocked.Increment(ref s_NextId));
            return copy;
        }
        #endregion

        #region Destroy
        internal static readonly List<(Object obj, float time)> s_PendingDestroy = new List<(Object, float)>();
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            lock (s_PendingDestroy) s_PendingDestroy.Add((obj, Time.time + t));
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (obj == null) return;
            if (obj is GameObject go) go.DestroyNow();
            else if (obj is Transform tr) { Debug.LogError("Can't destroy Transform component of '" + tr.name + "'."); }
            else if (obj is Component c) c.DestroyNow();
            else obj.m_Destroyed = true;
        }
        internal static void FlushDestroy(bool all)
        {
            List<Object> due;
            lock (s_PendingDestroy)
            {
                due = s_PendingDestroy.Where(p => all || p.time <= Time.time).Select(p => p.obj).ToList();
                s_PendingDestroy.RemoveAll(p => all || p.time <= Time.time);
            }
            foreach (var o in due) DestroyImmediate(o);
        }
        /// <summary>
        /// Any GameObject gets the flag here, even one that has a parent; Unity applies
        /// DontDestroyOnLoad only to root GameObjects, or to components on them, and logs a warning
        /// otherwise.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target is Component c ? c.gameObject : target as GameObject;
            if (go != null) go.m_DontDestroy = true;
        }
        #endregion

        #region Find
        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);
        public static Object FindObjectOfType(Type type, bool includeInactive) => FindObjectsOfType(type, includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T), false).Cast<T>().ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);
        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            var list = new List<Object>();
            foreach (var root in EngineHost.Roots.ToArray())
            {
                if (type == typeof(GameObject) || type == typeof(Object))
                {
                    foreach (var t in root.GetComponentsInChildren<Transform>(includeInactive)) list.Add(t.gameObject);
                    if (type == typeof(GameObject)) continue;
                }
                list.AddRange(root.GetComponentsInChildren(type, includeInactive));
            }
            return list.ToArray();
        }
        #endregion
    }


    #region attributes
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeReference : Attribute { }
    public class PropertyAttribute : Attribute { public int order { get; set; } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } public ContextMenu(string itemName, bool isValidateFunction) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type t) { m_Type0 = t; }
        public RequireComponent(Type t, Type t1) { m_Type0 = t; m_Type1 = t1; }
        public RequireComponent(Type t, Type t1, Type t2) { m_Type0 = t; m_Type1 = t1; m_Type2 = t2; }
    }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } public string fileName { get; set; } public int order { get; set; } }
    public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1, AfterAssembliesLoaded = 2, BeforeSplashScreen = 3, SubsystemRegistration = 4 }
    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; set; }
        public RuntimeInitializeOnLoadMethodAttribute() { loadType = RuntimeInitializeLoadType.AfterSceneLoad; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }
    #endregion
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute { public string oldName { get; } public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; } }
}
