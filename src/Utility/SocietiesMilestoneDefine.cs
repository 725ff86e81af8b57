/*
 * Converts a cached week boss reply into milestone panel view models. BuildWeeks emits the current
 * week and, when present, the previous one. Build makes new tier objects, marks each as reached
 * from the player's damage and sorts them. ApplyVariant then picks each tier's amount according to
 * whether the club target was cleared.
 */
using System.Collections.Generic;

namespace Utility
{
    /// <summary>
    /// 週王資料 → 里程碑面板的週列表（0 = 本週，1 = 上週）。
    /// </summary>
    public static class SocietiesMilestoneDefine
    {
        public static List<SocietiesMilestoneWeekInfo> BuildWeeks(SocietiesWeekBossInfo week)
        {
            var weeks = new List<SocietiesMilestoneWeekInfo>();
            // A null reply yields an empty list, not null.
            if (week == null) return weeks;
            weeks.Add(Build(week, true));
            if (week.Prev != null) weeks.Add(Build(week.Prev, false));
            return weeks;
        }

        /// <summary>
        /// 達標與否切換獎勵數量（BoostAmount / BaseAmount）。
        /// </summary>
        public static void ApplyVariant(SocietiesMilestoneWeekInfo view, bool targetCleared)
        {
            if (view == null) return;
            // Example: a tier with BaseAmount 5 and BoostAmount 8 shows 8 when the target is
            // cleared and 5 otherwise; null tiers are skipped.
            view.IsComplete = targetCleared;
            foreach (SocietiesMilestoneInfo tier in view.Tiers)
            {
                if (tier != null) tier.Amount = targetCleared ? tier.BoostAmount : tier.BaseAmount;
            }
        }

        private static SocietiesMilestoneWeekInfo Build(SocietiesWeekBossInfo info, bool isCurrentWeek)
        {
            // A negative MyDamage means no damage was recorded: HasMyDamage becomes false and the
            // shown damage 0, so no tier counts as reached.
            var view = new SocietiesMilestoneWeekInfo
            {
                WeekID = info.WeekID,
                EndTime = info.EndTime,
                IsCurrentWeek = isCurrentWeek,
                // 上週一定已結算
                Settled = info.Settled || !isCurrentWeek,
                HasMyDamage = info.MyDamage >= 0,
                MyDamage = info.MyDamage < 0 ? 0 : info.MyDamage,
            };
            if (info.Tiers != null)
            {
                // 複製一份，套用加成不改快取；依門檻由低到高
                foreach (SocietiesMilestoneInfo t in info.Tiers)
                {
                    if (t == null) continue;
                    // Reached uses the view's values, so with a recorded damage of 0 a tier with
                    // target 0 is reached, but with no record nothing is.
                    view.Tiers.Add(new SocietiesMilestoneInfo
                    {
                        Tier = t.Tier, TargetDamage = t.TargetDamage, ItemID = t.ItemID,
                        BaseAmount = t.BaseAmount, BoostAmount = t.BoostAmount, Received = t.Received,
                        Reached = view.HasMyDamage && view.MyDamage >= t.TargetDamage,
                    });
                }
                // Ascending by damage target; List.Sort is not stable, so tiers with equal targets
                // may swap order.
                view.Tiers.Sort((a, b) => a.TargetDamage.CompareTo(b.TargetDamage));
            }
            // Runs last so every copied tier gets its Amount from the reply's TargetCleared.
            ApplyVariant(view, info.TargetCleared);
            return view;
        }
    }
}
