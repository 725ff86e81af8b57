// Stands in for the game server's store: the account's pending orders (placed and charged at the
// native store, not yet credited) and their checkout with the store's receipt token, which the
// billing stand-in must have issued for a paid purchase.
using System.Collections.Generic;
using System.Linq;
using Billing;
using Newtonsoft.Json.Linq;

public static partial class GameServer
{
    public class PendingOrder
    {
        public long StoreID;
        public string ProviderType;
        public string ProductCode;
    }

    public class StoreAccount
    {
        /// <summary>Placed and charged, not yet credited; a new account has none.</summary>
        public readonly List<PendingOrder> PendingOrders = new List<PendingOrder>();
        /// <summary>Credited by a checkout, in order.</summary>
        public readonly List<PendingOrder> Delivered = new List<PendingOrder>();
    }

    static readonly Dictionary<string, StoreAccount> StoreAccounts = new Dictionary<string, StoreAccount>();
    /// <summary>Receipt tokens already credited; a token credits once.</summary>
    public static readonly HashSet<string> UsedTokens = new HashSet<string>();
    static long lastStoreID = 1000;

    /// <summary>The store state of an account (created on first use).</summary>
    public static StoreAccount StoreOf(string account)
    {
        lock (StoreAccounts)
        {
            if (!StoreAccounts.TryGetValue(account, out var store)) StoreAccounts[account] = store = new StoreAccount();
            return store;
        }
    }

    static void RegisterStore()
    {
        // The game's order request is not in this part: a purchase that billing answers paid places the
        // pending order that the store would have placed for the account.
        StoreBilling.Charged += r =>
        {
            lock (StoreAccounts)
                StoreOf(r.Account ?? "").PendingOrders.Add(new PendingOrder { StoreID = ++lastStoreID, ProviderType = r.Store == "Apple" ? "apple" : "google", ProductCode = r.ProductId });
        };
        Targets["store|pendingList"] = (session, data) =>
        {
            JArray orders;
            lock (StoreAccounts) orders = JArray.FromObject(StoreOf(session.Account).PendingOrders);
            _ = session.Send("store|pendingList", new JObject
            {
                ["e"] = 0, ["ErrString"] = "", ["SourceKey"] = data["SourceKey"], ["Orders"] = orders,
            });
        };
        Targets["store|pendingCheck"] = (session, data) =>
        {
            var reply = Checkout(session.Account, (string)data["ProviderType"], (string)data["ProductCode"], (string)data["Token"], (long?)data["StoreID"] ?? 0);
            reply["SourceKey"] = data["SourceKey"];
            reply["TransactionID"] = data["TransactionID"];
            _ = session.Send("store|pendingCheck", reply);
        };
    }

    /// <summary>
    /// Credits the pending order (the given StoreID, or the first for the product when 0) with a token that
    /// billing issued for a paid purchase of the product by the account.
    /// </summary>
    static JObject Checkout(string account, string provider, string product, string token, long storeID)
    {
        lock (StoreAccounts)
        {
            if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(product))
                return Error("Param Error");
            if (UsedTokens.Contains(token))
                return Error("ThirdPartyToken Already Used");
            if (!StoreBilling.TryGetReceipt(token, out var receipt) || receipt.ProductId != product || receipt.Account != account)
                return Error("ThirdPartyToken Invalid");
            var store = StoreOf(account);
            var order = store.PendingOrders.FirstOrDefault(o => o.ProviderType == provider && o.ProductCode == product && (storeID == 0 || o.StoreID == storeID));
            if (order == null)
                return Error("Pending Order Not Found");
            store.PendingOrders.Remove(order);
            UsedTokens.Add(token);
            store.Delivered.Add(order);
            return new JObject { ["e"] = 0, ["ErrString"] = "", ["StoreID"] = order.StoreID, ["ProductCode"] = product };
        }
    }

    static JObject Error(string err) => new JObject { ["e"] = 1, ["ErrString"] = err };
}
