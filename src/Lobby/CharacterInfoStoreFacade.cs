/*
 * Runs a single purchase flow for the character-info screen on top of the shared in-app purchase
 * events. DetectProviderType picks Apple or Google and is the only place the instance subscribes,
 * so it must run before any result can reach OnEventTrigger. BuyProduct stores the caller's
 * callback and raises a purchase request under a fixed request key. A successful result is then
 * held as a pending confirmation until ConfirmPending sends it or ClearPendingPurchase discards
 * it. Dispose drops the subscription and every listener. SortProductCodes maps product records to
 * store-specific codes for the detected provider.
 */
using System;
using System.Collections.Generic;
using Utility;
using Utility.Event;
using Utility.Singleton;

namespace Lobby
{
    internal sealed class CharacterInfoStoreFacade : IEventListener<IapPurchaseResultEvent>
    {
        public enum Provider
        {
            Apple = 0,
            Google = 1
        }

        private const string ProviderTypeApple = "apple";
        private const string ProviderTypeGoogle = "google";
        /// <summary>
        /// The same key tags the Buy request, the ClearBuyContext call and the filter in
        /// OnEventTrigger, so results from purchase flows that use other keys are ignored here.
        /// </summary>
        private const string RequestKey = "CharacterInfoBuy";

        private Provider _provider;
        private bool _subscribed;
        private Action<bool> _buyCallback;
        /// <summary>
        /// Set only by a successful result. A non-empty product id means a confirmation is still
        /// owed.
        /// </summary>
        private string _pendingConfirmProductId;
        private string _pendingConfirmTransactionId;

        /// <summary>
        /// Any value other than Apple maps to Google. Before DetectProviderType runs, _provider
        /// holds the enum default (0), which is Apple.
        /// </summary>
        public string ProviderType => _provider == Provider.Apple ? ProviderTypeApple : ProviderTypeGoogle;

        public event Action<int, string, string> OnPayloadReady;

        public string LastTransactionId { get; private set; }

        public string DetectProviderType()
        {
            // Uses Apple when AppleAuth reports the current platform as supported, and Google
            // otherwise.
            _provider = AppleAuth.AppleAuthManager.IsCurrentPlatformSupported
                ? Provider.Apple
                : Provider.Google;
            // The flag keeps repeated calls from subscribing the same instance twice.
            if (!_subscribed)
            {
                _subscribed = true;
                EventMGR.Subscribe<IapPurchaseResultEvent>(this);
            }
            return ProviderType;
        }

        public void Dispose()
        {
            if (_subscribed)
            {
                _subscribed = false;
                EventMGR.UnSubscribe<IapPurchaseResultEvent>(this);
            }
            // After Dispose, a later DetectProviderType subscribes again, but no callbacks fire
            // until callers attach new ones.
            OnPayloadReady = null;
            _buyCallback = null;
        }

        public void RegisterProducts(List<string> productIds)
        {
        }

        public void BuyProduct(string productId, int storeId, string orderId, Action<bool> buyCallback)
        {
            // Only one callback is kept. A second BuyProduct before the first result replaces it,
            // and the earlier caller is never notified.
            _buyCallback = buyCallback;
            IapPurchaseRequestEvent.Buy(productId, storeId, orderId, RequestKey);
        }

        public void ConfirmPending()
        {
            // A null or empty product id means nothing is pending. The ids are cleared after
            // sending, so each purchase is confirmed only once.
            if (!string.IsNullOrEmpty(_pendingConfirmProductId))
            {
                IapPurchaseRequestEvent.Confirm(_pendingConfirmProductId, _pendingConfirmTransactionId);
                _pendingConfirmProductId = null;
                _pendingConfirmTransactionId = null;
            }
        }

        public void ClearPendingPurchase()
        {
            _pendingConfirmProductId = null;
            _pendingConfirmTransactionId = null;
            // Also clears the IapManager buy context stored under this key.
            Singleton<IapManager>.Inst.ClearBuyContext(RequestKey);
        }

        public void OnEventTrigger(IapPurchaseResultEvent e)
        {
            if (e.RequestKey != RequestKey)
                return;

            if (e.Success)
            {
                // The ids are stored before the callbacks run, so both the buy callback and
                // OnPayloadReady already see the updated LastTransactionId.
                _pendingConfirmProductId = e.ProductId;
                _pendingConfirmTransactionId = e.TransactionId;
                LastTransactionId = e.TransactionId;
                _buyCallback?.Invoke(true);
                OnPayloadReady?.Invoke(e.StoreId, e.OrderId, e.Token);
            }
            else
            {
                // A failed result leaves the pending ids untouched, so an earlier unconfirmed
                // purchase stays pending.
                _buyCallback?.Invoke(false);
            }
        }

        /// <summary>
        /// Returns a list with one code per product, in the same order. A null list gives an empty
        /// result. Any providerType other than "google" uses the iOS code for the current
        /// environment.
        /// </summary>
        public static List<string> SortProductCodes(List<ProductsInfo> products, string providerType)
        {
            var result = new List<string>();
            if (products == null) return result;
            for (int i = 0; i < products.Count; i++)
            {
                if (providerType == ProviderTypeGoogle)
                {
                    result.Add(products[i].AndroidProductCode);
                }
                else
                {
                    string code = "";
                    switch (Singleton<StaticData>.Inst.Environment)
                    {
                        case Utility.Environment.Local: code = products[i].IosProductDev; break;
                        case Utility.Environment.Dev:   code = products[i].IosProductQa; break;
                        case Utility.Environment.Prd:   code = products[i].IosProductPrd; break;
                    }
                    result.Add(code);
                }
            }
            return result;
        }
    }
}
