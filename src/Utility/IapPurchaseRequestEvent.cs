/*
 * Sends requests to the native store through EventMGR. Buy stores the order data in IapManager
 * first and then calls Purchase, so the result event can look that data up by RequestKey. Confirm
 * sends a consume request for a transaction that has already been credited. Every call fills and
 * sends the same static instance.
 */
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 對原生商店的請求：Purchase 發起購買（結果以 IapPurchaseResultEvent 帶同一 RequestKey 回來），
    /// Confirm 在後端入帳後消耗該筆交易。
    /// </summary>
    public struct IapPurchaseRequestEvent
    {
        public IapPurchaseRequestEventType Type;
        public IapStore Store;
        public string ProductId;
        public string TransactionId;
        public string RequestKey;

        /// <summary>
        /// A single static instance is reused on every send. Each method sets the fields it depends
        /// on before SendNotify.
        /// </summary>
        private static IapPurchaseRequestEvent _event;

        public static void Purchase(IapStore store, string productId, string requestKey)
        {
            _event.Type = IapPurchaseRequestEventType.Purchase;
            _event.Store = store;
            _event.ProductId = productId;
            // A purchase has no transaction yet, so an empty string replaces any id left over from
            // an earlier Confirm.
            _event.TransactionId = "";
            _event.RequestKey = requestKey;
            EventMGR.SendNotify(_event);
        }

        /// <summary>
        /// 以目前平台的商店購買，並依 requestKey 記下 storeId / orderId（結果事件帶回）
        /// </summary>
        public static void Buy(string productId, int storeId, string orderId, string requestKey)
        {
            // The context is saved before the request is sent. If the result comes back during
            // SendNotify, TryGetBuyContext can already find the entry.
            Singleton.Singleton<IapManager>.Inst.SetBuyContext(requestKey, storeId, orderId);
            // The store is Apple when AppleAuthManager reports the platform as supported, and
            // Google otherwise.
            Purchase(AppleAuth.AppleAuthManager.IsCurrentPlatformSupported ? IapStore.Apple : IapStore.Google, productId, requestKey);
        }

        public static void Confirm(string productId, string transactionId)
        {
            _event.Type = IapPurchaseRequestEventType.Confirm;
            _event.ProductId = productId;
            _event.TransactionId = transactionId;
            // Confirm carries no request key, so a key left over from an earlier Purchase is
            // cleared.
            _event.RequestKey = null;
            EventMGR.SendNotify(_event);
        }
    }

    public enum IapPurchaseRequestEventType
    {
        Purchase,
        Confirm,
    }
}
