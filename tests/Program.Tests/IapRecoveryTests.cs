using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BaseService;
using Billing;
using Lobby;
using Newtonsoft.Json.Linq;
using Utility;
using Utility.Event;
using Xunit;

namespace ProgramTests
{
    [Collection("Game")]
    public class IapRecoveryTests : IDisposable, IEventListener<StoreEvent>
    {
        const string Product = "limited_time_pack_first";
        const string ListTM = "store|pendingList", CheckTM = "store|pendingCheck";
        readonly GameFixture G;
        readonly Dictionary<string, Action<GameServer.Session, JObject>> real;
        /// <summary>The StoreID of each checkout the server received (0 = none).</summary>
        readonly List<long> checkouts = new List<long>();
        /// <summary>The ErrString of each checkout the server refused, as the game heard it.</summary>
        readonly List<string> refused = new List<string>();
        readonly GameServer.StoreAccount store;
        int lists;

        public IapRecoveryTests(GameFixture g)
        {
            G = g;
            var account = G.LoginAsGuest();
            // An item an earlier test left queued (one that failed midway) is sent again after this login, as after
            // any re-login: let it finish against the real targets before this test's own orders and counts.
            Assert.True(G.RunUntil(Idle), "recovery still busy after login");
            real = new Dictionary<string, Action<GameServer.Session, JObject>> { [ListTM] = GameServer.Targets[ListTM], [CheckTM] = GameServer.Targets[CheckTM] };
            Serve(ListTM, (s, d) => { lists++; real[ListTM](s, d); });
            Serve(CheckTM, (s, d) => { lock (checkouts) checkouts.Add((long?)d["StoreID"] ?? 0); real[CheckTM](s, d); });
            store = GameServer.StoreOf(account);
            G.Do(() => EventMGR.Subscribe<StoreEvent>(this));
        }

        public void Dispose()
        {
            G.Do(() => EventMGR.UnSubscribe<StoreEvent>(this));
            GameServer.Targets[ListTM] = real[ListTM];
            GameServer.Targets[CheckTM] = real[CheckTM];
        }

        void IEventListener<StoreEvent>.OnEventTrigger(StoreEvent e)
        {
            if (e.Type == StoreType.PendingCheckoutError) refused.Add(e.ErrString);
        }

        static bool Idle()
        {
            const BindingFlags f = BindingFlags.NonPublic | BindingFlags.Instance;
            var r = IapOrphanRecovery.Inst;
            return !(bool)typeof(IapOrphanRecovery).GetField("_processing", f).GetValue(r)
                && ((ICollection)typeof(IapOrphanRecovery).GetField("_queue", f).GetValue(r)).Count == 0;
        }

        /// <summary>cond stays false for half a second of real time (long enough for a round trip to the server).</summary>
        bool Never(Func<bool> cond) => !G.RunUntil(cond, 0.5);

        static void Serve(string tm, Action<GameServer.Session, JObject> f) => GameServer.Targets[tm] = f;

        /// <summary>
        /// The test makes billing pay the next purchase; the game buys through its store bridge and, its own checkout
        /// not being in this part, leaves the purchase unfinished. Returns the StoreID of the order it placed.
        /// </summary>
        long Pay(string token, string txn)
        {
            G.Do(() =>
            {
                StoreBilling.PayNext(token, txn);
                IapPurchaseRequestEvent.Purchase(IapStore.Google, Product, "test-buy");
            });
            return store.PendingOrders.Last().StoreID;
        }

        /// <summary>The store's own report of a purchase, outside any request (no RequestKey).</summary>
        static void Reported(string token, string txn) => IapPurchaseResultEvent.Trigger(IapPurchaseResultEventType.Paid, IapStore.Google, Product, token, txn);

        /// <summary>The game socket opens again, as after a re-login: the store bridge asks billing for unfinished purchases.</summary>
        void Reconnect() => G.Do(() => WebSocketService.Inst.Connect());

        bool Consumed(string txn, double seconds = 5) => G.RunUntil(() => StoreBilling.Consumed.Contains(txn), seconds);

        [Fact]
        public void F7_UnfinishedPurchaseIsRecoveredAfterReconnect_CreditedOnce()
        {
            var id = Pay("tok-f7", "txn-f7");
            Reconnect();
            Assert.True(Consumed("txn-f7"));
            Assert.Equal(new[] { id }, checkouts);
            Assert.Equal(new[] { id }, store.Delivered.Select(o => o.StoreID));
            Assert.Empty(store.PendingOrders);
            // The same receipt again is refused and credits nothing.
            G.Do(() => Reported("tok-f7", "txn-f7"));
            Assert.True(G.RunUntil(() => refused.Count == 1));
            Assert.Equal("ThirdPartyToken Already Used", refused[0]);
            Assert.Single(store.Delivered);
        }

        [Fact]
        public void F7_MadeUpReceiptIsRefused_NothingConfirmed()
        {
            var id = Pay("tok-paid", "txn-paid");
            G.Do(() => Reported("tok", "txn"));
            // Refused at the paid order, then once more by the delayed probe.
            Assert.True(G.RunUntil(() => refused.Count == 2 && Idle()));
            Assert.Equal(new[] { "ThirdPartyToken Invalid", "ThirdPartyToken Invalid" }, refused);
            Assert.DoesNotContain("txn", StoreBilling.Consumed);
            Assert.Equal(id, store.PendingOrders.Single().StoreID);
            Assert.Empty(store.Delivered);
            Reconnect();
            Assert.True(Consumed("txn-paid"));
        }

        [Fact]
        public void F7_DuplicateTransactionIsQueuedOnce_PurchaseWithoutTokenIsDropped()
        {
            Pay("tok-dup", "txn-dup");
            G.Do(() =>
            {
                Reported("tok-dup", "txn-dup");
                Reported("tok-dup", "txn-dup");
                Reported("", "txn-notoken");
            });
            Assert.True(Consumed("txn-dup"));
            Assert.True(Never(() => lists > 1));
            Assert.Equal(1, StoreBilling.Consumed.Count(t => t == "txn-dup"));
            Assert.Equal((1, 1), (lists, checkouts.Count));
        }

        [Fact]
        public void F7_CandidatesTriedInListOrder_ThenOneDelayedProbe()
        {
            var id = Pay("tok-cand", "txn-cand");
            // The apple order and the other product are no candidates; 9201 is listed twice.
            store.PendingOrders.AddRange(new[] { (9201L, "google", Product), (9202L, "apple", Product), (9203L, "google", "other"), (9201L, "google", Product) }
                .Select(o => new GameServer.PendingOrder { StoreID = o.Item1, ProviderType = o.Item2, ProductCode = o.Item3 }));
            Serve(CheckTM, (s, d) =>
            {
                long storeID = (long?)d["StoreID"] ?? 0;
                lock (checkouts) checkouts.Add(storeID);
                if (storeID != 0) _ = s.Send(CheckTM, new JObject { ["e"] = 1, ["ErrString"] = "Order Locked", ["SourceKey"] = d["SourceKey"] });
                else real[CheckTM](s, d);
            });
            Reconnect();
            Assert.True(G.RunUntil(() => checkouts.Count == 2));
            // Half a second of real time is at most about 4 s of game time: the probe is not out yet.
            Assert.True(Never(() => checkouts.Count > 2));
            Assert.Equal(new[] { id, 9201 }, checkouts);
            Assert.DoesNotContain("txn-cand", StoreBilling.Consumed);
            G.Run(7.5f);
            Assert.True(Consumed("txn-cand"));
            Assert.Equal(new[] { id, 9201, 0 }, checkouts);
            Assert.Equal(id, store.Delivered.Single().StoreID);
        }

        [Fact]
        public void F7_TimeoutRequeuesWithoutResend_ReconnectAndLoginResend()
        {
            Pay("tok-late", "txn-late");
            Serve(ListTM, (s, d) => lists++);
            Reconnect();
            Assert.True(G.RunUntil(() => lists == 1));
            // 30 s pass with no reply: the item is requeued and not sent again.
            G.Run(31f);
            Assert.True(Never(() => lists > 1));
            // Wake sends the requeued item; a reconnect while in flight requeues it under a new key and sends it again.
            G.Do(() => IapOrphanRecovery.Inst.Wake());
            Assert.True(G.RunUntil(() => lists == 2));
            G.Do(() => BaseServiceEvent.Trigger(BaseServiceEventType.RoomReconnect));
            Assert.True(G.RunUntil(() => lists == 3));
            // Logout keeps the item; the next login sends it (the store's report of it again is a duplicate).
            G.Do(() => WebSocketService.Inst.Close());
            Serve(ListTM, (s, d) => { lists++; real[ListTM](s, d); });
            Reconnect();
            Assert.True(Consumed("txn-late"));
            Assert.Equal(4, lists);
        }
    }
}
