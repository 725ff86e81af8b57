/*
 * One settlement reward entry, held as a plain serializable record with only public fields.
 */
using System;

namespace QUAMEDOR
{
    /// <summary>
    /// 結算獎勵一筆：PrizeType（道具種類）、TargetID、Amount。
    /// </summary>
    [Serializable]
    public class ResultAward
    {
        public string PrizeType;
        public string TargetID;
        public int Amount;
    }
}
