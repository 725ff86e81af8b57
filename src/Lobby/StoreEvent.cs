/*
 * Carries store notifications through EventMGR on one reused static value. The first Trigger sends
 * a type, key and error with Amount reset to 0. The second sends a key and an amount with the
 * error cleared. Null keys and errors become empty strings, so listeners can compare them without
 * null checks.
 */
using Utility.Event;

namespace Lobby
{
    /// <summary>
    /// 商店事件：pending 訂單清單、pending 補單結果、商店重連。
    /// SourceKey 為請求帶的 key（伺服器原樣回傳），ErrString 為錯誤字串。
    /// </summary>
    public struct StoreEvent
    {
        public StoreType Type;
        public string SourceKey;
        public string ErrString;
        /// <summary>購買後的數量（時裝券購買回覆）</summary>
        public long Amount;

        private static StoreEvent _event;

        public static void Trigger(StoreType type, string sourceKey = "", string errString = "")
        {
            _event.Type = type;
            _event.SourceKey = sourceKey ?? "";
            _event.ErrString = errString ?? "";
            // Reset so that an amount from an earlier purchase reply does not carry into this
            // event.
            _event.Amount = 0;
            EventMGR.SendNotify(_event);
        }

        public static void Trigger(StoreType type, string sourceKey, long amount)
        {
            _event.Type = type;
            _event.SourceKey = sourceKey ?? "";
            // Cleared so that an error from an earlier failure does not carry into this amount
            // reply.
            _event.ErrString = "";
            _event.Amount = amount;
            EventMGR.SendNotify(_event);
        }
    }

    public enum StoreType
    {
        /// <summary>商店連線恢復</summary>
        StoreReconnect,
        /// <summary>長連線重連完成</summary>
        OnReconnect,
        /// <summary>pending 清單回覆，資料在 StorePendingListComment.Last</summary>
        PendingListResult,
        /// <summary>pending 補單成功</summary>
        PendingCheckoutResult,
        /// <summary>pending 補單失敗（ErrString）</summary>
        PendingCheckoutError,
        SkinBuyFinish,
        SkinBuyFail,
    }
}
