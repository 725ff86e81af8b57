using UnityEngine;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 圖片資源的取得（Addressables 的圖片鍵）。
    /// </summary>
    public class ResourceService : Singleton<ResourceService>
    {
        /// <summary>評級/分數圖示；無此圖回傳 null</summary>
        public Sprite GetScoreIcon(string name)
        {
            return string.IsNullOrEmpty(name) ? null : AddressablesManager.LoadAssetCachedSync<Sprite>(name);
        }
    }
}
