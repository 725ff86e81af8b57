using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 圖片快取：以 Addressables 圖片鍵載入 Sprite，載入過的直接回傳
    /// </summary>
    public class TextureCacheData : Singleton<TextureCacheData>
    {
        private readonly Dictionary<string, Sprite> _cache = new Dictionary<string, Sprite>();

        public void LoadData(string path, Action<Sprite> onLoaded)
        {
            if (string.IsNullOrEmpty(path)) return;
            if (_cache.TryGetValue(path, out var cached))
            {
                onLoaded?.Invoke(cached);
                return;
            }
            Addressables.LoadAssetAsync<Sprite>(path).Completed += handle =>
            {
                if (handle.Status != AsyncOperationStatus.Succeeded) return;
                _cache[path] = handle.Result;
                onLoaded?.Invoke(handle.Result);
            };
        }
    }
}
