/*
 * Loads item icons into UI Images. An icon key comes from ItemTable's row for a prize type and
 * target ID, and TextureCacheData loads the sprite asynchronously. Loads for one Image can
 * overlap, so _pendingIcons records the latest key per Image. Callbacks for stale keys are
 * dropped, and CancelItemIcon removes the entry so its pending callback is ignored. GetItem and
 * GetScoreIcon instead load Addressables sprites synchronously by name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 物品圖示：依 PRIZE_TYPE + TARGET_ID 在 ItemTable 找到 ICON，經 TextureCacheData 載入
    /// </summary>
    public class ResourceService : Singleton<ResourceService>
    {
        // 每個 Image 最新要求的 icon key；晚到的舊回傳丟棄
        private readonly Dictionary<Image, string> _pendingIcons = new Dictionary<Image, string>();

        public void SetItemIcon(Image img, string prizeType, string targetId)
        {
            if (img == null)
            {
                return;
            }
            string key = IconKey(prizeType, targetId);
            // Overwrites any earlier request for the same Image: asking for key A and then B means
            // the A callback finds B and returns.
            _pendingIcons[img] = key;
            TextureCacheData.Inst.LoadData(key, sprite =>
            {
                // img == null also matches an Image that Unity has destroyed, through its
                // overloaded equality, so a late callback never assigns to it.
                if (img == null || !_pendingIcons.TryGetValue(img, out var latest) || latest != key)
                {
                    return;
                }
                _pendingIcons.Remove(img);
                img.sprite = sprite;
            });
        }

        /// <summary>取消 img 尚未完成的 SetItemIcon</summary>
        /// <summary>
        /// 依名稱同步取道具圖（Addressables 圖片 key）；沒有回 null
        /// </summary>
        public Sprite GetItem(string name)
        {
            // WaitForCompletion blocks the calling frame until the load ends; any status other
            // than Succeeded yields null.
            var handle = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<Sprite>(name);
            handle.WaitForCompletion();
            return handle.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded ? handle.Result : null;
        }

        /// <summary>評級/分數圖示；無此圖回傳 null</summary>
        public Sprite GetScoreIcon(string name)
        {
            return string.IsNullOrEmpty(name) ? null : GetItem(name);
        }

        public void CancelItemIcon(Image img)
        {
            if (img != null)
            {
                _pendingIcons.Remove(img);
            }
        }

        public void GetSkillIconByType(string prizeType, string targetId, Action<Sprite> onLoaded)
        {
            // Unlike SetItemIcon, this load is not tracked in _pendingIcons, so every result
            // reaches onLoaded.
            TextureCacheData.Inst.LoadData(IconKey(prizeType, targetId), onLoaded);
        }

        private static string IconKey(string prizeType, string targetId)
        {
            return ItemTable.Inst.FindDataByType(prizeType, targetId)?.ICON;
        }
    }
}
