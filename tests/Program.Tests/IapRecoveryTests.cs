using System;
using System.Collections.Generic;
using System.Linq;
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
            real = new Dictionary<string, Action<GameServer.Session, JObject>> { [ListTM] = GameServer.Targets[ListTM], [CheckTM] = GameServer.Targets[CheckTM] };
            Serve(ListTM, (s, d) => { lists++; real[ListTM](s, d); });
            Serve(CheckTM, (s, d) => { lock (checkouts) checkouts.Add((long?)d["StoreID"] ?? 0); real[CheckTM](s, d); });
            store = GameServer.StoreOf(G.LoginAsGuest());
            store.PendingOrders.Clear();
            G.Run(0.2f);
        }

        public void Dispose()
        {
            GameServer.Targets[ListTM] = real[ListTM];
            GameServer.Targets[CheckTM] = real[CheckTM];
        }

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
            G.Run(0.5f);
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
            G.Run(1f);
            Assert.Equal(new long[] { 1201, 1204 }, checkouts);
            Assert.False(StoreBilling.Consumed.Contains("txn-cand"));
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
            G.Run(31f);
            Assert.Equal(1, lists);
            // Reconnect while in flight: requeued under a new key and sent again.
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
