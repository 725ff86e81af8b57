/*
 * Turns club boss data into display text, grades and reward figures for the day and week boss
 * screens. Grading scales the remaining HP to basis points and compares it with per-rank limits
 * from ClubSettingTable. RankName, RankOf, RankBadgeSpriteName and GradeOf all share the RankNames
 * table, so rank numbers and letters stay aligned everywhere. Difficulty and medal rewards come
 * from ClubDayBossTable, first by day boss ID and then by that boss's group. The class keeps no
 * mutable state, and table data is read again on each call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Public.Tools;
using Utility.Localization;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 社團首領（日王/週王）的文案、評級與獎勵換算。
    /// 評級 1..4（4 最高）：剩餘血量比 ≤ MINOR_GRADE_DMG_PCT[rank-1]（萬分比）即達成；0 = 未達成。
    /// </summary>
    public static class SocietiesBossDefine
    {
        /// <summary>
        /// Index 0 is empty so a rank number indexes its letter directly: 1 → C, 4 → S.
        /// </summary>
        private static readonly string[] RankNames = { "", "C", "B", "A", "S" };
        private static readonly string[] DifficultyNames = { "普通", "困難", "地獄" };
        private const string None = "—";

        /// <summary>訊息表（在地化字串，鍵為訊息編號）；無此字串回傳 fallback。</summary>
        public static string Msg(int id, string fallback)
        {
            // The message number becomes the lookup key in invariant digits; a null or empty
            // result falls back to the caller's text.
            string text = MonoSingleton<LocalizationMGR>.Inst.GetLocalizedString(id.ToString(CultureInfo.InvariantCulture));
            return string.IsNullOrEmpty(text) ? fallback : text;
        }

        public static long ServerNowMs()
        {
            // Returns 0 when no ServerTimeStamp service is registered, so 0 means the server time
            // is unavailable.
            return GeneralServiceLocator.Inst.TryGetService(out ServerTimeStamp time) ? time.GetTimeStamp() : 0;
        }

        public static string DamageText(long damage)
        {
            // Negative values print as 0, and the invariant N0 format groups thousands with commas
            // and drops decimals, e.g. 1234567 → "1,234,567".
            return Math.Max(0, damage).ToString("N0", CultureInfo.InvariantCulture);
        }

        /// <summary>倒數：1d 02:03:04 / 02:03:04</summary>
        public static string DayClockText(long ms)
        {
            // Negative input is clamped to zero. Example: 93784000 ms is 1 day, 2 h, 3 m, 4 s,
            // giving "1d 02:03:04"; anything under a day omits the day part.
            TimeSpan t = TimeSpan.FromMilliseconds(Math.Max(0, ms));
            string clock = $"{t.Hours:00}:{t.Minutes:00}:{t.Seconds:00}";
            return t.Days > 0 ? $"{t.Days}d {clock}" : clock;
        }

        #region 難度與獎勵
        public static int DifficultyOfDayBossID(long dayBossID)
        {
            // The ID is narrowed to int for the table lookup; an unknown ID yields difficulty 0,
            // which DifficultyName renders as empty.
            return Singleton<ClubDayBossTable>.Inst.FindByID((int)dayBossID)?.DIFFICULTY ?? 0;
        }

        public static string DifficultyName(int tier)
        {
            // Tier is 1-based: 1..3 pick the three names, and anything else, including 0 from a
            // missing boss, gives an empty string.
            return tier >= 1 && tier <= DifficultyNames.Length ? DifficultyNames[tier - 1] : string.Empty;
        }

        /// <summary>
        /// 同組日王難度 1..3 的獎章獎勵；第 i 列 = 難度 i+1，欄 = 評級 1..4。找不到的難度為 null。
        /// </summary>
        public static List<long[]> RewardMatrixOfDayBoss(long dayBossID)
        {
            // Always three slots, one per difficulty, so callers can index 0..2 even when the boss
            // or some rows are missing.
            var matrix = new List<long[]> { null, null, null };
            ClubDayBossTable table = Singleton<ClubDayBossTable>.Inst;
            ClubDayBossClass boss = table.FindByID((int)dayBossID);
            if (boss == null) return matrix;
            // Every row in the given boss's group fills the slot of its own difficulty; rows
            // outside 1..3 or without rewards are skipped, and if two rows share a difficulty the
            // later one wins.
            foreach (ClubDayBossClass row in table.FindByGroup(boss.GROUP_ID))
            {
                if (row.DIFFICULTY >= 1 && row.DIFFICULTY <= 3 && row.MEDAL_REWARD != null)
                    matrix[row.DIFFICULTY - 1] = row.MEDAL_REWARD;
            }
            return matrix;
        }

        public static string RewardCellText(List<long[]> matrix, int tierIndex, int rank)
        {
            // tierIndex is 0-based (difficulty minus one) while rank is 1-based. Example: with a
            // row {0, 10, 20, 30}, rank 3 prints "×20" and rank 1 prints "—", because zero or
            // missing rewards show the placeholder.
            long[] rewards = matrix != null && tierIndex >= 0 && tierIndex < matrix.Count ? matrix[tierIndex] : null;
            if (rewards == null || rank < 1 || rank > rewards.Length || rewards[rank - 1] <= 0) return None;
            return "×" + rewards[rank - 1].ToString("N0", CultureInfo.InvariantCulture);
        }
        #endregion

        #region 評級
        /// <summary>
        /// Per-rank remaining-HP limits in basis points, index 0 for rank 1; null when the setting
        /// table or its row is absent, which makes GradeOf return 0.
        /// </summary>
        private static int[] Thresholds => Singleton<ClubSettingTable>.Inst?.Setting?.MINOR_GRADE_DMG_PCT;

        public static string RankName(int rank)
        {
            // Accepts only 1..4; 0 (unreached) and out-of-range values give an empty string.
            return rank >= 1 && rank < RankNames.Length ? RankNames[rank] : string.Empty;
        }

        public static string UnreachedName()
        {
            return "未達成";
        }

        /// <summary>伺服器給的評級字（S/A/B/C）→ 1..4；其他為 0</summary>
        public static int RankOf(string grade)
        {
            // The grade is trimmed and upper-cased before lookup, so " s " gives 4; the empty
            // entry at index 0 and unknown letters (-1) both become 0.
            int rank = string.IsNullOrEmpty(grade) ? -1 : Array.IndexOf(RankNames, grade.Trim().ToUpperInvariant());
            return rank > 0 ? rank : 0;
        }

        /// <summary>
        /// 依剩餘血量換算評級；roundUp 時餘量比無條件進位（萬分比），未擊殺不會算成 0%。
        /// </summary>
        public static int GradeOf(long hpLeft, long hpMax, bool roundUp)
        {
            int[] thresholds = Thresholds;
            // Negative HP, non-positive max HP or missing thresholds all count as unreached.
            if (hpLeft < 0 || hpMax <= 0 || thresholds == null) return 0;
            // HP above the max is capped, then scaled so that 10000 means full HP.
            long scaled = Math.Min(hpLeft, hpMax) * 10000;
            // Ceiling versus floor division: 1 HP left of 30000 gives 10000 / 30000, which floors
            // to 0 but rounds up to 1, so with roundUp a boss that is still alive cannot meet a
            // limit of 0.
            long left = roundUp ? (scaled + hpMax - 1) / hpMax : scaled / hpMax;
            int rank = 0;
            // The loop never stops early, so rank ends as the highest index whose limit the share
            // meets, capped at 4 by the RankNames length; with limits {5000, 2000, 500, 0}, a
            // share of 1 meets the first three and gives rank 3.
            for (int i = 0; i < thresholds.Length && i + 1 < RankNames.Length; i++)
            {
                if (left <= thresholds[i]) rank = i + 1;
            }
            return rank;
        }

        /// <summary>評級表的剩餘血量欄：≤ 50% / 0%；未達成為 &gt; 第一門檻</summary>
        public static string GradeHpThresholdText(int rank)
        {
            int[] thresholds = Thresholds;
            if (thresholds == null || thresholds.Length == 0) return None;
            // Rank 0 describes the unreached row as anything above the first (rank C) limit.
            if (rank <= 0) return "> " + Percent(thresholds[0]);
            if (rank > thresholds.Length) return None;
            int threshold = thresholds[rank - 1];
            // A zero limit means the boss must be killed, shown as "0%"; otherwise e.g. 5000 → "≤
            // 50%".
            return threshold <= 0 ? "0%" : "≤ " + Percent(threshold);
        }

        private static string Percent(int basisPoints)
        {
            // Basis points become a percent with up to two decimals: 5000 → "50%", 1250 → "12.5%".
            return (basisPoints / 100f).ToString("0.##", CultureInfo.InvariantCulture) + "%";
        }

        public static string RankBadgeSpriteName(int rank)
        {
            // Rank 0 or below uses the None sprite; ranks 1..4 append their letter, e.g.
            // icon_ClubBossRank_S.
            return rank > 0 ? "icon_ClubBossRank_" + RankName(rank) : "icon_ClubBossRank_None";
        }
        #endregion

        #region 結算畫面
        public static string WeekBossResultTitle()
        {
            return "週王討伐結果";
        }

        public static string DayBossResultTitle(long dayBossID)
        {
            string difficulty = DifficultyName(DifficultyOfDayBossID(dayBossID));
            // A known difficulty prefixes its name to the title; unknown bosses get the plain
            // title.
            return string.IsNullOrEmpty(difficulty) ? "首領討伐結果" : difficulty + " 首領討伐結果";
        }

        public static string TotalDamageName()
        {
            return "本次總傷害";
        }

        /// <summary>剩餘血量百分比（無條件進位）；資料不足回傳 -1</summary>
        public static int HpLeftPercent(long hpLeft, long hpMax)
        {
            if (hpLeft < 0 || hpMax <= 0) return -1;
            long left = Math.Min(hpLeft, hpMax);
            // Ceiling percentage of the capped HP, so any HP left shows at least 1%: 1 of 1000
            // gives (100 + 999) / 1000 = 1, and 0 HP gives 0.
            return (int)((left * 100 + hpMax - 1) / hpMax);
        }

        public static string HpLeftText(long hpLeft, long hpMax)
        {
            int percent = HpLeftPercent(hpLeft, hpMax);
            if (percent < 0) return string.Empty;
            string format = Msg(31017, "剩餘血量 {0}%");
            // If the localized text has a malformed placeholder, string.Format throws and the
            // built-in text is used instead.
            try { return string.Format(format, percent); }
            catch (FormatException) { return string.Format("剩餘血量 {0}%", percent); }
        }

        public static string RewardRequirementText()
        {
            // RankName(1) is C, the lowest grade, so the text names the lowest reachable grade.
            return "評級達 " + RankName(1) + " 以上才可獲得獎勵";
        }
        #endregion
    }
}
