using System;

namespace Utility
{
    /// <summary>self|prizeType 查詢的一項：獎勵種類 + 目標 ID</summary>
    [Serializable]
    public class PrizesTypeItemInput
    {
        public string PrizeType;
        public string TargetID;
    }
}
