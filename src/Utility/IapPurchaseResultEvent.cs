/*
 * Builds and sends the native store's purchase result. Trigger fills one static instance, adds the
 * StoreId and OrderId that Buy saved under the same RequestKey, and sends it through EventMGR. The
 * buy context is read here and is not removed.
 */
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 原生商店的購買結果。RequestKey 為發起購買時的 key；商店自行回報的未完成交易不帶 key（null）。
    /// </summary>
    public struct IapPurchaseResultEvent
    {
        public IapPurchaseResultEventType Type;
        public bool Success;
        public IapStore Store;
        public string ProductId;
        public string Token;
        public string TransactionId;
        public string RequestKey;
        public string ErrString;
        /// <summary>Buy 時記下的 StoreID / OrderID（沒有則為 0 / null）</summary>
        public int StoreId;
        public string OrderId;

        private static IapPurchaseResultEvent _event;

        public static void Trigger(IapPurchaseResultEventType type, IapStore store, string productId, string token, string transactionId, string requestKey = null, string errString = "")
        {
            _event.Type = type;
            // Success is true only for Paid; Unpaid always sends false.
            _event.Success = type == IapPurchaseResultEventType.Paid;
            _event.Store = store;
            _event.ProductId = productId;
            _event.Token = token;
            _event.TransactionId = transactionId;
            _event.RequestKey = requestKey;
            _event.ErrString = errString;
            // With a null key, or a key that Buy never stored, this writes 0 and null. Those
            // values overwrite whatever the previous result left in the shared instance. The bool
            // result is not used.
            Singleton.Singleton<IapManager>.Inst.TryGetBuyContext(requestKey, out _event.StoreId, out _event.OrderId);
            EventMGR.SendNotify(_event);
        }
    }

    public enum IapPurchaseResultEventType
    {
        Paid,
        Unpaid,
    }
}
