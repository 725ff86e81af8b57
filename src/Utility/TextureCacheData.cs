using System;
using System.Collections.Generic;
using UnityEngine;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 圖片快取：以 key 載入 Sprite 並留住，載入失敗回傳 null
    /// </summary>
    public class TextureCacheData : Singleton<TextureCacheData>
    {
        private readonly Dictionary<string, Sprite> _cache = new Dictionary<string, Sprite>();

        public async void LoadData(string key, Action<Sprite> onLoaded, bool useSuffix = true)
        {
            if (!_cache.TryGetValue(key, out var sprite))
            {
                var result = await AddressablesManager.LoadAssetAsync<Sprite>(key);
                sprite = result.Succeeded ? result.Value : null;
                if (sprite != null) _cache[key] = sprite;
            }
            onLoaded?.Invoke(sprite);
        }
    }
}
