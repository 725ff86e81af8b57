/*
 * Serves appearance tabs from local data only. Every tab lists a single owned default item with Id
 * 1. Equipped ids are kept in a static in-memory dictionary keyed by tab and character.
 */
using System.Collections.Generic;

namespace Utility
{
    public enum AppearanceTab
    {
        Skin,
        VictoryPose,
        MatchEffect,
    }

    public class AppearanceItemData
    {
        public int Id;
        public string Name;
        public bool Owned;
        public bool IsDefault;
        public string PreviewAnimation;
        public string PreviewLoopAnimation;
    }

    /// <summary>
    /// 勝利動作 / 配對特效的清單與裝備（本機保存；每個分頁都有一件預設項目）
    /// </summary>
    public static class AppearanceService
    {
        /// <summary>
        /// Keys are the tab name, an underscore and the character id, such as "VictoryPose_12".
        /// </summary>
        private static readonly Dictionary<string, int> Equipped = new Dictionary<string, int>();

        public static bool IsServerTab(AppearanceTab tab)
        {
            return false;
        }

        public static void RequestOwnedList()
        {
        }

        public static List<AppearanceItemData> GetItems(AppearanceTab tab, int characterId)
        {
            return new List<AppearanceItemData>
            {
                new AppearanceItemData { Id = 1, Name = AppearanceTabBar.GetTabName(tab), Owned = true, IsDefault = true },
            };
        }

        public static int GetEquippedId(AppearanceTab tab, int characterId)
        {
            // A missing key or a stored 0 falls back to 1, the default item's id.
            return Equipped.TryGetValue($"{tab}_{characterId}", out var id) && id != 0 ? id : 1;
        }

        public static bool Equip(AppearanceTab tab, int characterId, int id)
        {
            // Any id is accepted, including 0, which GetEquippedId later reads back as 1.
            Equipped[$"{tab}_{characterId}"] = id;
            return true;
        }
    }
}
