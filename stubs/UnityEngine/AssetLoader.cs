// Stands in for Unity's engine API: asset loading (prefab JSON templates, ScriptableObject and text assets, art placeholders) and prefab copying.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class AssetLoader
    {
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, HashSet<string>> s_ArtKeys = new Dictionary<string, HashSet<string>>();
        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
        internal static IEnumerable<Object> Loaded { get { lock (s_Cache) return s_Cache.Values.ToArray(); } }

        // dir: "Addressables" or "Resources"; key: address / resource path. Null when nothing is behind the key.
        public static Object Load(string dir, string key, Type type)
        {
            if (string.IsNullOrEmpty(key)) return null;
            type ??= typeof(Object);
            var cacheKey = dir + "|" + key + "|" + type.FullName;
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(cacheKey, out var hit) && hit != null) return hit;
                var o = LoadNew(dir, key, type);
                if (o != null) s_Cache[cacheKey] = o;
                return o;
            }
        }

        static Object LoadNew(string dir, string key, Type type)
        {
            var basePath = Path.Combine(EngineHost.AssetsRoot, dir, key);
            bool any = type == typeof(Object);
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || any)
            {
                var f = basePath + ".prefab.json";
                if (File.Exists(f))
                {
                    var go = BuildPrefab(JObject.Parse(File.ReadAllText(f)), Path.GetFileName(key), dir);
                    return typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : go;
                }
                if (!any) return null;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) || any)
            {
                var f = basePath + ".asset.json";
                if (File.Exists(f))
                {
                    var j = JObject.Parse(File.ReadAllText(f));
                    var t = j["type"] != null ? FindType((string)j["type"]) ?? type : type;
                    if (t.IsAbstract || t == typeof(Object)) return null;
                    var ctx = new Ctx { dir = dir };
                    return ScriptableObject.CreateInstance(t, so => { so.name = Path.GetFileName(key); SetMembers(so, j, ctx); });
                }
                // a ScriptableObject art type (Spine SkeletonDataAsset) falls through to the art check
            }
            if (type == typeof(TextAsset) || any)
            {
                foreach (var ext in new[] { ".txt", ".json", ".bytes", ".csv", "" })
                    if (File.Exists(basePath + ext)) return new TextAsset(File.ReadAllBytes(basePath + ext)) { name = Path.GetFileName(key) };
                if (!any) return null;
            }
            // art: listed in art.txt or a file KEY.* exists
            var main = key.Contains('[') ? key.Substring(0, key.IndexOf('[')) : key;
            bool exists = ArtKeys(dir).Contains(main) || ArtKeys(dir).Contains(key)
                || (Directory.Exists(Path.GetDirectoryName(basePath)) && Directory.EnumerateFiles(Path.GetDirectoryName(basePath), Path.GetFileName(main) + ".*").Any());
            if (!exists) return null;
            var name = key.Contains('[') ? key.Substring(key.IndexOf('[') + 1).TrimEnd(']') : Path.GetFileName(key);
            return Placeholder(any ? typeof(Sprite) : type, name);
        }

        static HashSet<string> ArtKeys(string dir)
        {
            if (s_ArtKeys.TryGetValue(dir, out var set)) return set;
            var f = Path.Combine(EngineHost.AssetsRoot, dir, "art.txt");
            set = File.Exists(f) ? new HashSet<string>(File.ReadAllLines(f).Select(l => l.Trim()).Where(l => l.Length > 0)) : new HashSet<string>();
            return s_ArtKeys[dir] = set;
        }

        // a blank art object carrying its name
        public static Object Placeholder(Type type, string name)
        {
            // An art asset becomes a blank object carrying only its name (a sprite gets an empty
            // 64×64 texture), not the image data Unity would load.
            if (type == typeof(Sprite))
                return new Sprite { name = name, texture = new Texture2D(64, 64) { name = name } };
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
                return ScriptableObject.CreateInstance(type, so => so.name = name);
            if (type.IsAbstract || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
            var o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }

        public static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_Types)
            {
                if (s_Types.TryGetValue(name, out var t)) return t;
                var asms = AppDomain.CurrentDomain.GetAssemblies();
                t = asms.Select(a => a.GetType(name, false)).FirstOrDefault(x => x != null);
                if (t == null)
                {
                    var all = asms.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
                        .Where(x => x.Name == name || x.FullName == name).ToList();
                    if (all.Count == 1) t = all[0];
                }
                return s_Types[name] = t;
            }
        }

        #region prefab json
        sealed class Ctx
        {
            public string dir;
            public GameObject root;
            public readonly List<Action> deferred = new List<Action>();
        }

        static GameObject BuildPrefab(JObject j, string fallbackName, string dir)
        {
            var ctx = new Ctx { dir = dir };
            Prefab.Building++;
            try
            {
                ctx.root = BuildNode(j, null, fallbackName, ctx);
                foreach (var a in ctx.deferred) a();
            }
            finally { Prefab.Building--; }
            return ctx.root;
        }

        static GameObject BuildNode(JObject j, Transform parent, string fallbackName, Ctx ctx)
        {
            // Every node built from prefab JSON gets a RectTransform, while in a Unity prefab an
            // object has a plain Transform unless it is a UI object.
            var go = new GameObject((string)j["name"] ?? fallbackName, typeof(RectTransform));
            go.m_ActiveSelf = (bool?)j["active"] ?? true;
            if (j["tag"] != null) go.tag = (string)j["tag"];
            if (j["layer"] != null) go.layer = (int)j["layer"];
            if (parent != null) { go.transform.m_Parent = parent; parent.m_Children.Add(go.transform); }
            var claimed = new HashSet<Component>();
            foreach (JObject cj in (j["components"] as JArray ?? new JArray()).OfType<JObject>())
            {
                var typeName = (string)cj["type"];
                var t = FindType(typeName);
                if (t == null) { Debug.LogError($"Prefab {fallbackName}: unknown component type {typeName}"); continue; }
                Component c = typeof(Transform).IsAssignableFrom(t) ? go.transform
                    : go.m_Components.FirstOrDefault(x => x.GetType() == t && !claimed.Contains(x)) ?? go.AddComponent(t);
                if (c == null) continue;
                claimed.Add(c);
                ctx.deferred.Add(() => SetMembers(c, cj, ctx));
            }
            foreach (JObject ch in (j["children"] as JArray ?? new JArray()).OfType<JObject>())
                BuildNode(ch, go.transform, "GameObject", ctx);
            return go;
        }

        static void SetMembers(object target, JObject j, Ctx ctx)
        {
            foreach (var p in j.Properties())
            {
                if (p.Name == "type") continue;
                var m = FindMember(target.GetType(), p.Name);
                if (m == null) { Debug.LogWarning($"Asset: {target.GetType().Name} has no member {p.Name}"); continue; }
                try
                {
                    if (m is FieldInfo f) f.SetValue(target, Convert(p.Value, f.FieldType, ctx, f.GetValue(target)));
                    else if (m is PropertyInfo pi) pi.SetValue(target, Convert(p.Value, pi.PropertyType, ctx, pi.CanRead ? pi.GetValue(target) : null));
                }
                catch (Exception e) { Debug.LogError($"Asset: cannot set {target.GetType().Name}.{p.Name}: {e.Message}"); }
            }
        }

        static MemberInfo FindMember(Type t, string name)
        {
            const BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var x = t; x != null && x != typeof(object); x = x.BaseType)
            {
                var f = x.GetField(name, F) ?? x.GetFields(F).FirstOrDefault(ff => ff.GetCustomAttributes<Serialization.FormerlySerializedAsAttribute>().Any(a => a.oldName == name));
                if (f != null) return f;
                var p = x.GetProperty(name, F);
                if (p != null && p.CanWrite) return p;
            }
            return null;
        }

        static object Convert(JToken v, Type t, Ctx ctx, object current)
        {
            if (v == null || v.Type == JTokenType.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            var u = Nullable.GetUnderlyingType(t);
            if (u != null) t = u;
            if (typeof(Object).IsAssignableFrom(t)) return ConvertObject((string)v, t, ctx);
            if (t == typeof(string)) return (string)v;
            if (t.IsEnum) return v.Type == JTokenType.String ? Enum.Parse(t, ((string)v).Replace('|', ','), true) : Enum.ToObject(t, (long)v);
            if (v is JArray a)
            {
                float F(int i) => i < a.Count ? (float)a[i] : 0f;
                if (t == typeof(Color)) return new Color(F(0), F(1), F(2), a.Count > 3 ? F(3) : 1f);
                if (t == typeof(Color32)) return new Color32((byte)F(0), (byte)F(1), (byte)F(2), a.Count > 3 ? (byte)F(3) : (byte)255);
                if (t == typeof(Vector2)) return new Vector2(F(0), F(1));
                if (t == typeof(Vector3)) return new Vector3(F(0), F(1), F(2));
                if (t == typeof(Vector4)) return new Vector4(F(0), F(1), F(2), F(3));
                if (t == typeof(Vector2Int)) return new Vector2Int((int)F(0), (int)F(1));
                if (t == typeof(Rect)) return new Rect(F(0), F(1), F(2), F(3));
                if (t == typeof(Quaternion)) return a.Count == 4 ? new Quaternion(F(0), F(1), F(2), F(3)) : Quaternion.Euler(F(0), F(1), F(2));
                if (t.IsArray)
                {
                    var arr = Array.CreateInstance(t.GetElementType(), a.Count);
                    for (int i = 0; i < a.Count; i++) SetLater(arr, i, a[i], t.GetElementType(), ctx);
                    return arr;
                }
                if (typeof(IList).IsAssignableFrom(t) && t.IsGenericType)
                {
                    var et = t.GetGenericArguments()[0];
                    var list = (IList)Activator.CreateInstance(t);
                    for (int i = 0; i < a.Count; i++) list.Add(et.IsValueType ? Activator.CreateInstance(et) : null);
                    for (int i = 0; i < a.Count; i++) SetLater(list, i, a[i], et, ctx);
                    return list;
                }
                if (t.GetConstructor(new[] { typeof(int), typeof(int), typeof(int), typeof(int) }) is ConstructorInfo c4 && a.Count == 4)   // RectOffset
                    return c4.Invoke(new object[] { (int)F(0), (int)F(1), (int)F(2), (int)F(3) });
            }
            if (t == typeof(Color) && v.Type == JTokenType.String && ColorUtility.TryParseHtmlString((string)v, out var col)) return col;
            if (v is JObject o && !t.IsPrimitive && !typeof(IDictionary).IsAssignableFrom(t))
            {
                var inst = current != null && !t.IsValueType ? current : (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t));
                SetMembers(inst, o, ctx);   // boxed structs are changed in place
                return inst;
            }
            return v.ToObject(t);
        }

        // elements of arrays/lists: references may point at nodes built later, so set them after the tree exists
        static void SetLater(IList list, int i, JToken v, Type et, Ctx ctx)
        {
            if (typeof(Object).IsAssignableFrom(et) && ctx.root == null) ctx.deferred.Add(() => list[i] = Convert(v, et, ctx, null));
            else list[i] = Convert(v, et, ctx, null);
        }

        static object ConvertObject(string s, Type t, Ctx ctx)
        {
            if (string.IsNullOrEmpty(s)) return null;
            if (s.StartsWith("@"))
            {
                if (ctx.root == null) { Debug.LogError("Asset: node reference " + s + " outside a prefab"); return null; }
                var path = s.Substring(1).Trim('/');
                var tr = path.Length == 0 ? ctx.root.transform : ctx.root.transform.Find(path);
                if (tr == null) { Debug.LogError($"Prefab {ctx.root.name}: no node {s}"); return null; }
                if (t == typeof(GameObject) || t == typeof(Object)) return tr.gameObject;
                var c = tr.gameObject.GetComponent(t);
                if (c == null) Debug.LogError($"Prefab {ctx.root.name}: node {s} has no {t.Name}");
                return c;
            }
            if (t == typeof(GameObject)) return Load(ctx.dir, s, t);
            if (typeof(Component).IsAssignableFrom(t) || typeof(ScriptableObject).IsAssignableFrom(t) || t == typeof(TextAsset)) return Load(ctx.dir, s, t);
            return Placeholder(t, s);
        }
        #endregion
    }

    // Prefab templates and Object.Instantiate's deep copy
    internal static class Prefab
    {
        [ThreadStatic] static int s_Building;
        internal static int Building { get => s_Building; set => s_Building = value; }
        static readonly Assembly s_Stubs = typeof(Prefab).Assembly;

        internal static GameObject Clone(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            map ??= new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy;
            var pairs = new List<(Component, Component)>();
            Building++;
            try { copy = CloneNode(src, map, pairs); }
            finally { Building--; }
            foreach (var (s, d) in pairs) CopyFields(s, d, d.GetType(), map);
            copy.m_Name = src.name + "(Clone)";
            if (parent != null)
            {
                copy.transform.m_Parent = parent;
                parent.m_Children.Add(copy.transform);
                copy.SetInScene(parent.gameObject.m_InScene);
            }
            else
            {
                copy.SetInScene(true);
                EngineHost.AddRoot(copy);
            }
            copy.SyncTree();
            parent?.gameObject.Notify("OnTransformChildrenChanged");
            return copy;
        }

        static GameObject CloneNode(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            bool rect = src.transform is RectTransform;
            var go = new GameObject(src.name, rect ? new[] { typeof(RectTransform) } : Type.EmptyTypes)
            { m_ActiveSelf = src.m_ActiveSelf, tag = src.tag, layer = src.layer };
            var st = src.transform; var dt = go.transform;
            dt.m_LocalPosition = st.m_LocalPosition; dt.m_LocalRotation = st.m_LocalRotation; dt.m_LocalScale = st.m_LocalScale;
            if (st is RectTransform sr && dt is RectTransform dr) { dr.anchorMin = sr.anchorMin; dr.anchorMax = sr.anchorMax; dr.pivot = sr.pivot; dr.sizeDelta = sr.sizeDelta; }
            map[src] = go; map[st] = dt;
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var d = (Component)Activator.CreateInstance(c.GetType(), true);
                d.m_GameObject = go;
                go.m_Components.Add(d);
                map[c] = d;
                pairs.Add((c, d));
            }
            foreach (var ch in st.m_Children)
            {
                var cg = CloneNode(ch.gameObject, map, pairs);
                cg.transform.m_Parent = dt;
                dt.m_Children.Add(cg.transform);
            }
            return go;
        }

        // serialized fields (all fields of the stand-ins' own types), references into the copied hierarchy remapped
        static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map)
        {
            const BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(MonoBehaviour) || t == typeof(Component) || t == typeof(Object)) continue;
                foreach (var f in t.GetFields(F))
                {
                    if (f.IsInitOnly || f.IsLiteral) continue;
                    bool stub = t.Assembly == s_Stubs;
                    bool serialized = (f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute))) || f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(SerializeReference));
                    if (!stub && !serialized) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            // A null reference to a plain serializable class stays null here, while Unity's
            // serializer, without SerializeReference, fills such a field with a new instance.
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var r) ? r : o;
            var t = v.GetType();
            if (t.IsValueType || v is string || v is Type) return v;
            if (v is Delegate) return null;
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
                return na;
            }
            bool cloneable = t.Assembly == s_Stubs || t.IsDefined(typeof(SerializableAttribute), false);
            // Unity does not serialize Dictionary or HashSet, so after Unity's Instantiate such a
            // field keeps what the constructor gives it; this code copies it into a new collection
            // instead.
            if (t.IsGenericType && t.Namespace == "System.Collections.Generic" && t.GetConstructor(Type.EmptyTypes) != null)
            {
                // List/HashSet/Dictionary...: a new collection of copied values (runtime listeners are not copied)
                var nc = Activator.CreateInstance(t);
                map[v] = nc;
                if (v is IDictionary d) { foreach (DictionaryEntry e in d) ((IDictionary)nc)[e.Key] = CopyValue(e.Value, map); return nc; }
                var add = t.GetMethod("Add", t.GetGenericArguments());
                if (add != null)
                    foreach (var e in (IEnumerable)v)
                        if (!(e is Delegate)) add.Invoke(nc, new[] { CopyValue(e, map) });
                return nc;
            }
            if (!cloneable || t.Namespace?.StartsWith("System") == true || t.Namespace?.StartsWith("Newtonsoft") == true) return v;
            var n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            // The map makes two fields that shared one plain serializable object share one copy,
            // while Unity, without SerializeReference, gives each field its own copy.
            map[v] = n;
            for (var x = t; x != null && x != typeof(object); x = x.BaseType)
                foreach (var f in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute))) f.SetValue(n, CopyValue(f.GetValue(v), map));
            return n;
        }
    }
}
