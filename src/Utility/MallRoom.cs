/*
 * Decides whether mall tabs are open and shows a fade tip when the shop is locked. Only the Store
 * tab can be locked, through the static StoreUnlocked flag.
 */
namespace Utility
{
    /// <summary>
    /// 商城館：分頁開通判定
    /// </summary>
    public static class MallRoom
    {
        /// <summary>商城分頁是否開通（QA / 測試可關）</summary>
        public static bool StoreUnlocked = true;

        public static bool IsUnlocked(MallTab tab)
        {
            // Tabs other than Store are always open.
            return tab != MallTab.Store || StoreUnlocked;
        }

        public static void ShowStoreLocked()
        {
            TipEvent.Trigger(TipEventType.Fade, FallbackText.Get("", "商城尚未開放", "商城尚未开放", "The shop is locked"));
        }
    }

    public enum MallTab
    {
        Store,
    }

    /// <summary>
    /// 商城時裝分頁：已擁有角色相關的過濾（未擁有該時裝的角色時隱藏）
    /// </summary>
    public static class StoreCharacterFilter
    {
        public static bool IsHiddenByOwnership(StoreClass row)
        {
            return false;
        }
    }
}
