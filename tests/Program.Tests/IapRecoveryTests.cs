using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BaseService;
using Billing;
using Newtonsoft.Json.Linq;
using Utility;
using Xunit;

namespace ProgramTests
{
    [Collection("Game")]
    public class IapRecoveryTests : IDisposable
    {
        const string Product = "limited_time_pack_first";
        const string ListTM = "store|pendingList", CheckTM = "store|pendingCheck";
        readonly GameFixture G;
        readonly Dictionary<string, Action<GameServer.Session, JObject>> real;
        /// <summary>The StoreID of each checkout the server received (0 = none).</summary>
        readonly List<long> checkouts = new List<long>();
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
            store.PendingOrders.Clear();
        }

        public void Dispose()
        {
            GameServer.Targets[ListTM] = real[ListTM];
            GameServer.Targets[CheckTM] = real[CheckTM];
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

        void Orders(params (long id, string provider, string product)[] orders)
        {
            store.PendingOrders.AddRange(orders.Select(o => new GameServer.PendingOrder { StoreID = o.id, ProviderType = o.provider, ProductCode = o.product }));
        }

        bool Consumed(string txn, double seconds = 5) => G.RunUntil(() => StoreBilling.Consumed.Contains(txn), seconds);

        [Fact]
        public void F7_UnfinishedPurchaseIsCheckedOutAgainstItsPendingOrderAndConfirmed()
        {
            Orders((1001, "google", Product));
            G.Do(() => StoreBilling.ReportUnfinished(Product, "tok-f7", "txn-f7"));
            Assert.True(Consumed("txn-f7"));
            Assert.Equal(new long[] { 1001 }, checkouts);
            Assert.Contains(store.Delivered, o => o.StoreID == 1001);
            Assert.Empty(store.PendingOrders);
        }

        [Fact]
        public void F7_DuplicateTransactionIsQueuedOnce_PurchaseWithoutTokenIsDropped()
        {
            Orders((1101, "google", Product));
            G.Do(() =>
            {
                StoreBilling.ReportUnfinished(Product, "tok-dup", "txn-dup");
                StoreBilling.ReportUnfinished(Product, "tok-dup", "txn-dup");
                StoreBilling.ReportUnfinished(Product, "", "txn-notoken");
            });
            Assert.True(Consumed("txn-dup"));
            Assert.True(Never(() => lists > 1));
            Assert.Equal(1, StoreBilling.Consumed.Count(t => t == "txn-dup"));
            Assert.Equal((1, 1), (lists, checkouts.Count));
        }

        [Fact]
        public void F7_CandidatesTriedInListOrder_ThenOneDelayedProbe()
        {
            // The apple order and the other product are no candidates; 1201 is listed twice.
            Orders((1201, "google", Product), (1202, "apple", Product), (1203, "google", "other"), (1201, "google", Product), (1204, "google", Product));
            Serve(CheckTM, (s, d) =>
            {
                long id = (long?)d["StoreID"] ?? 0;
                lock (checkouts) checkouts.Add(id);
                if (id != 0) _ = s.Send(CheckTM, new JObject { ["e"] = 1, ["ErrString"] = "Order Locked", ["SourceKey"] = d["SourceKey"] });
                else real[CheckTM](s, d);
            });
            G.Do(() => StoreBilling.ReportUnfinished(Product, "tok-cand", "txn-cand"));
            Assert.True(G.RunUntil(() => checkouts.Count == 2));
            // Half a second of real time is at most about 4 s of game time: the probe is not out yet.
            Assert.True(Never(() => checkouts.Count > 2));
            Assert.Equal(new long[] { 1201, 1204 }, checkouts);
            Assert.DoesNotContain("txn-cand", StoreBilling.Consumed);
            G.Run(7.5f);
            Assert.True(Consumed("txn-cand"));
            Assert.Equal(new long[] { 1201, 1204, 0 }, checkouts);
        }

        [Fact]
        public void F7_TokenAlreadyUsedIsConfirmedWithoutCredit()
        {
            Orders((1301, "google", Product));
            GameServer.UsedTokens.Add("tok-used");
            G.Do(() => StoreBilling.ReportUnfinished(Product, "tok-used", "txn-used"));
            Assert.True(Consumed("txn-used"));
            Assert.Single(store.PendingOrders);
            Assert.DoesNotContain(store.Delivered, o => o.StoreID == 1301);
        }

        [Fact]
        public void F7_TimeoutRequeuesWithoutResend_ReconnectAndLoginResend()
        {
            Orders((1401, "google", Product));
            Serve(ListTM, (s, d) => lists++);
            G.Do(() => StoreBilling.ReportUnfinished(Product, "tok-late", "txn-late"));
            Assert.True(G.RunUntil(() => lists == 1));
            // 30 s pass with no reply: the item is requeued and not sent again.
            G.Run(31f);
            Assert.True(Never(() => lists > 1));
            // Wake sends the requeued item; a reconnect while in flight requeues it under a new key and sends it again.
            G.Do(() => IapOrphanRecovery.Inst.Wake());
            Assert.True(G.RunUntil(() => lists == 2));
            G.Do(() => BaseServiceEvent.Trigger(BaseServiceEventType.RoomReconnect));
            Assert.True(G.RunUntil(() => lists == 3));
            // Logout keeps the item; the next login sends it.
            G.Do(() => WebSocketService.Inst.Close());
            Serve(ListTM, (s, d) => { lists++; real[ListTM](s, d); });
            G.Do(() => WebSocketService.Inst.Connect());
            Assert.True(Consumed("txn-late"));
            Assert.Equal(4, lists);
        }
    }
}
