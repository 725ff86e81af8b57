/*
 * Broadcasts a wallet update notice through EventMGR, building a new struct for each call.
 */
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 錢包事件：道具數量（時裝券等）更新後 WalletUpdate
    /// </summary>
    public struct WalletEvent
    {
        public WalletEventType Type;

        public static void Trigger(WalletEventType type)
        {
            EventMGR.SendNotify(new WalletEvent { Type = type });
        }
    }

    public enum WalletEventType
    {
        WalletUpdate,
    }
}
