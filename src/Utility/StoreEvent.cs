using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 商城事件：購買回覆帶請求的 SourceKey 與購買後的數量
    /// </summary>
    public struct StoreEvent
    {
        public StoreType Type;
        public string SourceKey;
        public long Amount;

        public static void Trigger(StoreType type, string sourceKey = "", long amount = 0)
        {
            EventMGR.SendNotify(new StoreEvent { Type = type, SourceKey = sourceKey, Amount = amount });
        }
    }

    public enum StoreType
    {
        SkinBuyFinish,
        SkinBuyFail,
    }
}
