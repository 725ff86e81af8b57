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
            var handle = Addressables.LoadAssetAsync<Sprite>(key);
            handle.Completed += h =>
            {
                Sprite sprite = h.Status == AsyncOperationStatus.Succeeded ? h.Result : null;
                if (sprite != null && keepInCache)
                {
                    _cache[key] = sprite;
                }
                onLoaded?.Invoke(sprite);
            };
        }
    }
}
