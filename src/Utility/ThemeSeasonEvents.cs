/*
 * Turns season event and mission table rows, plus per-player progress, into mission states and
 * display text for a themed event screen. Evaluate classifies one mission from its row, its
 * progress, club membership and a current time. It relies on IsClubOnly, DayOf and IsEnded, which
 * each look up the event row in SeasonEventTable. ProgressText and DailyText then turn that state
 * into text. Name and reward helpers try LocalizationMGR first and fall back to the row's own
 * text, while the source-condition and parameter helpers build labels through FallbackText. Every
 * member is static, and the text properties are re-read on each access, so a language change shows
 * up on the next call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Utility.Localization;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 主題活動共用文案、條件與顯示名稱。
    /// 條件選項為 Excel 欄位鍵，必須與中文原文匹配；顯示文案走多語系，查不到時回中文原文。
    /// </summary>
    public static class ThemeSeasonEvents
    {
        /// <summary>
        /// The two-character backslash-n sequence that Msg turns into a real line break in
        /// localized text.
        /// </summary>
        private const string LITERAL_NEWLINE = "\\n";

        /// <summary>Excel CONDITION 欄位鍵（中文），須與表格原文一致。</summary>
        public const string CONDITION_BATTLE = "有效戰鬥";
        public const string CONDITION_BOSS = "小王挑戰";
        public const string CONDITION_WEEK_BOSS = "週王挑戰";
        /// <summary>
        /// The dispatch, boss, week-boss, battle and skill-trade keys are the switch cases in
        /// SourceConditionName, so a changed key must still match the table text exactly or it
        /// falls to the default branch.
        /// </summary>
        public const string CONDITION_DISPATCH = "派遣完成";
        public const string CONDITION_SKILL_TRADE_PROVIDE = "技能交換提供";
        public const string CONDITION_STORY = "閱讀劇情";
        public const string CONDITION_LOGIN = "登入";
        public const string CONDITION_MINIGAME_PLAY = "小遊戲遊玩";
        /// <summary>活動任務完成數</summary>
        public const string CONDITION_MISSION_DONE = "活動任務完成數";
        /// <summary>活動里程個人點數</summary>
        public const string CONDITION_MILESTONE_POINT = "活動里程個人點數";
        /// <summary>活動里程進度</summary>
        public const string CONDITION_MILESTONE_PROGRESS = "活動里程進度";
        /// <summary>每日不重複活動日</summary>
        public const string COUNT_MODE_DISTINCT_DAY = "DISTINCT_DAY";

        /// <summary>
        /// Message IDs passed to FallbackText.Get by SourceConditionName, SourceParamText and
        /// WeekBossParamText.
        /// </summary>
        private const string MSG_SOURCE_DISPATCH = "31325";
        private const string MSG_SOURCE_BOSS = "41213";
        private const string MSG_SOURCE_WEEK_BOSS = "41214";
        private const string MSG_SOURCE_PARAM_RANK_C = "41215";
        private const string MSG_SOURCE_PARAM_DAMAGE = "41216";
        private const string MSG_UNASSIGNED = "";
        /// <summary>
        /// Compared with LocalConfig's Language in SourceParamText to decide whether a bracketed
        /// label gets a leading space.
        /// </summary>
        private const int LANGUAGE_EN = 2;

        /// <summary>依語系取字串；未收錄回 fallback。</summary>
        public static string Msg(int msgID, string fallback)
        {
            // The int ID is turned into a string key, so the lookup uses the same key type as the
            // NAME_ID and MESSAGE_ID lookups below.
            string localized = LocalizationMGR.Inst.GetLocalizedString(msgID.ToString());
            if (!string.IsNullOrEmpty(localized))
                return localized.Replace(LITERAL_NEWLINE, "\n");
            // The fallback is returned unchanged, so a backslash-n inside fallback text is not
            // converted.
            return fallback;
        }

        /// <summary>
        /// Expression-bodied properties, so each read calls Msg again and picks up the current
        /// language instead of a cached string.
        /// </summary>
        private static string TXT_DAY_N            => Msg(41153, "第 {0} 天");
        private static string TXT_MISSED           => Msg(41154, "已錯過");
        private static string TXT_CLUB_ONLY        => Msg(41155, "社員限定");
        private static string TXT_CLAIMED          => Msg(763, "已領取");
        private static string TXT_DONE             => Msg(41156, "已完成 {0}／{1}");
        private static string TXT_ENDED            => Msg(41157, "活動已結束 {0}／{1}");
        private static string TXT_DAILY            => Msg(41158, "今日 {0}／{1}");
        private static string TXT_DAILY_FULL       => Msg(41159, "今日已達上限");
        private static string TXT_PASS_EXP         => Msg(41160, "通行證經驗 +{0}");
        private static string TXT_PRIZE            => Msg(41458, "禮包 {0}×{1}");
        private static string TXT_COUNT       => FallbackText.Get(null, "{0}／{1}", "{0}／{1}", "{0}/{1}");
        private static string TXT_REWARD_JOIN => FallbackText.Get("41165", "{0}、{1}", "{0}、{1}", "{0}, {1}");

        /// <summary>活動是否已過 END_TIME（END_TIME>0 且 now 不早於 END_TIME）。</summary>
        public static bool IsEnded(int eventId, long now)
        {
            // END_TIME of 0 or less means the event never ends here, and a missing event row also
            // counts as not ended.
            var row = SeasonEventTable.Inst.FindByID(eventId);
            return row != null && row.END_TIME > 0 && now >= row.END_TIME;
        }

        /// <summary>主題日（1 起）；活動不存在或未設開始時間回 0。</summary>
        public static int DayOf(int eventId, long now)
        {
            var row = SeasonEventTable.Inst.FindByID(eventId);
            // With no row or no OPEN_TIME the result is 0, which Evaluate reads as "before the
            // mission's day" and PeriodText reads as "not started".
            return row != null && row.OPEN_TIME > 0 ? SeasonTime.DayIndex(row.OPEN_TIME, now) : 0;
        }

        /// <summary>任務是否限社員：任務列或活動列任一 IS_CLUB_ONLY=1。</summary>
        public static bool IsClubOnly(SeasonMissionClass row)
        {
            if (row == null) return false;
            if (row.IsClubOnly) return true;
            // The event-level flag applies to every mission of that event, even when the mission
            // row itself is not marked.
            return SeasonEventTable.Inst.FindByID(row.EVENT_ID)?.IsClubOnly == true;
        }

        /// <summary>取某任務進度；缺值回零進度。</summary>
        public static SeasonMissionProgress GetProgress(ThemeSeasonEventReply reply, int missionId)
        {
            // Both a null reply and an absent mission ID give a fresh zero progress object, so
            // callers never need a null check.
            if (reply == null || !reply.Missions.TryGetValue(missionId, out SeasonMissionProgress progress))
                return new SeasonMissionProgress();
            return progress;
        }

        /// <summary>任務單列狀態。</summary>
        public static SeasonMissionState Evaluate(SeasonMissionClass row, SeasonMissionProgress progress,
            bool isClubMember, long now)
        {
            // A null progress is treated as zero progress, not claimed.
            progress = progress ?? new SeasonMissionProgress();
            // 里程子列（PARENT_MISSION_ID>0）不得獨立套「已領取」：子列達成一律走 Done，
            // 領取狀態只來自里程本身
            bool reached = row.ACHIEVED_QUANTITY > 0 && progress.Progress >= row.ACHIEVED_QUANTITY;
            // Claimed is checked before the club lock, so a claimed normal mission keeps showing
            // Claimed even for a non-member.
            bool isMilestoneChild = row.PARENT_MISSION_ID > 0;
            if (!isMilestoneChild && progress.Claimed)
                return SeasonMissionState.Claimed;
            if (IsClubOnly(row) && !isClubMember)
                return SeasonMissionState.ClubLocked;

            // Day gating: for DAY_INDEX 3, today 2 gives NotYet even if the target is reached, and
            // today 4 without reaching the target gives Missed. A mission reached on a later day
            // still falls through to the reached branch.
            if (row.DAY_INDEX > 0)
            {
                int today = DayOf(row.EVENT_ID, now);
                if (today < row.DAY_INDEX)
                    return SeasonMissionState.NotYet;
                if (today > row.DAY_INDEX && !reached)
                    return SeasonMissionState.Missed;
            }
            // A reached mission stays Claimable after the event ends, because this check comes
            // before IsEnded. A target of 0 or less is never reached, so such rows only end up
            // Ended, DailyFull or InProgress.
            if (reached) return isMilestoneChild ? SeasonMissionState.Done : SeasonMissionState.Claimable;
            if (IsEnded(row.EVENT_ID, now)) return SeasonMissionState.Ended;
            // 每日上限 ≠ 已完成；活動結束後一律顯示結束文案
            // DailyFull 僅「未達目標但今日額滿」；若 reached 且額滿且 claimable，reached 分支已先返回 Claimable
            if (row.DAILY_LIMIT > 0 && progress.TodayCount >= row.DAILY_LIMIT)
                return SeasonMissionState.DailyFull;
            return SeasonMissionState.InProgress;
        }

        /// <summary>任務顯示名。NAME_ID 可查則顯示層覆蓋 NAME 欄位原文。
        /// 「接力圈數」與「環島圈數」里程依目標圈數組顯示名。</summary>
        public static string MissionName(SeasonMissionClass row)
        {
            // A localized name from NAME_ID takes precedence over both the relay or island lap
            // milestone text and the MISSION_NAME column.
            if (row == null) return string.Empty;
            if (row.NAME_ID > 0)
            {
                string localized = LocalizationMGR.Inst.GetLocalizedString(row.NAME_ID.ToString());
                if (!string.IsNullOrEmpty(localized))
                    return localized;
            }
            // 接力里程：以 CONDITION 直判。
            if (row.CONDITION == "接力圈數")
                return RelayText.Milestone(row.ACHIEVED_QUANTITY);
            // 環島大富翁里程與接力對偶。
            if (row.CONDITION == "環島圈數")
                return DiceMapText.Milestone(row.ACHIEVED_QUANTITY);
            return row.MISSION_NAME ?? string.Empty;
        }

        /// <summary>活動顯示名。</summary>
        public static string EventName(SeasonEventClass seasonEvent)
        {
            if (seasonEvent == null) return string.Empty;
            if (seasonEvent.NAME_ID > 0)
            {
                string localized = LocalizationMGR.Inst.GetLocalizedString(seasonEvent.NAME_ID.ToString());
                if (!string.IsNullOrEmpty(localized))
                    return localized;
            }
            return seasonEvent.EVENT_NAME ?? string.Empty;
        }

        /// <summary>道具依 MESSAGE_ID 取顯示名（Excel ITEM_NAME 為中文原文索引鍵，須經 ItemTable）。
        /// 查不到 → fallback 中文原文。</summary>
        public static string ItemDisplayName(string itemName)
        {
            if (string.IsNullOrEmpty(itemName)) return string.Empty;
            // ITEM_NAME is looked up by name in ItemTable. A missing item or an empty MESSAGE_ID
            // shows the raw name.
            var item = ItemTable.Inst.FindDataByName(itemName);
            if (item == null || string.IsNullOrEmpty(item.MESSAGE_ID))
                return itemName;
            string localized = LocalizationMGR.Inst.GetLocalizedString(item.MESSAGE_ID);
            return string.IsNullOrEmpty(localized) ? itemName : localized;
        }

        /// <summary>獎勵文案：道具／禮包／通行證經驗（可並存，兩兩以「、」連接）。</summary>
        public static string RewardText(SeasonMissionClass row)
        {
            if (row == null) return string.Empty;
            var parts = new List<string>();
            // An item part needs both a name and a positive quantity. A quantity of 0 drops the
            // item silently.
            if (!string.IsNullOrEmpty(row.ITEM_NAME) && row.QUANTITY > 0)
                parts.Add(RelayText.Reward(ItemDisplayName(row.ITEM_NAME), row.QUANTITY));
            if (row.PRIZE_ID > 0)
                parts.Add(string.Format(TXT_PRIZE, row.PRIZE_ID, Math.Max(1, row.PRIZE_AMOUNT)));
            if (row.PASS_EXP > 0)
                parts.Add(string.Format(TXT_PASS_EXP, row.PASS_EXP));
            if (parts.Count == 0) return string.Empty;
            string text = parts[0];
            // Joins are nested left to right: parts A, B, C become Join(Join(A, B), C), so the
            // localized separator applies between each pair.
            for (int i = 1; i < parts.Count; i++)
                text = string.Format(TXT_REWARD_JOIN, text, parts[i]);
            return text;
        }

        /// <summary>SOURCE_CONDITION 顯示名稱；未收錄的條件原樣回傳。</summary>
        public static string SourceConditionName(string condition)
        {
            // Matching is exact string equality against the table keys. Unknown conditions are
            // returned as given, and null gives an empty string.
            switch (condition)
            {
                case CONDITION_DISPATCH: return FallbackText.Get(MSG_SOURCE_DISPATCH, CONDITION_DISPATCH, CONDITION_DISPATCH, "Dispatch Completed");
                case CONDITION_BOSS: return FallbackText.Get(MSG_SOURCE_BOSS, CONDITION_BOSS, "小王挑战", "Mini-Boss Challenge");
                case CONDITION_WEEK_BOSS: return FallbackText.Get(MSG_SOURCE_WEEK_BOSS, CONDITION_WEEK_BOSS, "周王挑战", "Weekly Boss Challenge");
                case CONDITION_BATTLE: return FallbackText.Get(MSG_UNASSIGNED, CONDITION_BATTLE, "有效战斗", "Valid Battle");
                case CONDITION_SKILL_TRADE_PROVIDE: return FallbackText.Get(MSG_UNASSIGNED, CONDITION_SKILL_TRADE_PROVIDE, "技能交换提供", "Skill Exchange Provided");
                default: return condition ?? string.Empty;
            }
        }

        private const string SOURCE_PARAM_RANK_C = "C";
        /// <summary>舊資料的傷害門檻寫法。</summary>
        private const string SOURCE_PARAM_DAMAGE_LEGACY = "傷害>0";

        /// <summary>SOURCE_PARAM 依條件化中文化：評分／傷害門檻，依 CONDITION 解讀。</summary>
        public static string SourceParamText(string condition, string param)
        {
            // The parameter is trimmed first, so " C " matches the rank check and whitespace alone
            // counts as empty.
            param = param?.Trim() ?? string.Empty;
            string text;
            if (condition == CONDITION_WEEK_BOSS)
            {
                // Week boss is handled before the empty check because an empty parameter still
                // yields the damage-above-zero label for that condition.
                text = WeekBossParamText(param);
            }
            else
            {
                if (string.IsNullOrEmpty(param)) return string.Empty;
                // "C" is accepted for any condition, while "B", "A" and "S" get the "or above"
                // label only for the boss condition. Other values, such as "B" on a battle
                // condition, are wrapped in brackets as given.
                if (param == SOURCE_PARAM_RANK_C)
                {
                    text = FallbackText.Get(MSG_SOURCE_PARAM_RANK_C, "（C 以上）", "（C 以上）", "(C or above)");
                }
                else if (condition == CONDITION_BOSS && (param == "B" || param == "A" || param == "S"))
                {
                    text = string.Format(FallbackText.Get(MSG_UNASSIGNED, "（{0} 以上）", "（{0} 以上）", "({0} or above)"), param);
                }
                else
                {
                    text = "（" + param + "）"; // 非預期值原樣列出
                }
            }
            // 英文語系：括號標籤前補空白，與前文分隔
            return (LocalConfig.Inst.GetData()?.Language ?? 0) == LANGUAGE_EN && !string.IsNullOrEmpty(text) && !char.IsWhiteSpace(text[0])
                ? " " + text
                : text;
        }

        /// <summary>週王挑戰條件描述。舊資料「傷害>0」、空值與門檻 0 都表示「有效傷害」。</summary>
        private static string WeekBossParamText(string param)
        {
            // The legacy text, an empty value and a threshold of 0 all produce the same label.
            if (string.IsNullOrEmpty(param) || param == SOURCE_PARAM_DAMAGE_LEGACY)
                return FallbackText.Get(MSG_SOURCE_PARAM_DAMAGE, "（傷害>0）", "（伤害>0）", "(Damage > 0)");

            // A non-numeric or negative value is shown bracketed as given instead of as a
            // threshold.
            if (!long.TryParse(param, NumberStyles.Integer,
                    CultureInfo.InvariantCulture, out long threshold) || threshold < 0)
                return "（" + param + "）";
            if (threshold == 0)
                return FallbackText.Get(MSG_SOURCE_PARAM_DAMAGE, "（傷害>0）", "（伤害>0）", "(Damage > 0)");

            // The invariant "N0" format groups thousands with commas regardless of UI language,
            // e.g. "12000" becomes "12,000".
            string thresholdText = threshold.ToString("N0", CultureInfo.InvariantCulture);
            return string.Format(FallbackText.Get(MSG_UNASSIGNED, "（傷害>{0}）", "（伤害>{0}）", "(Damage > {0})"), thresholdText);
        }

        /// <summary>進度文案：依任務狀態顯示日期、完成、結束或進度數字。</summary>
        public static string ProgressText(SeasonMissionClass row, SeasonMissionProgress progress, SeasonMissionState state)
        {
            // Progress is capped at the target, e.g. progress 15 with target 10 shows 10. The row
            // itself is not null-checked here.
            int shown = Math.Min(progress?.Progress ?? 0, row.ACHIEVED_QUANTITY);
            // 接力圈數任務的已領取與進行中文案改走 RelayText
            bool relay = row.CONDITION == "接力圈數";
            switch (state)
            {
                // The day number comes from the row's DAY_INDEX, not from the current theme day.
                case SeasonMissionState.NotYet: return string.Format(TXT_DAY_N, row.DAY_INDEX);
                case SeasonMissionState.Missed: return TXT_MISSED;
                case SeasonMissionState.ClubLocked: return TXT_CLUB_ONLY;
                case SeasonMissionState.Claimed: return relay ? RelayText.Claimed : TXT_CLAIMED;
                case SeasonMissionState.Done: return string.Format(TXT_DONE, shown, row.ACHIEVED_QUANTITY);
                case SeasonMissionState.Ended: return string.Format(TXT_ENDED, shown, row.ACHIEVED_QUANTITY);
                // Claimable and DailyFull have no case and fall to the default plain count.
                case SeasonMissionState.InProgress: return relay ? RelayText.Locked + " " + string.Format(TXT_COUNT, shown, row.ACHIEVED_QUANTITY) : string.Format(TXT_COUNT, shown, row.ACHIEVED_QUANTITY);
                default: return string.Format(TXT_COUNT, shown, row.ACHIEVED_QUANTITY);
            }
        }

        /// <summary>每日上限文案（僅有上限時顯示）。
        /// 已達上限顯示「今日已達上限」；進行中顯示今日次數，其餘狀態回空。</summary>
        public static string DailyText(SeasonMissionClass row, SeasonMissionProgress progress, SeasonMissionState state)
        {
            // Missions without a daily limit never show daily text, whatever their state.
            if (row.DAILY_LIMIT <= 0) return string.Empty;
            if (state == SeasonMissionState.DailyFull) return TXT_DAILY_FULL;
            if (state != SeasonMissionState.InProgress) return string.Empty;
            // Only InProgress reaches this line, so the today count is shown only while the
            // mission is still being worked on.
            return string.Format(TXT_DAILY, progress?.TodayCount ?? 0, row.DAILY_LIMIT);
        }

        /// <summary>PARAM 子任務 ID 清單：`;` 分隔。</summary>
        public static List<int> ParseMissionIds(string param)
        {
            var ids = new List<int>();
            // Null or whitespace input gives an empty list, not null.
            if (string.IsNullOrWhiteSpace(param)) return ids;
            foreach (string token in param.Split(';'))
            {
                // Tokens that fail to parse, and IDs of 0 or less, are skipped, e.g. "3; x;0;7"
                // gives 3 and 7.
                if (int.TryParse(token.Trim(), out int id) && id > 0)
                    ids.Add(id);
            }
            return ids;
        }

        /// <summary>任務卡「活動期間」文字：`D1｜4/11～4/14`；
        /// 活動尚未開始（D0）→ `4/11～4/14`；未設結束時間則省略結束日。</summary>
        private static string TXT_PERIOD      => FallbackText.Get("41166", "D{0}｜{1}～{2}", "D{0}｜{1}～{2}", "Day {0} | {1} - {2}");
        private static string TXT_PERIOD_RANGE => FallbackText.Get(null, "{0}～{1}", "{0}～{1}", "{0} - {1}");
        private static string TXT_PERIOD_DAY  => FallbackText.Get(null, "D{0}｜{1}", "D{0}｜{1}", "Day {0} | {1}");
        /// <summary>
        /// The end date is END_TIME's date minus one day, so an event whose END_TIME falls at the
        /// start of 5/1 shows 4/30 as its last day.
        /// </summary>
        public static string PeriodText(int eventId, long now)
        {
            var row = SeasonEventTable.Inst.FindByID(eventId);
            if (row == null || row.OPEN_TIME <= 0) return string.Empty;
            string start = SeasonTime.DateOf(row.OPEN_TIME).ToString("M/d", CultureInfo.InvariantCulture);
            string end = row.END_TIME > 0
                ? SeasonTime.DateOf(row.END_TIME).AddDays(-1).ToString("M/d", CultureInfo.InvariantCulture) : null;
            int day = DayOf(eventId, now);
            // Day 0, whether from no OPEN_TIME or from before the start, drops the day prefix.
            // Without an END_TIME only the start date is shown.
            if (day > 0)
                return end != null ? string.Format(TXT_PERIOD, day, start, end) : string.Format(TXT_PERIOD_DAY, day, start);
            return end != null ? string.Format(TXT_PERIOD_RANGE, start, end) : start;
        }

        /// <summary>後端介接點（未接前以假資料服務供應）。</summary>
        public static IThemeSeasonEventService Service { get; set; } = new ThemeSeasonFakeService();
    }
}
