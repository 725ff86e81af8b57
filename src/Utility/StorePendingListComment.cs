/*
 * Deserializes the pending order list into the static Last, replacing the previous list, then
 * raises PendingListResult with its SourceKey and ErrString. Last is set before the event, so
 * listeners already see the new list.
 */
using ClientMessageProtoData;
using Lobby;
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// store|pendingList 帳號的 pending 訂單：存入 Last，送出 StoreEvent.PendingListResult
    /// </summary>
    public class StorePendingListComment : IPacketHandler
    {
        public const string Target = "store|pendingList";

        public static StorePendingListInfo Last;

        public void Process(JObject data)
        {
            Last = data.ToObject<StorePendingListInfo>();
            StoreEvent.Trigger(StoreType.PendingListResult, Last.SourceKey, Last.ErrString);
        }
    }
}
