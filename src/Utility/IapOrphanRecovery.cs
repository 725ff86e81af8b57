/*
 * Holds purchase receipts in a queue and submits them to the server one at a time. For each item
 * it first requests the pending store list with a fresh key, then tries the matching StoreIDs with
 * StorePendingCheckout, one after another. Responses are accepted only when their SourceKey
 * matches _inflightKey. A success, or a "token already used" error, triggers
 * IapPurchaseRequestEvent.Confirm and moves on; when all candidates fail, one delayed probe
 * without a StoreID is sent before the item is dropped. _inflightSeq rises with every request, so
 * timeout and probe tasks holding an older seq do nothing, and a timeout, Disable or room
 * reconnect puts the in-flight item back at the front of the queue.
 */
using System.Collections.Generic;
using BaseService;
using ClientMessageProtoData;
using Cysharp.Threading.Tasks;
using Lobby;
using UnityEngine;
using Utility.Event;
using Utility.Singleton;

namespace Utility
{
    /// <summary>原生內購已扣款但後端未入帳的訂單補單，完成後由 native Confirm 消耗。</summary>
    public class IapOrphanRecovery : Singleton<IapOrphanRecovery>,
        IEventListener<IapPurchaseResultEvent>, IEventListener<StoreEvent>, IEventListener<BaseServiceEvent>
    {
        /// <summary>
        /// FIFO of receipts still to submit. RequeueInflight rebuilds it to put an interrupted item
        /// back in front.
        /// </summary>
        private readonly Queue<PendingItem> _queue = new Queue<PendingItem>();
        /// <summary>
        /// Transaction IDs that are queued or in flight, used by Enqueue to reject duplicates.
        /// FinishInflight releases them, and RequeueInflight releases them when it discards an
        /// item.
        /// </summary>
        private readonly List<string> _submittedTransactionIds = new List<string>();
        /// <summary>
        /// Distinct StoreIDs from the pending list that match the in-flight provider and product.
        /// _storeIdIndex selects the one being checked out.
        /// </summary>
        private readonly List<long> _storeIdCandidates = new List<long>();
        /// <summary>
        /// True from dequeue until FinishInflight or RequeueInflight, so only one item is ever in
        /// flight.
        /// </summary>
        private bool _processing;
        private string _inflightTransactionId;
        private string _inflightProductId;
        /// <summary>
        /// Built as the prefix plus _inflightSeq: seq 3 gives "orphan3". A new key per request
        /// means replies to earlier requests no longer match.
        /// </summary>
        private string _inflightKey;
        private bool _active;
        private const string InflightKeyPrefix = "orphan";
        private int _inflightSeq;
        /// <summary>
        /// Checkout error text meaning the receipt was already redeemed, which is treated as
        /// delivered.
        /// </summary>
        private const string ErrStringTokenAlreadyUsed = "ThirdPartyToken Already Used";
        private const int RetryProbeDelaySeconds = 8;
        private const int InflightTimeoutSeconds = 30;
        /// <summary>
        /// Limits each item to a single delayed probe after its last candidate fails.
        /// </summary>
        private bool _retryProbeUsed;
        private InflightPhase _phase = InflightPhase.None;
        private IapStore _inflightStore;
        private string _inflightToken;
        private int _storeIdIndex;

        private enum InflightPhase { None, ListingStore, Checkout }

        private struct PendingItem
        {
            public IapStore Store;
            public string ProductId;
            public string Token;
            public string TransactionId;
        }

        public void Enable()
        {
            // Calling Enable twice does not subscribe twice.
            if (_active)
            {
                return;
            }
            _active = true;
            EventMGR.Subscribe<IapPurchaseResultEvent>(this);
            EventMGR.Subscribe<StoreEvent>(this);
            EventMGR.Subscribe<BaseServiceEvent>(this);
        }

        public void Disable()
        {
            if (!_active)
            {
                return;
            }
            _active = false;
            EventMGR.UnSubscribe<IapPurchaseResultEvent>(this);
            EventMGR.UnSubscribe<StoreEvent>(this);
            EventMGR.UnSubscribe<BaseServiceEvent>(this);
            // Disable keeps the queue. An in-flight item gets a new key and goes back to the
            // front, so replies to it are dropped and it is resent after the next Wake.
            if (_processing)
            {
                Debug.LogWarning($"[IapOrphanRecovery] 登出時有在途補單，放回佇列待重登後重送 productId={_inflightProductId} phase={_phase}");
                RequeueInflight();
            }
            if (_queue.Count > 0)
            {
                Debug.LogWarning($"[IapOrphanRecovery] 登出停用，保留 {_queue.Count} 筆待補單到重登後");
            }
        }

        /// <summary>重登後補單流程的入口。</summary>
        public void Wake()
        {
            // Starts the next item only if none is in flight, the queue is non-empty and the
            // socket is open.
            TryProcessNext();
        }

        public void OnEventTrigger(BaseServiceEvent e)
        {
            // Only RoomReconnect while active is handled. Any in-flight item is voided with a new
            // key and resent from the start.
            if (e.Type != BaseServiceEventType.RoomReconnect || !_active)
            {
                return;
            }
            if (_processing)
            {
                Debug.LogWarning($"[IapOrphanRecovery] 重連時有在途補單，作廢後放回佇列重送 productId={_inflightProductId} phase={_phase}");
                RequeueInflight();
            }
            TryProcessNext();
        }

        /// <summary>原生端未帶 RequestKey 的成功扣款結果：直接入佇列。</summary>
        public void OnEventTrigger(IapPurchaseResultEvent e)
        {
            // No _active check is needed here, because this listener is subscribed only between
            // Enable and Disable.
            if (e.RequestKey != null)
            {
                return;
            }
            if (!e.Success)
            {
                return;
            }
            Enqueue(e.Store, e.ProductId, e.Token, e.TransactionId);
        }

        /// <summary>外部確認可補單的扣款交易入佇列。</summary>
        public void Recover(IapStore store, string productId, string token, string transactionId)
        {
            // Recoveries requested while inactive are dropped, not stored.
            if (!_active)
            {
                return;
            }
            Enqueue(store, productId, token, transactionId);
        }

        private void Enqueue(IapStore store, string productId, string token, string transactionId)
        {
            // An item without a product or token cannot be submitted, so it is logged and never
            // queued.
            if (string.IsNullOrEmpty(productId) || string.IsNullOrEmpty(token))
            {
                Debug.LogError($"[IapOrphanRecovery] 補單來源缺資料，略過 productId='{productId}' tokenEmpty={string.IsNullOrEmpty(token)}");
                return;
            }
            // Items with an empty transaction ID cannot be de-duplicated and are always queued.
            if (!string.IsNullOrEmpty(transactionId) && _submittedTransactionIds.Contains(transactionId))
            {
                Debug.LogWarning($"[IapOrphanRecovery] 同一交易已有在途補單，略過 txn={transactionId} productId={productId}");
                return;
            }
            if (!string.IsNullOrEmpty(transactionId))
            {
                _submittedTransactionIds.Add(transactionId);
            }
            _queue.Enqueue(new PendingItem { Store = store, ProductId = productId, Token = token, TransactionId = transactionId });
            TryProcessNext();
        }

        public void OnEventTrigger(StoreEvent e)
        {
            // Store reconnect events only restart processing; they do not void the in-flight item.
            if (e.Type == StoreType.StoreReconnect || e.Type == StoreType.OnReconnect)
            {
                TryProcessNext();
                return;
            }
            // All other store events matter only while an item is in flight.
            if (!_processing)
            {
                return;
            }
            if (e.Type == StoreType.PendingListResult)
            {
                if (_phase != InflightPhase.ListingStore)
                {
                    return;
                }
                // A list result with an empty SourceKey is accepted; one with another key is
                // ignored.
                if (!string.IsNullOrEmpty(e.SourceKey) && !string.Equals(e.SourceKey, _inflightKey))
                {
                    return;
                }
                // The list is read from StorePendingListComment.Last, not from the event.
                OnPendingListForInflight(StorePendingListComment.Last);
                return;
            }
            // 依 SourceKey 比對在途筆，不符者丟棄。
            if (e.Type == StoreType.PendingCheckoutResult || e.Type == StoreType.PendingCheckoutError)
            {
                if (_phase != InflightPhase.Checkout)
                {
                    return;
                }
                // A checkout reply without a SourceKey is logged and still handled as the reply
                // for the in-flight item.
                if (string.IsNullOrEmpty(e.SourceKey))
                {
                    Debug.LogWarning($"[IapOrphanRecovery] 補單回應未帶 source key，無法比對在途筆 inflight={_inflightKey}");
                }
                else if (!string.Equals(e.SourceKey, _inflightKey))
                {
                    Debug.LogWarning($"[IapOrphanRecovery] 丟棄非本筆的補單回應 got={e.SourceKey} inflight={_inflightKey}");
                    return;
                }
            }
            switch (e.Type)
            {
                case StoreType.PendingCheckoutResult:
                    // The transaction ID may be null here; Confirm is still sent when a product ID
                    // exists.
                    if (!string.IsNullOrEmpty(_inflightProductId))
                    {
                        IapPurchaseRequestEvent.Confirm(_inflightProductId, _inflightTransactionId);
                    }
                    FinishInflight();
                    break;
                case StoreType.PendingCheckoutError:
                    if (string.Equals(e.ErrString, ErrStringTokenAlreadyUsed))
                    {
                        // Confirm is sent only when both the transaction and product IDs are
                        // present, but the item is finished in every case.
                        if (string.IsNullOrEmpty(_inflightTransactionId))
                        {
                            Debug.LogWarning($"[IapOrphanRecovery] 補單回報收據已核銷但交易 ID 為空，不 Confirm productId={_inflightProductId}");
                        }
                        else if (!string.IsNullOrEmpty(_inflightProductId))
                        {
                            Debug.LogWarning($"[IapOrphanRecovery] 補單回報收據已核銷，視為已發貨並 Confirm productId={_inflightProductId} txn={_inflightTransactionId}");
                            IapPurchaseRequestEvent.Confirm(_inflightProductId, _inflightTransactionId);
                        }
                        FinishInflight();
                        break;
                    }

                    // 換下一個 candidate, 用完則視為失敗結束
                    if (_storeIdIndex + 1 < _storeIdCandidates.Count)
                    {
                        // With candidates [11, 22] at index 0, an error moves on to 22. An error
                        // on 22 falls through to the probe.
                        _storeIdIndex++;
                        SendInflightCheckout();
                        break;
                    }
                    // 最後 candidate 也失敗：延遲後重打一次探詢（probe)。
                    if (!_retryProbeUsed && _storeIdCandidates.Count > 0)
                    {
                        // Phase None plus a new key makes any late reply to the failed checkout be
                        // ignored, and the old timeout watcher exits. With no candidates, the
                        // StoreID-less checkout has already served as the probe, so the item
                        // finishes instead.
                        _retryProbeUsed = true;
                        _phase = InflightPhase.None;
                        NextInflightKey();
                        DelayedProbeAsync(_inflightSeq).Forget();
                        break;
                    }
                    // Final failure: the item is dropped without Confirm and its transaction ID is
                    // released.
                    FinishInflight();
                    break;
            }
        }

        private void OnPendingListForInflight(StorePendingListInfo list)
        {
            _storeIdCandidates.Clear();
            _storeIdIndex = 0;
            string provider = ProviderOf(_inflightStore);
            // Candidates are collected only from a list with e == 0 and no ErrString; otherwise
            // the list stays empty.
            if (list != null && list.e == 0 && string.IsNullOrEmpty(list.ErrString) && list.Orders != null)
            {
                for (int i = 0; i < list.Orders.Count; i++)
                {
                    StorePendingOrder order = list.Orders[i];
                    // Skips null orders, non-positive StoreIDs, and orders for another provider or
                    // product.
                    if (order == null || order.StoreID <= 0
                        || !string.Equals(order.ProviderType, provider)
                        || !string.Equals(order.ProductCode, _inflightProductId))
                    {
                        continue;
                    }
                    if (!_storeIdCandidates.Contains(order.StoreID))
                    {
                        _storeIdCandidates.Add(order.StoreID);
                    }
                }
            }
            if (_storeIdCandidates.Count == 0)
            {
                Debug.LogWarning(
                    $"[IapOrphanRecovery] pending 清單查無對應訂單，改不帶 StoreID 送一次 checkout 確認是否已核銷 provider={provider} productId={_inflightProductId} listErr={list?.e}");
            }
            // With no candidates, the checkout is sent with StoreID 0 to learn whether the receipt
            // was already redeemed.
            SendInflightCheckout();
        }

        /// <summary>依 _storeIdCandidates[_storeIdIndex] 送 Pending_Check；空清單送 0 不帶 StoreID。</summary>
        private void SendInflightCheckout()
        {
            _phase = InflightPhase.Checkout;
            // Each send gets a new key and its own timeout watcher, and the earlier watcher
            // becomes stale through the seq change.
            NextInflightKey();
            // An index past the end of the list sends 0, meaning no StoreID.
            long storeID = _storeIdIndex < _storeIdCandidates.Count ? _storeIdCandidates[_storeIdIndex] : 0L;
            ClientSend.Inst.StorePendingCheckout(ProviderOf(_inflightStore), _inflightProductId, _inflightToken, _inflightKey, _inflightTransactionId, storeID);
            WatchInflightTimeoutAsync(_inflightSeq).Forget();
        }

        /// <summary>等 8 秒後不帶 StoreID 再送一次 checkout 探詢；連線未就緒則放回佇列。</summary>
        private async UniTaskVoid DelayedProbeAsync(int seq)
        {
            // Passing true ignores Time.timeScale, so the wait is in real time.
            await UniTask.Delay(System.TimeSpan.FromSeconds(RetryProbeDelaySeconds), true);
            // A Disable, finish, requeue or newer request since scheduling makes this probe stale.
            if (!_active || !_processing || seq != _inflightSeq)
            {
                return;
            }
            if (WebSocketService.Inst == null || !WebSocketService.Inst.IsOpen)
            {
                Debug.LogWarning($"[IapOrphanRecovery] 延遲探詢時連線未就緒，放回佇列等重連後重送 productId={_inflightProductId}");
                RequeueInflight();
                return;
            }
            Debug.LogWarning($"[IapOrphanRecovery] 候選 StoreID 皆失敗，延遲 {RetryProbeDelaySeconds}s 後探詢收據是否已核銷 productId={_inflightProductId}");
            // Setting the index to Count makes SendInflightCheckout send StoreID 0.
            _storeIdIndex = _storeIdCandidates.Count;
            SendInflightCheckout();
        }

        private void NextInflightKey()
        {
            _inflightSeq++;
            _inflightKey = $"{InflightKeyPrefix}{_inflightSeq}";
        }

        private static string ProviderOf(IapStore store)
        {
            // Any store other than Apple maps to "google".
            return store == IapStore.Apple ? "apple" : "google";
        }

        private void TryProcessNext()
        {
            if (_processing)
            {
                return;
            }
            if (_queue.Count == 0)
            {
                return;
            }
            if (WebSocketService.Inst == null || !WebSocketService.Inst.IsOpen)
            {
                return;
            }
            // Per-item state is reset before the list request, so nothing from the previous item
            // leaks into its lookup.
            _processing = true;
            PendingItem item = _queue.Dequeue();
            _inflightProductId = item.ProductId;
            _inflightTransactionId = item.TransactionId;
            _inflightStore = item.Store;
            _inflightToken = item.Token;
            _storeIdCandidates.Clear();
            _storeIdIndex = 0;
            _retryProbeUsed = false;
            _phase = InflightPhase.ListingStore;
            NextInflightKey();
            ClientSend.Inst.StorePendingList(_inflightKey);
            WatchInflightTimeoutAsync(_inflightSeq).Forget();
        }

        /// <summary>在途筆放回佇列最前端，等重連或喚醒後重送。</summary>
        private void RequeueInflight()
        {
            // The item is captured before the fields are cleared below.
            PendingItem item = new PendingItem
            {
                Store = _inflightStore,
                ProductId = _inflightProductId,
                Token = _inflightToken,
                TransactionId = _inflightTransactionId
            };
            // Bumping the seq makes pending timeout and probe tasks exit and stops late replies
            // from matching.
            NextInflightKey();
            _inflightTransactionId = null;
            _inflightProductId = null;
            _inflightKey = null;
            ResetInflightLookup();
            _processing = false;
            // An item without a product or token is discarded here and its transaction ID
            // released.
            if (string.IsNullOrEmpty(item.ProductId)
                || string.IsNullOrEmpty(item.Token))
            {
                if (!string.IsNullOrEmpty(item.TransactionId))
                {
                    _submittedTransactionIds.Remove(item.TransactionId);
                }
                return;
            }
            // Queue has no push-front, so the queue is rebuilt with the interrupted item first.
            PendingItem[] remaining = _queue.ToArray();
            _queue.Clear();
            _queue.Enqueue(item);
            for (int i = 0; i < remaining.Length; i++)
            {
                _queue.Enqueue(remaining[i]);
            }
        }

        private async UniTaskVoid WatchInflightTimeoutAsync(int seq)
        {
            await UniTask.Delay(System.TimeSpan.FromSeconds(InflightTimeoutSeconds), true);
            if (!_active || !_processing || seq != _inflightSeq)
            {
                return;
            }
            // After requeueing, processing is not restarted; the item waits for Wake or a
            // reconnect event.
            Debug.LogWarning($"[IapOrphanRecovery] 在途補單逾時 {InflightTimeoutSeconds}s，放回佇列（不續送，等下次喚醒）productId={_inflightProductId}");
            RequeueInflight();
        }

        private void FinishInflight()
        {
            // The ID is released so the same transaction can be recovered again later.
            if (!string.IsNullOrEmpty(_inflightTransactionId))
            {
                _submittedTransactionIds.Remove(_inflightTransactionId);
            }
            _inflightTransactionId = null;
            _inflightProductId = null;
            _inflightKey = null;
            ResetInflightLookup();
            _processing = false;
            // Moves straight on to the next queued item.
            TryProcessNext();
        }

        private void ResetInflightLookup()
        {
            // Clears the per-item lookup state shared by FinishInflight and RequeueInflight.
            _phase = InflightPhase.None;
            _retryProbeUsed = false;
            _inflightToken = null;
            _storeIdCandidates.Clear();
            _storeIdIndex = 0;
        }
    }
}
