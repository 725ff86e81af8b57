/*
 * Loads a SkeletonDataAsset by key through AddressablesManager without blocking the caller.
 * LoadData starts the async load fire-and-forget, and the callback receives the asset, or null on
 * failure. Right after the callback the asset is released, unless keepCached is set.
 */
using System;
using Cysharp.Threading.Tasks;
using Spine.Unity;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// Spine 資料快取
    /// </summary>
    public class SpineCacheData : Singleton<SpineCacheData>
    {
        /// <summary>
        /// 非同步載入；失敗回呼 null。keepCached 為 false 時回呼後即釋放
        /// </summary>
        public void LoadData(string key, Action<SkeletonDataAsset> callback, bool keepCached)
        {
            LoadAsync(key, callback, keepCached).Forget();
        }

        private async UniTaskVoid LoadAsync(string key, Action<SkeletonDataAsset> callback, bool keepCached)
        {
            var result = await AddressablesManager.LoadAssetAsync<SkeletonDataAsset>(key);
            callback?.Invoke(result.Succeeded ? result.Value : null);
            if (!keepCached)
            {
                AddressablesManager.ReleaseAsset(key);
            }
        }
    }
}
