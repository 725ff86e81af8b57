/*
 * Caches Sprites loaded by Addressables key in a singleton. LoadData answers from the dictionary
 * when it can; otherwise it starts an asynchronous load and, on success, stores the result if the
 * caller asked to keep it or the key is pinned. SetPinned shares the pinned set with that
 * completion check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 圖片快取：以 Addressables key 載入 Sprite，載過的直接回傳；載入失敗回傳 null
    /// </summary>
    public class TextureCacheData : Singleton<TextureCacheData>
    {
        private readonly Dictionary<string, Sprite> _cache = new Dictionary<string, Sprite>();
        private readonly HashSet<string> _pinned = new HashSet<string>();

        /// <summary>
        /// 釘選的 key 載入後一律留在快取；解除釘選時移出快取。key 可為 null（無動作）
        /// </summary>
        public void SetPinned(string key, bool pinned)
        {
            if (string.IsNullOrEmpty(key)) return;
            if (pinned)
            {
                _pinned.Add(key);
            }
            else if (_pinned.Remove(key))
            {
                // Eviction happens only for a key that was pinned, and it removes the sprite even
                // if it was first cached through keepInCache.
                _cache.Remove(key);
            }
        }

        public void LoadData(string key, Action<Sprite> onLoaded, bool keepInCache = true)
        {
            if (string.IsNullOrEmpty(key))
            {
                onLoaded?.Invoke(null);
                return;
            }
            if (_cache.TryGetValue(key, out var cached))
            {
                onLoaded?.Invoke(cached);
                return;
            }
            // Empty keys and cache hits call back synchronously, but this path calls back later.
            // Two requests for the same uncached key each start their own load.
            var handle = Addressables.LoadAssetAsync<Sprite>(key);
            handle.Completed += h =>
            {
                Sprite sprite = h.Status == AsyncOperationStatus.Succeeded ? h.Result : null;
                if (sprite != null && (keepInCache || _pinned.Contains(key)))
                {
                    _cache[key] = sprite;
                }
                onLoaded?.Invoke(sprite);
            };
        }
    }
}
