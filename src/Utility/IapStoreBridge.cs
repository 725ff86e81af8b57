/*
 * Connects the event system to StoreBilling. Purchase requests go to StoreBilling.Purchase, and
 * each callback is turned into an IapPurchaseResultEvent that keeps the request's store and key.
 * Confirm requests become StoreBilling.Consume. When a StoreEvent reports a reconnect, the bridge
 * asks for unfinished transactions, and those arrive through StoreBilling.Unfinished and are
 * passed to IapOrphanRecovery. Initialize and OnDestroyEvent attach and detach the same three
 * hooks.
 */
using Billing;
using Lobby;
using UnityEngine;
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 原生商店橋接：IapPurchaseRequestEvent 交給原生商店，結果以 IapPurchaseResultEvent 送出；
    /// 長連線（重）連上後向商店查詢已扣款未消耗的交易，交給 IapOrphanRecovery 補單。
    /// </summary>
    public class IapStoreBridge : IGameService, IInitializable, IDestroyable, IEventListener<IapPurchaseRequestEvent>, IEventListener<StoreEvent>
    {
        /// <summary>
        /// Decided once when the bridge is created: Apple only on an iPhone player, Google
        /// everywhere else. It is used for recovered transactions, which carry no store of their
        /// own.
        /// </summary>
        private readonly IapStore _store = Application.platform == RuntimePlatform.IPhonePlayer ? IapStore.Apple : IapStore.Google;

        public void Initialize(InitializeArgs args)
        {
            EventMGR.Subscribe<IapPurchaseRequestEvent>(this);
            EventMGR.Subscribe<StoreEvent>(this);
            // This is a static event, so OnDestroyEvent must remove the handler. Otherwise it
            // keeps firing after the bridge leaves the locator.
            StoreBilling.Unfinished += OnUnfinished;
        }

        public void OnDestroyEvent()
        {
            EventMGR.UnSubscribe<IapPurchaseRequestEvent>(this);
            EventMGR.UnSubscribe<StoreEvent>(this);
            StoreBilling.Unfinished -= OnUnfinished;
        }

        public void OnEventTrigger(IapPurchaseRequestEvent e)
        {
            if (e.Type == IapPurchaseRequestEventType.Confirm)
            {
                Debug.Log($"[IapStore] confirm productId={e.ProductId} txn={e.TransactionId}");
                StoreBilling.Consume(e.ProductId, e.TransactionId);
                // Confirm ends here, and the Store and RequestKey fields of the event are not
                // used.
                return;
            }
            IapStore store = e.Store;
            // Copied into locals so the callback, which runs later, reports the store and key of
            // this request.
            string key = e.RequestKey;
            StoreBilling.Purchase(store.ToString(), e.ProductId, CacheData.Inst.Account, r =>
            {
                var type = r.Paid ? IapPurchaseResultEventType.Paid : IapPurchaseResultEventType.Unpaid;
                // A null error becomes an empty string, which matches the default of Trigger.
                IapPurchaseResultEvent.Trigger(type, store, r.ProductId, r.Token, r.TransactionId, key, r.Error ?? "");
            });
        }

        public void OnEventTrigger(StoreEvent e)
        {
            if (e.Type == StoreType.OnReconnect)
            {
                // Only the reconnect kind triggers a query. Results do not come back here; they
                // arrive through OnUnfinished.
                StoreBilling.QueryUnfinished();
            }
        }

        private void OnUnfinished(BillingResult r)
        {
            // An unfinished transaction has no request key, so it goes to orphan recovery and not
            // to the result event.
            IapOrphanRecovery.Inst.Recover(_store, r.ProductId, r.Token, r.TransactionId);
        }
    }
}
