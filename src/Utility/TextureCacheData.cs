using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 圖片快取：釘選（pinned）的 key 常駐，解除釘選時釋放
    /// </summary>
    public class TextureCacheData : Singleton<TextureCacheData>
    {
        private readonly HashSet<string> _pinned = new HashSet<string>();

        /// <summary>
        /// key 可為 null（無動作）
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
                AddressablesManager.ReleaseAsset(key);
            }
        }

        /// <summary>
        /// 非同步載入；失敗回呼 null。keepCached 為 false 且未釘選時，回呼後即釋放
        /// </summary>
        public void LoadData(string key, Action<Sprite> callback, bool keepCached)
        {
            LoadAsync(key, callback, keepCached).Forget();
        }

        private async UniTaskVoid LoadAsync(string key, Action<Sprite> callback, bool keepCached)
        {
            var result = await AddressablesManager.LoadAssetAsync<Sprite>(key);
            callback?.Invoke(result.Succeeded ? result.Value : null);
            if (!keepCached && !_pinned.Contains(key))
            {
                AddressablesManager.ReleaseAsset(key);
            }
        }
    }
}
