// Stand-in for Unity Addressables (UnityEngine.AddressableAssets): loads what assets/Addressables holds through
// the engine's AssetLoader; a key with nothing behind it fails with an InvalidKeyException, as in Unity.
// Downloads, catalogs and the dependency cache are local: nothing to download or update.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.AddressableAssets
{
    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(object key, Type type)
            : base($"No Location found for Key={key}, Type={type}")
        {
            Key = key;
            Type = type;
        }

        public object Key { get; }
        public Type Type { get; }
    }

    public enum MergeMode { None = 0, UseFirst = 0, Union, Intersection }

    public static class Addressables
    {
        const string Dir = "Addressables";
        static readonly Dictionary<GameObject, AsyncOperationHandle<GameObject>> instances = new Dictionary<GameObject, AsyncOperationHandle<GameObject>>();
        static readonly List<AsyncOperationHandle> loaded = new List<AsyncOperationHandle>();

        public static ResourceManager ResourceManager { get; } = new ResourceManager();
        public static IEnumerable<IResourceLocator> ResourceLocators { get; } = new IResourceLocator[] { new AssetsLocator() };

        internal static string KeyOf(object key) => key is IResourceLocation l ? l.PrimaryKey : key?.ToString();

        internal static Object Find(object key, Type type) => AssetLoader.Load(Dir, KeyOf(key), type);

        static AsyncOperationHandle<T> Start<T>(string name, Func<object> work, bool autoRelease = false)
            => new AsyncOperationHandle<T>(new AsyncOp(name, work) { AutoRelease = autoRelease });

        static Object Require(object key, Type type) => Find(key, type) ?? throw new InvalidKeyException(KeyOf(key), type);

        public static AsyncOperationHandle<IResourceLocator> InitializeAsync() => InitializeAsync(false);
        public static AsyncOperationHandle<IResourceLocator> InitializeAsync(bool autoReleaseHandle)
            => Start<IResourceLocator>("InitializationOperation", () => new AssetsLocator(), autoReleaseHandle);

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            var h = Start<TObject>("LoadAssetAsync " + KeyOf(key), () => Require(key, typeof(TObject)));
            loaded.Add(h);
            return h;
        }

        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(object key, Action<TObject> callback, bool releaseDependenciesOnFailure = true)
        {
            return Start<IList<TObject>>("LoadAssetsAsync " + KeyOf(key), () =>
            {
                var keys = key is IEnumerable list && !(key is string) ? list : new[] { key };
                var result = new List<TObject>();
                foreach (var k in keys)
                {
                    var asset = (TObject)(object)Require(k, typeof(TObject));
                    result.Add(asset);
                    callback?.Invoke(asset);
                }
                return result;
            });
        }

        /// <summary>
        /// The merge mode is ignored here and each key loads its one asset. In Addressables, Union
        /// joins the keys' locations and Intersection keeps only assets matching every key.
        /// </summary>
        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(IEnumerable keys, Action<TObject> callback, MergeMode mode, bool releaseDependenciesOnFailure = true)
            => LoadAssetsAsync(keys, callback, releaseDependenciesOnFailure);

        /// <summary>有東西的 key 回傳一個位置，沒有的回傳空清單（不算失敗）。</summary>
        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type = null)
        {
            return Start<IList<IResourceLocation>>("LoadResourceLocationsAsync " + KeyOf(key), () =>
            {
                var list = new List<IResourceLocation>();
                var asset = Find(key, type);
                if (asset != null) list.Add(new ResourceLocationBase(KeyOf(key), Dir + "/" + KeyOf(key), "AssetLoader", type ?? asset.GetType()));
                return list;
            });
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true)
        {
            AsyncOperationHandle<GameObject> handle = default;
            handle = Start<GameObject>("InstantiateAsync " + KeyOf(key), () =>
            {
                var go = Object.Instantiate((GameObject)Require(key, typeof(GameObject)), parent, instantiateInWorldSpace);
                // trackHandle is ignored and every instance is recorded, so ReleaseInstance always
                // finds it. In Addressables, trackHandle false leaves releasing the handle to the
                // caller.
                instances[go] = handle;
                return go;
            });
            return handle;
        }

        /// <summary>
        /// Position and rotation are set only after the object is created, so its Awake and
        /// OnEnable see the prefab's pose. Addressables instead instantiates at the given pose.
        /// </summary>
        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Vector3 position, Quaternion rotation, Transform parent = null, bool trackHandle = true)
        {
            var handle = InstantiateAsync(key, parent);
            handle.Completed += h =>
            {
                if (h.Result == null) return;
                h.Result.transform.position = position;
                h.Result.transform.rotation = rotation;
            };
            return handle;
        }

        public static void Release<TObject>(TObject obj)
        {
            if (obj is GameObject go && ReleaseInstance(go)) return;
            int i = loaded.FindIndex(h => h.IsValid() && Equals(h.Result, obj));
            if (i < 0)
            {
                Debug.LogWarning("Addressables.Release was called on an object that Addressables was not previously aware of. Thus nothing is being released");
                return;
            }
            Release(loaded[i]);
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) => Release((AsyncOperationHandle)handle);

        public static void Release(AsyncOperationHandle handle)
        {
            if (!handle.IsValid()) throw new Exception("Attempting to use an invalid operation handle");
            handle.op.Version++;
            loaded.RemoveAll(h => !h.IsValid());
        }

        /// <summary>銷毀由 InstantiateAsync 建立的物件；不是由它建立的回傳 false。</summary>
        public static bool ReleaseInstance(GameObject instance)
        {
            if (ReferenceEquals(instance, null) || !instances.TryGetValue(instance, out var handle)) return false;
            instances.Remove(instance);
            if (handle.IsValid()) Release(handle);
            if (instance != null) Object.Destroy(instance);
            return true;
        }

        public static bool ReleaseInstance(AsyncOperationHandle handle)
        {
            var go = handle.IsValid() ? handle.Result as GameObject : null;
            if (!ReferenceEquals(go, null) && ReleaseInstance(go)) return true;
            if (handle.IsValid()) Release(handle);
            return false;
        }

        public static bool ReleaseInstance(AsyncOperationHandle<GameObject> handle) => ReleaseInstance((AsyncOperationHandle)handle);

        public static AsyncOperationHandle<long> GetDownloadSizeAsync(object key) => Start<long>("GetDownloadSizeAsync", () => 0L);

        public static AsyncOperationHandle DownloadDependenciesAsync(object key, bool autoReleaseHandle = false)
            => Start<bool>("DownloadDependenciesAsync", () => true, autoReleaseHandle);

        public static AsyncOperationHandle DownloadDependenciesAsync(IEnumerable keys, MergeMode mode, bool autoReleaseHandle = false)
            => Start<bool>("DownloadDependenciesAsync", () => true, autoReleaseHandle);

        public static void ClearDependencyCacheAsync(object key) { }

        public static AsyncOperationHandle<bool> ClearDependencyCacheAsync(object key, bool autoReleaseHandle)
            => Start<bool>("ClearDependencyCacheAsync", () => true, autoReleaseHandle);

        public static AsyncOperationHandle<List<IResourceLocator>> UpdateCatalogs(IEnumerable<string> catalogs = null, bool autoReleaseHandle = true)
            => Start<List<IResourceLocator>>("UpdateCatalogsOperation", () => new List<IResourceLocator>(), autoReleaseHandle);

        public static AsyncOperationHandle<List<IResourceLocator>> UpdateCatalogs(bool autoCleanBundleCache, IEnumerable<string> catalogs = null, bool autoReleaseHandle = true)
            => UpdateCatalogs(catalogs, autoReleaseHandle);
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        string LocatorId { get; }
        IEnumerable<object> Keys { get; }
        bool Locate(object key, Type type, out IList<IResourceLocation> locations);
    }

    /// <summary>assets/Addressables 底下的內容。</summary>
    public class AssetsLocator : IResourceLocator
    {
        public string LocatorId => "AddressablesMainContentCatalog";
        /// <summary>
        /// Always empty here, unlike an Addressables catalog locator, which lists its keys; Locate
        /// still finds assets by key.
        /// </summary>
        public IEnumerable<object> Keys => new object[0];

        public bool Locate(object key, Type type, out IList<IResourceLocation> locations)
        {
            var asset = Addressables.Find(key, type);
            locations = asset == null ? null : new List<IResourceLocation> { new ResourceLocationBase(Addressables.KeyOf(key), "Addressables/" + Addressables.KeyOf(key), "AssetLoader", type ?? asset.GetType()) };
            return locations != null;
        }
    }
}
