using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 圖片快取：依 key 從 Addressables 載入 Sprite，載過的直接回傳；載入失敗回 null。
    /// </summary>
    public class TextureCacheData : Singleton<TextureCacheData>
    {
        private readonly Dictionary<string, Sprite> _cache = new Dictionary<string, Sprite>();
        private readonly HashSet<string> _pinned = new HashSet<string>();

        /// <summary>isPinned：載入後常駐（不隨清快取釋放）</summary>
        public void LoadData(string key, Action<Sprite> callback, bool isPinned)
        {
            if (string.IsNullOrEmpty(key))
            {
                callback?.Invoke(null);
                return;
            }
            if (isPinned) _pinned.Add(key);
            if (_cache.TryGetValue(key, out var sprite))
            {
                callback?.Invoke(sprite);
                return;
            }
            var handle = Addressables.LoadAssetAsync<Sprite>(key);
            handle.Completed += h =>
            {
                var result = h.Status == AsyncOperationStatus.Succeeded ? h.Result : null;
                if (result != null) _cache[key] = result;
                callback?.Invoke(result);
            };
        }

        public void SetPinned(string key, bool pinned)
        {
            if (string.IsNullOrEmpty(key)) return;
            if (pinned) _pinned.Add(key); else _pinned.Remove(key);
        }

        /// <summary>釋放未常駐的圖片</summary>
        public void Clear()
        {
            var keys = new List<string>(_cache.Keys);
            foreach (var key in keys)
            {
                if (!_pinned.Contains(key)) _cache.Remove(key);
            }
        }
    }

    /// <summary>
    /// 道具圖示：名稱即 Addressables 的圖片 key，同步載入。
    /// </summary>
    public class ResourceService : Singleton<ResourceService>
    {
        public Sprite GetItem(string name)
        {
            var handle = Addressables.LoadAssetAsync<Sprite>(name);
            handle.WaitForCompletion();
            return handle.Status == AsyncOperationStatus.Succeeded ? handle.Result : null;
        }
    }

    /// <summary>
    /// 圖集：依名稱載入 SpriteAtlas（載過的留著）；沒有時回 null。
    /// </summary>
    public static class AtlasPreloader
    {
        private static readonly Dictionary<string, UnityEngine.U2D.SpriteAtlas> Atlases = new Dictionary<string, UnityEngine.U2D.SpriteAtlas>();

        public static UnityEngine.U2D.SpriteAtlas GetAtlas(string name)
        {
            if (Atlases.TryGetValue(name, out var atlas)) return atlas;
            var handle = Addressables.LoadAssetAsync<UnityEngine.U2D.SpriteAtlas>(name);
            handle.WaitForCompletion();
            atlas = handle.Status == AsyncOperationStatus.Succeeded ? handle.Result : null;
            if (atlas != null) Atlases[name] = atlas;
            return atlas;
        }
    }
}
