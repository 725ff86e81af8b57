/*
 * Parses the SeasonMissions table into three indexes over the same rows: by EVENT_MISSION_ID, by
 * EVENT_ID, and route rows by PARENT_MISSION_ID. Each list is sorted by SORT_ORDER and then
 * EVENT_MISSION_ID. SaveData rebuilds all three indexes from scratch and then runs Verify against
 * the route parents and SeasonEventTable; MergeEvent later replaces one event's rows in place
 * without a full reload. The lookups classify rows as normal, card or route, return an event's
 * top-level or full list, and pick login-bonus days by DAY_INDEX.
 */
using System;
using System.Collections.Generic;
using Utility.Singleton;

namespace Utility
{
    /// <summary>當前版本子活動任務表(表名 SeasonMissions)。
    /// 依 EVENT_ID 分組，含卡片任務的路線列與登入日任務。</summary>
    public class SeasonMissionTable : Singleton<SeasonMissionTable>
    {
        public const string TableName = "SeasonMissions";

        private Dictionary<int, SeasonMissionClass> _dictByID = new Dictionary<int, SeasonMissionClass>();
        private Dictionary<int, List<SeasonMissionClass>> _dictByEvent = new Dictionary<int, List<SeasonMissionClass>>();
        /// <summary>
        /// Holds route rows only. A mission that has an entry here is a card, which GetKind relies
        /// on.
        /// </summary>
        private Dictionary<int, List<SeasonMissionClass>> _routesByParent = new Dictionary<int, List<SeasonMissionClass>>();

        /// <summary>表資料是否已成功載入。</summary>
        public bool IsFromServer { get; private set; }

        /// <summary>活動季頁是否使用 S2C 單一活動清單。</summary>
        public bool IsFromSpecList { get; private set; }

        /// <summary>活動季頁專用：以 S2C 專屬清單完全取代已載入資料。</summary>
        public void SaveSpecList(string data)
        {
            SaveData(data);
            // True only when the load succeeded and kept at least one row.
            IsFromSpecList = IsFromServer && _dictByID.Count > 0;
        }

        /// <summary>此 EVENT_ID 的任務列是否已載入。</summary>
        public bool HasEvent(int eventID)
        {
            // Returns false for an event whose rows were all filtered out, because a list is
            // created only when a row is added.
            return _dictByEvent.ContainsKey(eventID);
        }

        public void SaveData(string data)
        {
            // Cleared before the empty check, so missing data empties the table instead of keeping
            // earlier rows.
            IsFromServer = false;
            IsFromSpecList = false;
            _dictByID = new Dictionary<int, SeasonMissionClass>();
            _dictByEvent = new Dictionary<int, List<SeasonMissionClass>>();
            _routesByParent = new Dictionary<int, List<SeasonMissionClass>>();

            if (string.IsNullOrEmpty(data))
            {
                Singleton<TableCheck>.Inst.CheckTableList.Add($"{TableName} _ Missing");
                return;
            }

            var parseList = TableJson.DeserializeList<SeasonMissionParse>(data, TableName);
            foreach (var parse in parseList)
            {
                var row = parse?.Setting;
                // Rows with a non-positive EVENT_MISSION_ID are dropped. A repeated ID replaces
                // the earlier row in _dictByID, but both rows are still added to the lists.
                if (row == null || row.EVENT_MISSION_ID <= 0) continue;
                _dictByID[row.EVENT_MISSION_ID] = row;
                AddTo(_dictByEvent, row.EVENT_ID, row);
                // A route row is stored both under its event and under its parent card.
                if (row.PARENT_MISSION_ID > 0)
                    AddTo(_routesByParent, row.PARENT_MISSION_ID, row);
            }

            foreach (var list in _dictByEvent.Values)
                list.Sort(CompareBySort);
            foreach (var list in _routesByParent.Values)
                list.Sort(CompareBySort);

            Singleton<TableCheck>.Inst.CheckTableList.Add($"{TableName} _ True");
            IsFromServer = true;
            Verify();
        }

        public SeasonMissionClass FindByID(int missionID)
        {
            return _dictByID.TryGetValue(missionID, out var row) ? row : null;
        }

        /// <summary>該活動 Row，依 SORT_ORDER、EVENT_MISSION_ID 排序。
        /// includeRoutes=false 時只回一層(扣掉路線列 PARENT_MISSION_ID>0)。</summary>
        public List<SeasonMissionClass> GetByEvent(int eventID, bool includeRoutes = false)
        {
            if (!_dictByEvent.TryGetValue(eventID, out var list))
                return new List<SeasonMissionClass>();
            // With routes included, this returns the stored list itself; without them, FindAll
            // builds a new filtered list on each call.
            return includeRoutes ? list : list.FindAll(row => row.PARENT_MISSION_ID <= 0);
        }

        /// <summary>卡片任務的路線選項(PARENT_MISSION_ID = cardMissionID)，
        /// 依 SORT_ORDER、EVENT_MISSION_ID 排序。</summary>
        public List<SeasonMissionClass> GetRoutes(int cardMissionID)
        {
            // Returns the stored list, so callers share it with the table; an unknown card gets a
            // new empty list.
            return _routesByParent.TryGetValue(cardMissionID, out var list)
                ? list
                : new List<SeasonMissionClass>();
        }

        /// <summary>任務判型:路線優先,
        /// 有路線掛它的=卡片,其餘=一般任務。</summary>
        public SeasonMissionKind GetKind(SeasonMissionClass row)
        {
            if (row == null) return SeasonMissionKind.Normal;
            // A row that has a parent is a route even if other rows point at it, so this check
            // must come before the card check.
            if (row.PARENT_MISSION_ID > 0) return SeasonMissionKind.Route;
            return _routesByParent.ContainsKey(row.EVENT_MISSION_ID) ? SeasonMissionKind.Card : SeasonMissionKind.Normal;
        }

        /// <summary>登入簽到活動:登入日任務依 DAY_INDEX 取列(dayIndex<=0 回 null)。</summary>
        public SeasonMissionClass FindLoginBonusDay(int eventID, int dayIndex)
        {
            if (dayIndex <= 0 || !_dictByEvent.TryGetValue(eventID, out var list)) return null;
            // When several rows share a DAY_INDEX, the first match in sort order is returned.
            return list.Find(row => row.DAY_INDEX == dayIndex);
        }

        /// <summary>以服務端送來的列取代該活動的既有任務列。</summary>
        public void MergeEvent(int eventID, List<SeasonMissionClass> rows)
        {
            // Old rows are removed from every index first. For a route row, the parent's whole
            // route list is dropped, not just that one row.
            if (_dictByEvent.TryGetValue(eventID, out var oldRows))
            {
                foreach (var old in oldRows)
                {
                    _dictByID.Remove(old.EVENT_MISSION_ID);
                    if (old.PARENT_MISSION_ID > 0) _routesByParent.Remove(old.PARENT_MISSION_ID);
                }
                _dictByEvent.Remove(eventID);
            }
            // Incoming rows are filed under the eventID argument, not under their own EVENT_ID
            // field.
            foreach (var row in rows)
            {
                if (row == null || row.EVENT_MISSION_ID <= 0) continue;
                _dictByID[row.EVENT_MISSION_ID] = row;
                AddTo(_dictByEvent, eventID, row);
                if (row.PARENT_MISSION_ID > 0) AddTo(_routesByParent, row.PARENT_MISSION_ID, row);
            }
            if (_dictByEvent.TryGetValue(eventID, out var list)) list.Sort(CompareBySort);
            // Every route list is re-sorted, because the new rows may have been appended to any
            // parent's list.
            foreach (var routeList in _routesByParent.Values) routeList.Sort(CompareBySort);
            // Marks the table as loaded even if SaveData never succeeded, and leaves
            // IsFromSpecList unchanged.
            IsFromServer = true;
        }

        /// <summary>
        /// Creates the list the first time a key is used, so a key exists only for a non-empty
        /// group.
        /// </summary>
        private static void AddTo(Dictionary<int, List<SeasonMissionClass>> dict, int key, SeasonMissionClass row)
        {
            if (!dict.TryGetValue(key, out var list))
            {
                list = new List<SeasonMissionClass>();
                dict[key] = list;
            }
            list.Add(row);
        }

        private static int CompareBySort(SeasonMissionClass a, SeasonMissionClass b)
        {
            int c = a.SORT_ORDER.CompareTo(b.SORT_ORDER);
            // Ties on SORT_ORDER fall back to the ID; for example, (1, 502) sorts before (1, 510).
            return c != 0 ? c : a.EVENT_MISSION_ID.CompareTo(b.EVENT_MISSION_ID);
        }

        private void Verify()
        {
            foreach (var kv in _routesByParent)
            {
                // A parent ID with no matching mission is logged using the first route row in its
                // list, and the same-event check is skipped for that parent.
                var card = FindByID(kv.Key);
                if (card == null)
                {
                    UnityEngine.Debug.LogError($"[{TableName}] 路線列 {kv.Value[0].EVENT_MISSION_ID} 的 PARENT_MISSION_ID {kv.Key} 查不到");
                    continue;
                }
                foreach (var route in kv.Value)
                    if (route.EVENT_ID != card.EVENT_ID)
                        UnityEngine.Debug.LogError($"[{TableName}] 路線列 {route.EVENT_MISSION_ID} 與所屬卡 {card.EVENT_MISSION_ID} 不在同一檔活動");
            }
            // Event IDs are checked only when SeasonEventTable reports a successful load, so this
            // check runs only if SeasonEvents loaded first.
            if (Singleton<SeasonEventTable>.Inst.IsFromServer)
                foreach (var eventID in _dictByEvent.Keys)
                    if (Singleton<SeasonEventTable>.Inst.FindByID(eventID) == null)
                        UnityEngine.Debug.LogError($"[{TableName}] EVENT_ID {eventID} 在活動表查不到");
        }
    }

    [Serializable]
    public class SeasonMissionParse
    {
        public int ID;
        public SeasonMissionClass Setting;
    }

    [Serializable]
    public class SeasonMissionClass
    {
        public int EVENT_MISSION_ID;                                               // PK
        public int EVENT_ID;
        public string MISSION_NAME;
        [Newtonsoft.Json.JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int NAME_ID;                                                        // 空=0
        [Newtonsoft.Json.JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int SORT_ORDER;                                                     // 同值依 EVENT_MISSION_ID 排序
        [Newtonsoft.Json.JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int DAY_INDEX;                                                      // 登入簽到的第幾天
        public string CONDITION;
        [Newtonsoft.Json.JsonConverter(typeof(RawStringConverter))]
        public string CONDITION_PARAM;                                             // 原樣保存
        [Newtonsoft.Json.JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int ACHIEVED_QUANTITY;
        public string COUNT_MODE;
        [Newtonsoft.Json.JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int DAILY_LIMIT;
        [Newtonsoft.Json.JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int PARENT_MISSION_ID;                                              // >0=路線列
        public string RESULT_WEIGHT;
        public string RESET_TIME_TYPE;
        [Newtonsoft.Json.JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int CLUB_ONLY;                                                      // 1=仙盟專屬
        [Newtonsoft.Json.JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int PASS_EXP;
        public string ITEM_NAME;
        [Newtonsoft.Json.JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int QUANTITY;
        [Newtonsoft.Json.JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int PRIZE_ID;
        [Newtonsoft.Json.JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int PRIZE_AMOUNT;
        public string NAVIGATION_INTERFACE;

        /// <summary>仙盟專屬旗標。</summary>
        public bool IsClubOnly => CLUB_ONLY == 1;

        /// <summary>是否為每日重置型任務。</summary>
        public bool IsDailyReset => RESET_TIME_TYPE == "每日重置";
    }
}
