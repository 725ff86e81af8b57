/*
 * Plain data for the milestone panel: one object per damage tier and one per week holding its
 * tiers. SocietiesMilestoneDefine fills them and computes Amount and Reached itself rather than
 * copying them from the reply.
 */
using System;
using System.Collections.Generic;

namespace Utility
{
    /// <summary>
    /// 里程碑一階：傷害門檻與碎片獎勵（Amount 依社團是否達標取 BaseAmount 或 BoostAmount）。
    /// </summary>
    [Serializable]
    public class SocietiesMilestoneInfo
    {
        public int Tier;
        public long TargetDamage;
        public int ItemID;
        public int BaseAmount;
        public int BoostAmount;
        /// <summary>
        /// Derived field, only valid after ApplyVariant has run.
        /// </summary>
        public int Amount;
        public bool Received;
        public bool Reached;
    }

    /// <summary>
    /// 里程碑面板的一週（本週 / 上週）。
    /// </summary>
    public class SocietiesMilestoneWeekInfo
    {
        public long WeekID;
        public long EndTime;
        public bool IsCurrentWeek;
        public bool Settled;
        public bool IsComplete;
        public bool HasMyDamage;
        public long MyDamage;
        public List<SocietiesMilestoneInfo> Tiers = new List<SocietiesMilestoneInfo>();

        /// <summary>已結算且有已達成未領取的階</summary>
        public bool HasRedeemable => Settled && Tiers.Exists(t => t != null && t.Reached && !t.Received);
    }
}
