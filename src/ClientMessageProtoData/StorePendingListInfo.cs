/*
 * Deserialized reply data that lists orders the store has placed but not yet credited, each order
 * tagged with a provider and a product code.
 */
using System;
using System.Collections.Generic;

namespace ClientMessageProtoData
{
    /// <summary>
    /// store|pendingList 回覆：帳號已下單但未入帳的訂單
    /// </summary>
    [Serializable]
    public class StorePendingListInfo
    {
        public int e;
        public string ErrString;
        public string SourceKey;
        public List<StorePendingOrder> Orders;
    }

    [Serializable]
    public class StorePendingOrder
    {
        /// <summary>
        /// Together with ProviderType and ProductCode, this identifies one pending purchase.
        /// </summary>
        public long StoreID;
        /// <summary>"apple" / "google"</summary>
        public string ProviderType;
        public string ProductCode;
    }
}
