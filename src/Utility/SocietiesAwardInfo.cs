using System;

namespace Utility
{
    /// <summary>
    /// 社團獎勵一項：PrizeType 獎勵類型、TargetID 目標、Amount 數量
    /// </summary>
    [Serializable]
    public class SocietiesAwardInfo
    {
        public string PrizeType;
        public string TargetID;
        public int Amount;
    }
}
