using System;

// 暫代：issue 4 把 ThemeSeasonNavigation.cs 帶進建置前，時裝獲取來源只用到這幾個成員；進建置後刪除本檔。
namespace Utility
{
    public static class ThemeSeasonNavigation
    {
        /// <summary>沒有季表資料時，導流鍵一律視為未開放</summary>
        public static bool IsOpen(string navigation, long nowMs)
        {
            return false;
        }

        public static bool Go(string navigation, Action leave, Action<string> toast)
        {
            return false;
        }

        public static bool TryGetAcquireReturnTarget(string navigation, out LobbyTarget destination)
        {
            destination = LobbyTarget.None;
            return false;
        }
    }
}
