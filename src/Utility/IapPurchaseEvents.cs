using System;
using System.Collections.Generic;
using Utility.Event;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 內購請求：Buy 送出購買，Confirm 確認（消耗）已完成的交易。RequestKey 標示發出請求的畫面。
    /// </summary>
    public struct IapPurchaseRequestEvent
    {
        public IapPurchaseRequestType Type;
        public string ProductId;
        public int StoreId;
        public string OrderId;
        public string RequestKey;
        public string TransactionId;

        public static void Buy(string productId, int storeId, string orderId, string requestKey)
        {
            Singleton<IapManager>.Inst.Listen();
            EventMGR.SendNotify(new IapPurchaseRequestEvent
            {
                Type = IapPurchaseRequestType.Buy, ProductId = productId, StoreId = storeId, OrderId = orderId, RequestKey = requestKey,
            });
        }

        public static void Confirm(string productId, string transactionId)
        {
            Singleton<IapManager>.Inst.Listen();
            EventMGR.SendNotify(new IapPurchaseRequestEvent
            {
                Type = IapPurchaseRequestType.Confirm, ProductId = productId, TransactionId = transactionId,
            });
        }
    }

    public enum IapPurchaseRequestType
    {
        Buy,
        Confirm,
    }

    /// <summary>
    /// 內購結果：帶回請求的 RequestKey、商品與交易資料
    /// </summary>
    public struct IapPurchaseResultEvent
    {
        public string RequestKey;
        public bool Success;
        public string ProductId;
        public string TransactionId;
        public int StoreId;
        public string OrderId;
        public string Token;

        public static void Trigger(IapPurchaseResultEvent result)
        {
            EventMGR.SendNotify(result);
        }
    }

    /// <summary>
    /// 內購管理：記住每個 RequestKey 的購買內容，交給商店（billing）橋接；
    /// 本機沒有商店付款，每筆購買都回覆未付款（失敗）。
    /// </summary>
    public class IapManager : Singleton<IapManager>, IEventListener<IapPurchaseRequestEvent>
    {
        private readonly Dictionary<string, IapPurchaseRequestEvent> _buyContexts = new Dictionary<string, IapPurchaseRequestEvent>();
        private bool _listening;

        public void Listen()
        {
            if (_listening) return;
            _listening = true;
            EventMGR.Subscribe<IapPurchaseRequestEvent>(this);
        }

        public bool HasBuyContext(string requestKey)
        {
            return requestKey != null && _buyContexts.ContainsKey(requestKey);
        }

        public void ClearBuyContext(string requestKey)
        {
            if (requestKey != null) _buyContexts.Remove(requestKey);
        }

        public void OnEventTrigger(IapPurchaseRequestEvent e)
        {
            if (e.Type != IapPurchaseRequestType.Buy) return;
            _buyContexts[e.RequestKey ?? string.Empty] = e;
            IapPurchaseResultEvent.Trigger(new IapPurchaseResultEvent
            {
                RequestKey = e.RequestKey, Success = false, ProductId = e.ProductId, StoreId = e.StoreId, OrderId = e.OrderId,
            });
        }
    }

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
