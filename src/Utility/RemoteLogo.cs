/*
 * Resolves the remote logo sprite per language through AddressablesManager. GetKey picks the
 * English or default key, and GetCached reads the sprite synchronously. LoadAsync loads only when
 * the asset is already cached on the device, and ReleaseCached releases both keys. A null result
 * tells CanvasLoopLoading to keep its local logo.
 */
using Cysharp.Threading.Tasks;
using UnityEngine.AddressableAssets;
using UnityEngine;

namespace Utility
{
    public static class RemoteLogo
    {
        public const string KeyDefault = "ESP_logo_remote";

        public const string KeyEn = "ESP_logo_en_remote";

        public static string GetKey(bool isEnglish)
        {
            return isEnglish ? KeyEn : KeyDefault;
        }

        /// <summary>
        /// 取得下載後的 Logo（快取）；未下載或尚未載入時回傳 null
        /// </summary>
        public static Sprite GetCached(bool isEnglish)
        {
            return AddressablesManager.LoadAssetCachedSync<Sprite>(GetKey(isEnglish));
        }

        /// <summary>
        /// 清掉 Logo 的快取參考（catalog 更新前等情境避免 stale 品質版本）
        /// </summary>
        public static void ReleaseCached()
        {
            // Both languages are released regardless of which one was loaded.
            AddressablesManager.ReleaseAsset(KeyDefault);
            AddressablesManager.ReleaseAsset(KeyEn);
        }

        /// <summary>
        /// 僅在本機已快取時載入，未快取或異常時回傳 null（呼叫端保留本機 Logo）
        /// </summary>
        public static async UniTask<Sprite> LoadAsync(bool isEnglish)
        {
            string key = GetKey(isEnglish);
            // Returns null at once unless the asset is already on the device. A failed load or an
            // exception also yields null.
            if (!AddressablesManager.IsCachedLocally(key)) return null;
            try
            {
                var result = await AddressablesManager.LoadAssetAsync<Sprite>(key);
                return result.Succeeded ? result.Value : null;
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
                return null;
            }
        }
    }
}
