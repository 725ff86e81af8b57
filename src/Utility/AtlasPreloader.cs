/*
 * Loads SpriteAtlas assets by name synchronously and keeps each successful result in a static
 * dictionary for later calls.
 */
using System.Collections.Generic;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.U2D;

namespace Utility
{
    /// <summary>
    /// 圖集：依名稱載入 SpriteAtlas（載過的留著）；沒有時回 null。
    /// </summary>
    public static class AtlasPreloader
    {
        private static readonly Dictionary<string, SpriteAtlas> Atlases = new Dictionary<string, SpriteAtlas>();

        public static SpriteAtlas GetAtlas(string name)
        {
            if (Atlases.TryGetValue(name, out var atlas)) return atlas;
            var handle = Addressables.LoadAssetAsync<SpriteAtlas>(name);
            handle.WaitForCompletion();
            // A failed load returns null and is not cached, so every later call for that name
            // tries the load again.
            atlas = handle.Status == AsyncOperationStatus.Succeeded ? handle.Result : null;
            if (atlas != null) Atlases[name] = atlas;
            return atlas;
        }
    }
}
