/*
 * Serializable request entry that pairs a prize type and target ID with a long amount.
 */
using System;

namespace Utility
{
    /// <summary>
    /// 查詢道具數量的請求項
    /// </summary>
    [Serializable]
    public class PrizesTypeItemInput
    {
        public string PrizeType;
        public string TargetID;
        public long Amount;
    }
}
