/*
 * Caches one loaded Addressables asset per key, together with a callback that releases its load
 * handle, so later loads of that key reuse the same object. Sync loads first check that the key
 * resolves to at least one resource location and return null when it does not. The async load
 * reports its outcome through AddressableLoadResult instead. Store is the only place that adds
 * entries, and it releases an older entry under the same key; ReleaseAsset removes one entry and
 * releases it. UpdateCatalogsAsync raises BeforeCatalogUpdate before the catalogs change.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Object = UnityEngine.Object;

namespace Utility
{
    /// <summary>
    /// 載入結果：Succeeded 為 false 時 Value 為 null
    /// </summary>
    public struct AddressableLoadResult<T>
    {
        public bool Succeeded;
        public T Value;
    }

    /// <summary>
    /// 以 key 快取 Addressables 資源（遠端下載的 Logo、背景等）。
    /// 只有本機已有的 key 才載入，沒有時回傳 null，呼叫端沿用本地資源。
    /// </summary>
    public static class AddressablesManager
    {
        /// <summary>
        /// catalog 更新前通知：持有遠端資源者先放掉
        /// </summary>
        public static event Action BeforeCatalogUpdate;

        /// <summary>
        /// Each value pairs the asset with a closure over its own handle, and calling that Release
        /// gives back the reference taken by that load.
        /// </summary>
        private static readonly Dictionary<string, (object Asset, Action Release)> _cache = new Dictionary<string, (object, Action)>();

        /// <summary>
        /// key 在本機是否有資源
        /// </summary>
        public static bool IsCachedLocally(string key)
        {
            if (string.IsNullOrEmpty(key)) return false;
            if (_cache.ContainsKey(key)) return true;
            // The location lookup is forced to finish synchronously, and its handle is released
            // straight after, so the check holds no handle of its own.
            var locations = Addressables.LoadResourceLocationsAsync(key, typeof(Object));
            locations.WaitForCompletion();
            bool exists = locations.Status == AsyncOperationStatus.Succeeded && locations.Result != null && locations.Result.Count > 0;
            Addressables.Release(locations);
            return exists;
        }

        /// <summary>
        /// 同步取快取資源；本機沒有時回傳 null
        /// </summary>
        public static T LoadAssetCachedSync<T>(string key) where T : Object
        {
            // A cached asset of another type comes back as null through the as-cast, and no new
            // load is started.
            if (_cache.TryGetValue(key, out var cached)) return cached.Asset as T;
            if (!IsCachedLocally(key)) return null;
            var handle = Addressables.LoadAssetAsync<T>(key);
            handle.WaitForCompletion();
            return Store(key, handle) ? handle.Result : null;
        }

        public static async UniTask<AddressableLoadResult<T>> LoadAssetAsync<T>(string key) where T : Object
        {
            if (_cache.TryGetValue(key, out var cached))
            {
                // Succeeded is false when the cached object is not a T, for example a GameObject
                // cached under a key that is later requested as a Sprite.
                return new AddressableLoadResult<T> { Succeeded = cached.Asset is T, Value = cached.Asset as T };
            }
            var handle = Addressables.LoadAssetAsync<T>(key);
            while (!handle.IsDone)
            {
                await UniTask.Yield();
            }
            bool ok = Store(key, handle);
            return new AddressableLoadResult<T> { Succeeded = ok, Value = ok ? handle.Result : null };
        }

        /// <summary>
        /// 以快取的 prefab 在 parent 下建立實例；本機沒有時回傳 null
        /// </summary>
        public static GameObject InstantiateCachedSync(string key, Transform parent)
        {
            var prefab = LoadAssetCachedSync<GameObject>(key);
            return prefab == null ? null : Object.Instantiate(prefab, parent);
        }

        public static void ReleaseInstance(string key, GameObject instance)
        {
            if (instance != null)
            {
                Object.Destroy(instance);
            }
            ReleaseAsset(key);
        }

        public static void ReleaseAsset(string key)
        {
            if (key != null && _cache.TryGetValue(key, out var cached))
            {
                _cache.Remove(key);
                // The entry is removed before Release runs, so the dictionary never points at a
                // handle that has already been released.
                cached.Release();
            }
        }

        /// <summary>
        /// 更新 catalog：先通知持有遠端資源者放掉（BeforeCatalogUpdate），再更新全部 catalog
        /// </summary>
        public static async UniTask UpdateCatalogsAsync()
        {
            BeforeCatalogUpdate?.Invoke();
            var handle = Addressables.UpdateCatalogs();
            while (!handle.IsDone)
            {
                await UniTask.Yield();
            }
        }

        private static bool Store<T>(string key, AsyncOperationHandle<T> handle)
        {
            // On failure the handle is released if it is still valid and nothing is cached, so
            // callers get false and a null value.
            if (handle.Status != AsyncOperationStatus.Succeeded || handle.Result == null)
            {
                if (handle.IsValid()) Addressables.Release(handle);
                return false;
            }
            if (_cache.TryGetValue(key, out var old))
            {
                // The earlier handle is released before the entry is overwritten, as happens when
                // two async loads of one key overlap, so its reference is not left held.
                old.Release();
            }
            _cache[key] = (handle.Result, () => Addressables.Release(handle));
            return true;
        }
    }
}
