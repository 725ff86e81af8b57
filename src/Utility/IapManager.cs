/*
 * Keeps per-request purchase data so that a store result can be matched to the order that started
 * it. IapPurchaseRequestEvent.Buy writes an entry before the purchase goes out, and
 * IapPurchaseResultEvent.Trigger reads it back by RequestKey. Entries stay until ClearBuyContext
 * removes them.
 */
using System;
using System.Collections.Generic;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 內購請求的購買內容（StoreID / OrderID），依 RequestKey 保存到清除為止；結果事件由此帶回。
    /// </summary>
    public class IapManager : Singleton<IapManager>
    {
        /// <summary>
        /// Keyed by RequestKey; setting the same key again overwrites the earlier store id and
        /// order id.
        /// </summary>
        private readonly Dictionary<string, (int StoreId, string OrderId)> _buyContexts = new Dictionary<string, (int, string)>();

        public void SetBuyContext(string requestKey, int storeId, string orderId)
        {
            // A null key is ignored here and in the other two methods, because a Dictionary cannot
            // hold a null key.
            if (requestKey != null) _buyContexts[requestKey] = (storeId, orderId);
        }

        public bool TryGetBuyContext(string requestKey, out int storeId, out string orderId)
        {
            // The short-circuit skips the lookup when the key is null, and found becomes false.
            var found = requestKey != null && _buyContexts.TryGetValue(requestKey, out var ctx);
            // When no entry is found, the out values are 0 and null. Callers that write into
            // reused fields therefore never keep values from an earlier request.
            storeId = found ? _buyContexts[requestKey].StoreId : 0;
            orderId = found ? _buyContexts[requestKey].OrderId : null;
            return found;
        }

        public void ClearBuyContext(string requestKey)
        {
            if (requestKey != null) _buyContexts.Remove(requestKey);
        }
    }

    /// <summary>
    /// Serializable product mapping from a store id to each platform's product codes.
    /// </summary>
    [Serializable]
    public class ProductsInfo
    {
        public int StoreID;
        public string AndroidProductCode;
        public string IosProductPrd;
        public string IosProductDev;
        public string IosProductQa;
    }
}
