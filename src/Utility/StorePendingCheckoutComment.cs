/*
 * Turns the pending-checkout reply into a StoreEvent. A missing or null e counts as 0 and gives
 * PendingCheckoutResult; any other code gives PendingCheckoutError. Both carry SourceKey and
 * ErrString.
 */
using Lobby;
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// store|pendingCheck pending 補單結果：e 為 0 送出 PendingCheckoutResult，否則 PendingCheckoutError（ErrString）
    /// </summary>
    public class StorePendingCheckoutComment : IPacketHandler
    {
        public const string Target = "store|pendingCheck";

        public void Process(JObject data)
        {
            int e = data.Value<int?>("e") ?? 0;
            string key = data.Value<string>("SourceKey");
            StoreEvent.Trigger(e == 0 ? StoreType.PendingCheckoutResult : StoreType.PendingCheckoutError, key, data.Value<string>("ErrString"));
        }
    }
}
