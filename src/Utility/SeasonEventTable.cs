/*
 * Parses the SeasonEvents table into rows indexed by EVENT_ID and grouped by SEASON_ID, with each
 * season group sorted by open time. It then answers per-season queries: the parent row, main-line
 * events, festivals, which background, name or BGM override is active now, and when an event stops
 * being featured. SaveData rebuilds both indexes from scratch on every call and then runs Verify,
 * which cross-checks the rows against SeasonTable. SaveSpecList wraps SaveData and also records
 * whether the replacement list was non-empty. SeasonEventClass carries the row fields, JSON
 * converters and derived flags, and SeasonTemplateType lists the template strings this build
 * recognizes.
 */
using System;
using System.Collections.Generic;
using Utility.Singleton;

namespace Utility
{
    /// <summary>當前版本活動子活動表(表名 SeasonEvents)。
    /// 每列是一檔活動，入口依 TEMPLATE_TYPE 分派。</summary>
    public class SeasonEventTable : Singleton<SeasonEventTable>
    {
        /// <summary>
        /// Passed to TableJson as the table name, and used as the prefix of TableCheck markers and
        /// in log tags.
        /// </summary>
        public const string TableName = "SeasonEvents";

        /// <summary>
        /// Both indexes hold the same row objects. The _dictBySeason lists are sorted by
        /// CompareByOpen after loading and are returned directly by FindBySeason.
        /// </summary>
        private Dictionary<int, SeasonEventClass> _dictByID = new Dictionary<int, SeasonEventClass>();
        private Dictionary<int, List<SeasonEventClass>> _dictBySeason = new Dictionary<int, List<SeasonEventClass>>();

        /// <summary>表資料是否已成功載入。</summary>
        public bool IsFromServer { get; private set; }

        /// <summary>活動季頁是否使用 S2C 單一活動清單。</summary>
        public bool IsFromSpecList { get; private set; }

        /// <summary>活動季頁專用：以 S2C 專屬清單完全取代已載入資料。</summary>
        public void SaveSpecList(string data)
        {
            SaveData(data);
            // True only when the load succeeded and kept at least one row with a positive
            // EVENT_ID; an empty or failed list leaves it false.
            IsFromSpecList = IsFromServer && _dictByID.Count > 0;
        }

        public void SaveData(string data)
        {
            // State is cleared before the empty check, so a missing table leaves the instance
            // empty with IsFromServer false instead of keeping older rows.
            IsFromServer = false;
            IsFromSpecList = false;
            _dictByID = new Dictionary<int, SeasonEventClass>();
            _dictBySeason = new Dictionary<int, List<SeasonEventClass>>();

            if (string.IsNullOrEmpty(data))
            {
                Singleton<TableCheck>.Inst.CheckTableList.Add($"{TableName} _ Missing");
                return;
            }

            var parseList = TableJson.DeserializeList<SeasonEventParse>(data, TableName);
            foreach (var parse in parseList)
            {
                var row = parse?.Setting;
                // Rows with a non-positive EVENT_ID are dropped. A repeated EVENT_ID replaces the
                // earlier row in _dictByID, but both rows are still appended to the season list.
                if (row == null || row.EVENT_ID <= 0) continue;
                // Normalized once here, so the override lookups and HasHomeOverride can treat an
                // empty string as meaning no name override.
                row.HOME_NAME_OVERRIDE = NormalizeMsgID(row.HOME_NAME_OVERRIDE);
                _dictByID[row.EVENT_ID] = row;
                if (!_dictBySeason.TryGetValue(row.SEASON_ID, out var list))
                {
                    list = new List<SeasonEventClass>();
                    _dictBySeason[row.SEASON_ID] = list;
                }
                list.Add(row);
            }

            // Sorting after all rows are added lets the override lookups scan from the end and
            // take the last match as the latest-opening row.
            foreach (var list in _dictBySeason.Values)
                list.Sort(CompareByOpen);

            Singleton<TableCheck>.Inst.CheckTableList.Add($"{TableName} _ True");
            // Set before Verify runs. SeasonMissionTable's Verify reads this flag to decide
            // whether to check its EVENT_IDs against this table.
            IsFromServer = true;
            Verify();
        }

        public SeasonEventClass FindByID(int eventID)
        {
            return _dictByID.TryGetValue(eventID, out var row) ? row : null;
        }

        /// <summary>
        /// Enumerates the dictionary values in no defined order; use FindBySeason when open-time
        /// order is needed.
        /// </summary>
        public IEnumerable<SeasonEventClass> GetAll() => _dictByID.Values;

        /// <summary>回傳該季全部 Row(含 SEASON 父列)，依開檔時間排序。</summary>
        public List<SeasonEventClass> FindBySeason(int seasonID)
        {
            // Returns the stored sorted list itself, so a caller that modifies it changes the
            // table; an unknown season gets a new empty list.
            return _dictBySeason.TryGetValue(seasonID, out var list) ? list : new List<SeasonEventClass>();
        }

        /// <summary>該季的 SEASON 父列。</summary>
        public SeasonEventClass FindSeasonRow(int seasonID)
        {
            // Returns the first parent row in open-time order, or null if there is none; Verify
            // logs an error when a season has any count other than one.
            return FindBySeason(seasonID).Find(row => row.IsSeasonRow);
        }

        /// <summary>該季的主線 Row(扣掉父列、登入簽到與節慶任務)。</summary>
        public List<SeasonEventClass> GetMainEvents(int seasonID)
        {
            return FindBySeason(seasonID).FindAll(row => row.IsMainEvent);
        }

        /// <summary>該季的節慶任務(FESTIVAL_TASK)。</summary>
        public List<SeasonEventClass> GetFestivals(int seasonID)
        {
            return FindBySeason(seasonID).FindAll(row => row.TEMPLATE_TYPE == SeasonTemplateType.FestivalTask);
        }

        /// <summary>該季當下生效的入口底圖覆寫；無則回 null。
        /// 多筆同時開放取排序最後那筆。</summary>
        public SeasonEventClass GetHomeBgOverride(int seasonID, long nowMs)
        {
            var rows = FindBySeason(seasonID);
            // Scanning from the end picks the matching row with the latest OPEN_TIME, breaking
            // ties by SORT_ORDER and then EVENT_ID. For example, if open rows starting at 100 and
            // 200 both set a background, the 200 row is returned.
            for (int i = rows.Count - 1; i >= 0; i--)
            {
                var row = rows[i];
                if (!string.IsNullOrEmpty(row.HOME_BG_OVERRIDE) && row.IsOpen(nowMs))
                    return row;
            }
            return null;
        }

        /// <summary>該季當下生效的入口顯示名稱覆寫。多檔同時開放時取季表排序最後者。</summary>
        public SeasonEventClass GetHomeNameOverride(int seasonID, long nowMs)
        {
            // Uses the same reverse scan as the background lookup. Because the names were
            // normalized at load, a name sent as "0" never matches here.
            var rows = FindBySeason(seasonID);
            for (int i = rows.Count - 1; i >= 0; i--)
            {
                var row = rows[i];
                if (!string.IsNullOrEmpty(row.HOME_NAME_OVERRIDE) && row.IsOpen(nowMs))
                    return row;
            }
            return null;
        }

        /// <summary>該季當下生效且帶大廳 BGM 的節慶任務；多檔同時開放取季表排序最後者。</summary>
        public SeasonEventClass GetLobbyBgmFestival(int seasonID, long nowMs)
        {
            var rows = FindBySeason(seasonID);
            for (int i = rows.Count - 1; i >= 0; i--)
            {
                var row = rows[i];
                // IsNullOrWhiteSpace treats a BGM of only spaces as absent, unlike the background
                // and name checks, which only treat null or empty as absent.
                if (row.TEMPLATE_TYPE == SeasonTemplateType.FestivalTask
                    && !string.IsNullOrWhiteSpace(row.LOBBY_BGM)
                    && row.IsOpen(nowMs))
                    return row;
            }
            return null;
        }

        /// <summary>該活動的亮態截止時間:有 FEATURE_END_TIME 用它；否則取下一檔主線開檔時間，
        /// 再無則取活動季結束時間，最後退回活動本身結束時間。</summary>
        public long GetFeatureEnd(SeasonEventClass row)
        {
            if (row == null) return 0;
            // Worked fallback example: main events open at 100, 100 and 300, and row is the first
            // one at 100. The second one does not open later, so the scan moves on and 300 is
            // returned.
            if (row.FEATURE_END_TIME > 0) return row.FEATURE_END_TIME;
            var main = GetMainEvents(row.SEASON_ID);
            // IndexOf is -1 for a row outside the main list, such as a parent, login-bonus or
            // festival row, and the loop condition then skips straight to the season fallbacks.
            int index = main.IndexOf(row);
            for (int i = index + 1; index >= 0 && i < main.Count; i++)
            {
                if (main[i].OPEN_TIME > row.OPEN_TIME)
                    return main[i].OPEN_TIME;
            }
            // SeasonTable's END_TIME is preferred. The parent row's END_TIME is used only when
            // that value is missing or non-positive, and the row's own END_TIME only when both
            // are.
            long seasonEnd = Singleton<SeasonTable>.Inst.FindByID(row.SEASON_ID)?.END_TIME ?? 0;
            if (seasonEnd <= 0) seasonEnd = FindSeasonRow(row.SEASON_ID)?.END_TIME ?? 0;
            return seasonEnd > 0 ? seasonEnd : row.END_TIME;
        }

        /// <summary>活動時間內=亮態、過截止=暗態。</summary>
        public bool IsFeatured(SeasonEventClass row, long nowMs)
        {
            // A null row is never featured. Otherwise the featured window runs from OPEN_TIME to
            // the end computed by GetFeatureEnd.
            return row != null && SeasonTime.InRange(row.OPEN_TIME, GetFeatureEnd(row), nowMs);
        }

        /// <summary>規格:HOME_NAME_OVERRIDE 無值時不覆蓋。服務端空資料可能送字串 "0"。</summary>
        private static string NormalizeMsgID(string value)
        {
            // Whitespace-only values and "0" both collapse to empty, and any other value is
            // returned trimmed.
            if (string.IsNullOrWhiteSpace(value)) return string.Empty;
            value = value.Trim();
            return value == "0" ? string.Empty : value;
        }

        private static int CompareByOpen(SeasonEventClass a, SeasonEventClass b)
        {
            // Orders rows by OPEN_TIME, then SORT_ORDER, then EVENT_ID, so rows with distinct IDs
            // get a total order and the reverse scans give repeatable results.
            int c = a.OPEN_TIME.CompareTo(b.OPEN_TIME);
            if (c != 0) return c;
            c = a.SORT_ORDER.CompareTo(b.SORT_ORDER);
            if (c != 0) return c;
            return a.EVENT_ID.CompareTo(b.EVENT_ID);
        }

        private void Verify()
        {
            foreach (var kv in _dictBySeason)
            {
                // The missing-season check runs only when SeasonTable reports a successful load,
                // so whether it fires depends on which table loads first.
                if (Singleton<SeasonTable>.Inst.IsFromServer && Singleton<SeasonTable>.Inst.FindByID(kv.Key) == null)
                    UnityEngine.Debug.LogError($"[{TableName}] SEASON_ID {kv.Key} 在活動季表查不到");
                // Parent rows are counted with IsSeasonRow, which also matches any EVENT_ID ending
                // in 00. For example, EVENT_ID 1200 with TEMPLATE_TYPE MINIGAME counts as a
                // parent.
                int parents = kv.Value.FindAll(row => row.IsSeasonRow).Count;
                if (parents != 1)
                    UnityEngine.Debug.LogError($"[{TableName}] SEASON_ID {kv.Key} 有 {parents} 列 SEASON（應恰好 1 列）");
                // Unknown template types only produce a warning; the rows stay loaded and
                // queryable.
                foreach (var row in kv.Value)
                    if (!SeasonTemplateType.IsKnown(row.TEMPLATE_TYPE))
                        UnityEngine.Debug.LogWarning($"[{TableName}] EVENT_ID {row.EVENT_ID} 的 TEMPLATE_TYPE「{row.TEMPLATE_TYPE}」此版本不支援，入口會顯示請更新版本");
            }
        }
    }

    /// <summary>TEMPLATE_TYPE 字串常數。未列入的值入口會顯示「請更新版本」。</summary>
    public static class SeasonTemplateType
    {
        public const string Season = "SEASON";
        public const string MiniGame = "MINIGAME";
        public const string EventMilestone = "EVENT_MILESTONE";
        public const string ChallengeCard = "CHALLENGE_CARD";
        public const string TaskList = "TASK_LIST";
        public const string LoginBonus = "LOGIN_BONUS";
        public const string FestivalTask = "FESTIVAL_TASK";
        public const string Relay = "RELAY";
        public const string TeamVs = "TEAM_VS";
        public const string DiceMap = "DICE_MAP";

        /// <summary>
        /// Matching is case-sensitive with the default string comparer. A new constant above must
        /// also be added here before IsKnown accepts it.
        /// </summary>
        private static readonly HashSet<string> Known = new HashSet<string>
        {
            Season, MiniGame, EventMilestone, ChallengeCard, TaskList, LoginBonus, FestivalTask, Relay, TeamVs, DiceMap,
        };

        public static bool IsKnown(string type)
        {
            return !string.IsNullOrEmpty(type) && Known.Contains(type);
        }
    }

    [Serializable]
    public class SeasonEventParse
    {
        public int ID;
        public SeasonEventClass Setting;
    }

    [Serializable]
    public class SeasonEventClass
    {
        public int EVENT_ID;                                                       // PK
        public int SEASON_ID;
        public string TEMPLATE_TYPE;                                               // 入口分派型別
        public string EVENT_NAME;
        [Newtonsoft.Json.JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int NAME_ID;                                                        // 空=0
        [Newtonsoft.Json.JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int DESC_ID;                                                        // 空=0
        [Newtonsoft.Json.JsonConverter(typeof(SeasonDateConverter))]
        public long OPEN_TIME;
        [Newtonsoft.Json.JsonConverter(typeof(SeasonDateConverter))]
        public long END_TIME;
        [Newtonsoft.Json.JsonConverter(typeof(SeasonDateConverter))]
        public long FEATURE_END_TIME;                                              // 亮態截止時間；0=依下一檔主線開檔或活動季結束
        public string STORY_KEY;
        [Newtonsoft.Json.JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int CLUB_ONLY;                                                      // 1=仙盟專屬
        [Newtonsoft.Json.JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int SORT_ORDER;                                                     // 同 OPEN_TIME 時的排序
        public string ENTRY_ICON;                                                  // 封面圖鍵
        public string PAGE_BG;                                                     // 專屬底圖
        public string HOME_BG_OVERRIDE;                                            // 限時活動共用首頁底圖覆蓋
        public string HOME_NAME_OVERRIDE;                                          // 限時活動共用首頁名稱語系文字 ID
        public string MINIGAME_KEY;
        public Newtonsoft.Json.Linq.JToken MILESTONE_SRC;                          // JSON 陣列(JArray 或字串)
        public string LOBBY_BGM;                                                   // 大廳 BGM

        /// <summary>
        /// Filled on first read and cached, so later changes to MILESTONE_SRC are not reflected.
        /// </summary>
        private List<int> _milestoneSourceIds;
        /// <summary>MILESTONE_SRC 解析(空字串=全部組;壞 JSON 打 LogError 視為全部組)。</summary>
        [Newtonsoft.Json.JsonIgnore]
        public List<int> MilestoneSourceIds => _milestoneSourceIds ?? (_milestoneSourceIds = ParseMilestoneSourceIds(MILESTONE_SRC, EVENT_ID));

        /// <summary>SEASON 父列:EVENT_ID 尾兩碼為 00 或 TEMPLATE_TYPE 為 SEASON。</summary>
        public bool IsSeasonRow => EVENT_ID % 100 == 0 || TEMPLATE_TYPE == SeasonTemplateType.Season;
        /// <summary>
        /// Main events exclude parent, login-bonus and festival rows, so rows with unknown template
        /// types still count as main.
        /// </summary>
        public bool IsMainEvent => !IsSeasonRow && TEMPLATE_TYPE != SeasonTemplateType.LoginBonus && TEMPLATE_TYPE != SeasonTemplateType.FestivalTask;
        public bool IsClubOnly => CLUB_ONLY == 1;
        /// <summary>
        /// True when either override is set. Because SaveData normalizes the name, a "0" name from
        /// the server does not count.
        /// </summary>
        public bool HasHomeOverride => !string.IsNullOrEmpty(HOME_BG_OVERRIDE) || !string.IsNullOrEmpty(HOME_NAME_OVERRIDE);

        /// <summary>活動是否在開放時間內。</summary>
        public bool IsOpen(long nowMs) => SeasonTime.InRange(OPEN_TIME, END_TIME, nowMs);

        /// <summary>
        /// Returns an empty list, read as all groups, for null, JSON null, an empty string,
        /// unparsable text or a non-array. A string token is parsed once as JSON, so [1,2] and
        /// "[1,2]" both give 1 and 2. Non-integer items are logged and skipped, so [1,"x",3] gives
        /// 1 and 3.
        /// </summary>
        private static List<int> ParseMilestoneSourceIds(Newtonsoft.Json.Linq.JToken token, int eventID)
        {
            var ids = new List<int>();
            if (token == null || token.Type == Newtonsoft.Json.Linq.JTokenType.Null)
                return ids;
            if (token.Type == Newtonsoft.Json.Linq.JTokenType.String)
            {
                var text = ((string)token).Trim();
                if (text.Length == 0)
                    return ids;
                try { token = Newtonsoft.Json.Linq.JToken.Parse(text); }
                catch (Newtonsoft.Json.JsonException)
                {
                    UnityEngine.Debug.LogError($"[SeasonEvents] EVENT_ID {eventID} 的 MILESTONE_SRC 不是 JSON 陣列：\"{text}\"，視為全部組");
                    return ids;
                }
            }
            if (token is not Newtonsoft.Json.Linq.JArray arr)
            {
                UnityEngine.Debug.LogError($"[SeasonEvents] EVENT_ID {eventID} 的 MILESTONE_SRC 不是 JSON 陣列：{token.ToString(Newtonsoft.Json.Formatting.None)}，視為全部組");
                return ids;
            }
            foreach (var item in arr)
            {
                if (item.Type == Newtonsoft.Json.Linq.JTokenType.Integer)
                    ids.Add((int)item);
                else
                    UnityEngine.Debug.LogError($"[SeasonEvents] EVENT_ID {eventID} 的 MILESTONE_SRC 有非整數項：{item.ToString(Newtonsoft.Json.Formatting.None)}，略過");
            }
            return ids;
        }
    }
}
