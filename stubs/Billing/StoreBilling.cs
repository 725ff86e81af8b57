// Stands in for the native store billing plugin (Google Play Billing / App Store in-app purchase).
// Off the device there is no store: every purchase is answered unpaid. Only a test's own call
// (PayNext) makes the next purchase answer paid; ReportUnfinished stands in for the store
// reporting a charged purchase that the game never finished.
using System;
using System.Collections.Generic;

namespace Billing
{
    public struct BillingResult
    {
        public bool Paid;
        public string ProductId;
        public string Token;
        public string TransactionId;
        public string Error;
    }

    public static class StoreBilling
    {
        static readonly Queue<BillingResult> paidAnswers = new Queue<BillingResult>();

        /// <summary>Transaction ids the game consumed (finished), in order.</summary>
        public static readonly List<string> Consumed = new List<string>();

        /// <summary>Purchases the store reports on its own (charged, never finished by the game).</summary>
        public static event Action<BillingResult> Unfinished;

        public static void Purchase(string store, string productId, Action<BillingResult> reply)
        {
            var r = paidAnswers.Count > 0 ? paidAnswers.Dequeue() : new BillingResult { Error = "unpaid" };
            r.ProductId = productId;
            reply?.Invoke(r);
        }

        public static void Consume(string productId, string transactionId)
        {
            Consumed.Add(transactionId);
        }

        /// <summary>Test only: the next purchase answers paid with this token and transaction.</summary>
        public static void PayNext(string token, string transactionId)
        {
            paidAnswers.Enqueue(new BillingResult { Paid = true, Token = token, TransactionId = transactionId });
        }

        /// <summary>Test only: the store reports a charged purchase that was never finished.</summary>
        public static void ReportUnfinished(string productId, string token, string transactionId)
        {
            Unfinished?.Invoke(new BillingResult { Paid = true, ProductId = productId, Token = token, TransactionId = transactionId });
        }
    }
}
