/*
 * Turns the SeasonEventMilestoneSetting block of KeySetting, or a downloaded EventMilestones
 * array, into one EventMilestoneClass per event, keyed by EVENT_ID. The spec path needs
 * SaveKeySetting first and then BuildFromSpecList, which copies the single block once for each
 * EVENT_MILESTONE event in SeasonEventTable and passes the result to SaveData as JSON text.
 * SaveData rebuilds the dictionary from scratch and groups each row's SRCn_* fields into sources
 * through BuildSources. It then runs Verify, which only logs problems. GetSources reads the stored
 * sources and narrows them by the event's MilestoneSourceIds.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using Utility.Singleton;

namespace Utility
{
    /// <summary>KeySetting.SeasonEventMilestoneSetting：活動里程參數（SRCn_CONDITION / PARAM / POINT / DAILY_COUNT，
    /// 數量無硬上限；整數欄為字串時轉整數）。
    /// KeySetting 不帶 EVENT_ID，建表時用活動表中 EVENT_MILESTONE 活動的 EVENT_ID 補回來。</summary>
    public class EventMilestoneTable : Singleton<EventMilestoneTable>
    {
        public const string TableName = "EventMilestones";
        public const string KeySettingName = "SeasonEventMilestoneSetting";

        /// <summary>活動里程參數是否成功載入。</summary>
        public bool IsFromServer { get; private set; }

        /// <summary>資料是否由 spec 的 KeySetting 建成。</summary>
        public bool IsFromSpecList { get; private set; }

        /// <summary>
        /// Replaced by a new dictionary on every SaveData and on a failed BuildFromSpecList, so a
        /// reference to an earlier dictionary is not updated.
        /// </summary>
        private Dictionary<int, EventMilestoneClass> _dictByEvent = new Dictionary<int, EventMilestoneClass>();
        /// <summary>
        /// Holds a block only between SaveKeySetting and the next BuildFromSpecList, which reads
        /// and clears it; a second build without a new SaveKeySetting sees null and empties the
        /// table.
        /// </summary>
        private JObject _keySetting;

        /// <summary>
        /// Matches whole keys only, e.g. SRC12_POINT gives group 1 = 12 and group 2 = POINT, while
        /// SRC_POINT or src1_POINT do not match and stay unused.
        /// </summary>
        private static readonly Regex SourceKey = new Regex(@"^SRC(\d+)_(CONDITION|PARAM|POINT|DAILY_COUNT)$",
            RegexOptions.Compiled);

        public void SaveKeySetting(string data)
        {
            // Keeps only the block; a parse error or a missing block stores null, which
            // BuildFromSpecList treats as having no setting.
            _keySetting = FindKeySetting(data);
        }

        public void BuildFromSpecList()
        {
            JObject keySetting = _keySetting;
            // Cleared before the checks, so a stored block feeds at most one build.
            _keySetting = null;

            // Both the block and a spec-built event table are required, because the EVENT_IDs come
            // from SeasonEventTable; otherwise the table is emptied and both flags end up false.
            if (keySetting == null || !Singleton<SeasonEventTable>.Inst.IsFromSpecList)
            {
                IsFromServer = false;
                IsFromSpecList = false;
                _dictByEvent = new Dictionary<int, EventMilestoneClass>();
                Debug.LogWarning("[EventMilestones] KeySetting 沒有 SeasonEventMilestoneSetting 或活動表不是 spec 下發，里程參數改由 seasonactivity|info 補");
                return;
            }

            JArray rows = new JArray();
            foreach (SeasonEventClass seasonEvent in Singleton<SeasonEventTable>.Inst.GetAll())
            {
                if (seasonEvent.TEMPLATE_TYPE != SeasonTemplateType.EventMilestone)
                {
                    continue;
                }
                // DeepClone gives each event its own copy, so writing EVENT_ID changes neither the
                // shared block nor the other rows.
                JObject setting = (JObject)keySetting.DeepClone();
                setting["EVENT_ID"] = seasonEvent.EVENT_ID;
                // Each row takes the shape SaveData reads, e.g. event 7 yields { ID: 7, Setting: {
                // ...block fields, EVENT_ID: 7 } }.
                rows.Add(new JObject
                {
                    { "ID", seasonEvent.EVENT_ID },
                    { "Setting", setting }
                });
            }
            // With no EVENT_MILESTONE events this passes "[]", which is not empty, so SaveData
            // takes the parse path rather than the Missing path.
            SaveData(rows.ToString(Formatting.None));
            // SaveData resets IsFromSpecList, so it is set afterwards, and it becomes true only
            // when SaveData reached its success path.
            IsFromSpecList = IsFromServer;
        }

        /// <summary>把下發的 EventMilestones JSON 化成 dictionary；key 以 Setting 內的 EVENT_ID 為準。</summary>
        public void SaveData(string data)
        {
            // Flags and dictionary are reset before anything else, so an empty input does not
            // leave the previous table in place.
            IsFromServer = false;
            IsFromSpecList = false;
            _dictByEvent = new Dictionary<int, EventMilestoneClass>();

            if (string.IsNullOrEmpty(data))
            {
                TableCheck.Inst.CheckTableList.Add(TableName + " _ Missing");
                Debug.LogWarning($"[{TableName}] 未提供 EventMilestones 資料，活動里程參數表為空");
                return;
            }

            List<EventMilestoneParse> parseData = TableJson.DeserializeList<EventMilestoneParse>(data, TableName);
            foreach (EventMilestoneParse parse in parseData)
            {
                EventMilestoneClass row = parse?.Setting;
                // Rows without a Setting, or with an EVENT_ID of 0 or below, are skipped; a
                // repeated EVENT_ID replaces the earlier row.
                if (row == null || row.EVENT_ID <= 0)
                {
                    continue;
                }
                // Sources is not read from JSON, so it is filled here from the extra fields of the
                // row.
                row.Sources = BuildSources(row);
                _dictByEvent[row.EVENT_ID] = row;
            }

            // Reached even when every row was skipped, so IsFromServer can be true with an empty
            // dictionary.
            TableCheck.Inst.CheckTableList.Add(TableName + " _ True");
            IsFromServer = true;
            Verify();
        }

        /// <summary>這場活動的加點參數；沒有下發時回 null。</summary>
        public EventMilestoneClass FindByEvent(int eventID)
        {
            if (_dictByEvent.TryGetValue(eventID, out EventMilestoneClass row))
            {
                return row;
            }
            return null;
        }

        /// <summary>這場活動開起來的來源；活動表有 MilestoneSourceIds 時只回清單內的來源。</summary>
        public List<EventMilestoneSource> GetSources(int eventID)
        {
            EventMilestoneClass row = FindByEvent(eventID);
            if (row == null)
            {
                return new List<EventMilestoneSource>();
            }

            // A missing event or an empty MilestoneSourceIds means no filter; e.g. sources 1, 2, 3
            // with MilestoneSourceIds [3, 1] return sources 1 and 3, still in ascending Index
            // order.
            List<int> enabled = Singleton<SeasonEventTable>.Inst.FindByID(eventID)?.MilestoneSourceIds;
            if (enabled == null || enabled.Count == 0)
            {
                // Returns the list stored on the row itself, while the filtered branch returns a
                // new list.
                return row.Sources;
            }
            return row.Sources.FindAll(source => enabled.Contains(source.Index));
        }

        // ==========================================================
        // 解析
        // ==========================================================
        /// <summary>從 KeySetting 物件取出 SeasonEventMilestoneSetting 區塊。</summary>
        private static JObject FindKeySetting(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return null;
            }
            try
            {
                // A JSON array or scalar at the root becomes null through the as cast instead of
                // raising an exception.
                JObject root = JToken.Parse(data) as JObject;
                return root?[KeySettingName] as JObject;
            }
            catch (Exception e)
            {
                Debug.LogError($"[EventMilestones] KeySetting JSON 格式錯誤：{e.Message}");
                return null;
            }
        }

        /// <summary>把 SRCn_CONDITION / PARAM / POINT / DAILY_COUNT 依 n 分組成 EventMilestoneSource；
        /// 沒有 CONDITION 的組不算。</summary>
        private List<EventMilestoneSource> BuildSources(EventMilestoneClass row)
        {
            // SortedDictionary keeps groups in ascending n whatever order the JSON fields arrive
            // in, so Sources comes out ordered by Index.
            SortedDictionary<int, EventMilestoneSource> groups = new SortedDictionary<int, EventMilestoneSource>();
            if (row.Extra == null)
            {
                return new List<EventMilestoneSource>();
            }

            foreach (KeyValuePair<string, JToken> pair in row.Extra)
            {
                Match match = SourceKey.Match(pair.Key);
                if (!match.Success)
                {
                    continue;
                }

                // Leading zeros collapse, so SRC01_POINT and SRC1_POINT land in the same group.
                int index = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                if (!groups.TryGetValue(index, out EventMilestoneSource source))
                {
                    source = new EventMilestoneSource { Index = index };
                    groups[index] = source;
                }

                string text = ToText(pair.Value);
                switch (match.Groups[2].Value)
                {
                    case "CONDITION":
                        source.Condition = text;
                        break;
                    case "PARAM":
                        source.Param = text;
                        break;
                    case "POINT":
                        // E.g. SRC1_POINT given as 5 or "5" becomes 5, "" or null becomes 0
                        // without a log, and "5.5" becomes 0 with an error.
                        source.Point = ToInt(text, row.EVENT_ID, pair.Key);
                        break;
                    case "DAILY_COUNT":
                        source.DailyCount = ToInt(text, row.EVENT_ID, pair.Key);
                        break;
                }
            }

            List<EventMilestoneSource> result = new List<EventMilestoneSource>(groups.Count);
            foreach (EventMilestoneSource source in groups.Values)
            {
                // Groups that only have PARAM, POINT or DAILY_COUNT are dropped here, e.g.
                // SRC2_POINT alone yields no source 2.
                if (string.IsNullOrEmpty(source.Condition))
                {
                    continue;
                }
                result.Add(source);
            }
            return result;
        }

        /// <summary>String 就是字串本身（不加外層引號），其他型別整段序列化回 JSON 文字。</summary>
        private static string ToText(JToken token)
        {
            // Null tokens become an empty string, which ToInt reads as 0 and BuildSources treats
            // as a missing CONDITION.
            if (token == null || token.Type == JTokenType.Null)
            {
                return string.Empty;
            }
            if (token.Type == JTokenType.String)
            {
                return (string)token;
            }
            // Numbers, booleans, objects and arrays come back as compact JSON text, e.g. true
            // becomes "true" and [1,2] becomes "[1,2]".
            return token.ToString(Formatting.None);
        }

        private static int ToInt(string text, int eventID, string key)
        {
            // Blank text is not an error and gives 0 silently; only text that is not an integer is
            // logged.
            if (string.IsNullOrWhiteSpace(text))
            {
                return 0;
            }
            if (int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
            {
                return value;
            }
            Debug.LogError($"[{TableName}] EVENT_ID {eventID} 的 {key} 不是整數：\"{text}\"");
            return 0;
        }

        /// <summary>檢查每場活動的上限、來源，以及與活動表的對應。</summary>
        private void Verify()
        {
            foreach (EventMilestoneClass row in _dictByEvent.Values)
            {
                // Every row is checked, but problems are only logged and the row stays in the
                // table.
                if (row.DAILY_POINT_CAP <= 0 || row.TARGET_PER_MEMBER <= 0)
                {
                    Debug.LogError($"[{TableName}] EVENT_ID {row.EVENT_ID} 的 DAILY_POINT_CAP／TARGET_PER_MEMBER 應為正整數");
                }
                if (row.Sources.Count == 0)
                {
                    Debug.LogError($"[{TableName}] EVENT_ID {row.EVENT_ID} 沒有任何加點來源（SRCn_CONDITION 全空）");
                }

                // Cross-checks against the event table run only when that table reports it was
                // loaded from the server.
                if (!Singleton<SeasonEventTable>.Inst.IsFromServer)
                {
                    continue;
                }
                SeasonEventClass seasonEvent = Singleton<SeasonEventTable>.Inst.FindByID(row.EVENT_ID);
                if (seasonEvent == null || seasonEvent.TEMPLATE_TYPE != SeasonTemplateType.EventMilestone)
                {
                    Debug.LogError($"[{TableName}] EVENT_ID {row.EVENT_ID} 在活動表查不到或不是 EVENT_MILESTONE");
                }

                // A missing event counts as listing no sources, so only the error above is logged
                // for it; otherwise each listed id needs a kept source, e.g. [1, 4] with sources 1
                // and 2 logs SRC4.
                List<int> enabled = seasonEvent?.MilestoneSourceIds ?? new List<int>();
                foreach (int id in enabled)
                {
                    if (!row.Sources.Exists(source => source.Index == id))
                    {
                        Debug.LogError($"[{TableName}] EVENT_ID {row.EVENT_ID} 的 MILESTONE_SRC 列了 SRC{id}，但參數表這組是空的");
                    }
                }
            }
        }
    }

    [Serializable]
    public class EventMilestoneParse
    {
        public int ID = 0;
        public EventMilestoneClass Setting = null;
    }

    [Serializable]
    public class EventMilestoneClass
    {
        /// <summary>
        /// Key for the dictionary; on the spec path BuildFromSpecList writes it from the event
        /// table.
        /// </summary>
        public int EVENT_ID = 0;

        /// <summary>單一成員一天的里程上限。</summary>
        [JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int DAILY_POINT_CAP = 0;

        [JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int TARGET_PER_MEMBER = 0;

        /// <summary>SRCn_CONDITION / PARAM / POINT / DAILY_COUNT 等其餘欄位。</summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> Extra;

        /// <summary>
        /// Filled by BuildSources during SaveData and stays empty until then.
        /// </summary>
        [JsonIgnore]
        public List<EventMilestoneSource> Sources = new List<EventMilestoneSource>();
    }

    /// <summary>
    /// One SRCn group; fields never given stay an empty string or 0.
    /// </summary>
    public class EventMilestoneSource
    {
        public int Index = 0;
        public string Condition = string.Empty;
        public string Param = string.Empty;
        public int Point = 0;
        public int DailyCount = 0;
    }
}
