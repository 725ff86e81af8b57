/*
 * Achievement collection rows. AchieveItemInfo holds one item's name and progress, a row actor
 * fills its item_0, item_1 and following child slots from a list, and a section header actor shows
 * an unlocked or locked label.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utility;

namespace Lobby
{
    /// <summary>
    /// 成就收藏的一項（外觀 / 貼圖）：達成數量到目標即解鎖
    /// </summary>
    [Serializable]
    public class AchieveItemInfo
    {
        public int id;
        public string name;
        public int currentQuantity;
        public int achievedQuantity;
    }

    /// <summary>
    /// 成就收藏的卡片列：子節點 item_0、item_1…各顯示一項（名稱、進度、未解鎖鎖頭），多出的槽位隱藏。
    /// </summary>
    public class AchievementRowActor : MonoBehaviour
    {
        public void ConfigureCell(LoopScrollRectMulti scroll, List<AchieveItemInfo> items)
        {
            // The loop has no fixed end and stops at the first missing item_N child, so a row
            // fills as many slots as its prefab has.
            for (int i = 0; ; i++)
            {
                var slot = transform.Find("item_" + i);
                if (slot == null) break;
                slot.gameObject.SetActive(i < items.Count);
                if (i >= items.Count) continue;
                var info = items[i];
                // An item counts as owned only when a positive target is reached: 7 of 5 is owned,
                // 3 of 5 is not, and a target of 0 never is.
                var owned = info.achievedQuantity > 0 && info.currentQuantity >= info.achievedQuantity;
                SetText(slot, "txt_Name", info.name);
                // Progress caps at the target, so 7 of 5 shows 5/5.
                SetText(slot, "txt_Progress", $"{Mathf.Min(info.currentQuantity, info.achievedQuantity)}/{info.achievedQuantity}");
                var lockMark = slot.Find("img_Lock");
                if (lockMark != null) lockMark.gameObject.SetActive(!owned);
            }
        }

        private static void SetText(Transform slot, string node, string value)
        {
            var text = slot.Find(node)?.GetComponent<Text>();
            // Missing nodes are skipped, and a null value writes empty text.
            if (text != null) text.text = value ?? string.Empty;
        }
    }

    public class AchievementSkinRowActor : AchievementRowActor
    {
    }

    public class AchievementTextureRowActor : AchievementRowActor
    {
    }

    /// <summary>
    /// 區段標題列：已解鎖 / 未解鎖
    /// </summary>
    public class AchievementTextureSectionHeaderActor : MonoBehaviour
    {
        public void ConfigureCell(bool owned)
        {
            // Searches inactive children too, so the label is set even while it is hidden.
            var text = GetComponentInChildren<Text>(true);
            if (text != null)
            {
                text.text = owned
                    ? FallbackText.Get("", "已解鎖", "已解锁", "Unlocked")
                    : FallbackText.Get("", "未解鎖", "未解锁", "Locked");
            }
        }
    }
}
