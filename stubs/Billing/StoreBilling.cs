// Stands in for the native store billing plugin (Google Play Billing / App Store in-app purchase).
// Off the device there is no store: every purchase is answered unpaid. Only a test's own call
// (PayNext) makes the next purchase answer paid. A paid purchase stays unfinished until the game
// consumes it; the store reports its unfinished purchases when the game asks (QueryUnfinished), and
// tells whether it issued a receipt token (TryGetReceipt, the receipt check of the game's server).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Billing
{
    public struct BillingResult
    {
        public bool Paid;
        public string ProductId;
        public string Token;
        public string TransactionId;
        public string Error;
        public string Store;
        /// <summary>The game account the purchase was made for (the store's obfuscated account id).</summary>
        public string Account;
    }

    public static class StoreBilling
    {
        static readonly Queue<BillingResult> paidAnswers = new Queue<BillingResult>();
        /// <summary>The purchases answered paid, by receipt token.</summary>
        static readonly Dictionary<string, BillingResult> receipts = new Dictionary<string, BillingResult>();

        /// <summary>Transaction ids the game consumed (finished), in order.</summary>
        public static readonly List<string> Consumed = new List<string>();

        /// <summary>Purchases the store reports when asked: charged, never finished by the game.</summary>
        public static event Action<BillingResult> Unfinished;

        /// <summary>A purchase was answered paid (the game server stand-in places its order).</summary>
        public static event Action<BillingResult> Charged;

        public static void Purchase(string store, string productId, string account, Action<BillingResult> reply)
        {
            var r = paidAnswers.Count > 0 ? paidAnswers.Dequeue() : new BillingResult { Error = "unpaid" };
            r.ProductId = productId;
            if (r.Paid)
            {
                r.Store = store;
                r.Account = account;
                lock (receipts) receipts[r.Token] = r;
                Charged?.Invoke(r);
            }
            reply?.Invoke(r);
        }

        public static void Consume(string productId, string transactionId)
        {
            Consumed.Add(transactionId);
        }

        /// <summary>Reports each paid purchase that the game has not consumed.</summary>
        public static void QueryUnfinished()
        {
            BillingResult[] unfinished;
            lock (receipts) unfinished = receipts.Values.Where(r => !Consumed.Contains(r.TransactionId)).ToArray();
            foreach (var r in unfinished) Unfinished?.Invoke(r);
        }

        /// <summary>The paid purchase that issued this receipt token; false for a token this store never issued.</summary>
        public static bool TryGetReceipt(string token, out BillingResult receipt)
        {
            lock (receipts) return receipts.TryGetValue(token ?? "", out receipt);
        }

        /// <summary>Test only: the next purchase answers paid with this token and transaction.</summary>
        public static void PayNext(string token, string transactionId)
        {
            paidAnswers.Enqueue(new BillingResult { Paid = true, Token = token, TransactionId = transactionId });
        }
    }
}
