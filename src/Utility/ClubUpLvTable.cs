/*
 * Holds the club level curve. SaveData turns the serialized table into a level-keyed dictionary
 * and a list sorted by CLUB_LEVEL, records the highest level, and then runs Verify, which only
 * logs errors and never changes the data. The lookups read those two collections: FindByLevel
 * backs the per-level getters, GetLevelUpExp subtracts adjacent cumulative EXP_TOTAL values, and
 * GetLevelByExp scans the sorted list. Every lookup needs a successful SaveData first. Before
 * that, FindByLevel returns null, the getters and GetLevelByExp return 0, and GetAll returns null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 社團等級表（規格文件 § 2.2.7 / 表 C）。
    /// 只讀不寫授權：伺服器會下發 ClubUpLvs 欄，社團等與社團等級頁文案改讀此表。
    ///
    /// 累積制：EXP_TOTAL 是「達到 LV n 的累積值」不是「升到 n 需要多少經驗」，
    /// EXP_TOTAL 由 LV.1 起逐級累增、不得跳號，客端直接拿它比活動經驗字串、算進度條。
    /// 升到誰所需的經驗 = 本表相鄰兩級 EXP_TOTAL 相減。
    /// 等級可以一次跨多級——活動經驗一次到很多，升到幾級全看這張表，
    /// 客端取等級一律用 GetLevelByExp 反查，不要自己套公式。
    /// 資料與上下限全由本表決定；ClubSetting.CLUB_LEVEL_MAX 不一致時只拉警示。
    /// </summary>
    public class ClubUpLvTable : Singleton<ClubUpLvTable>
    {
        public const string TableName = "ClubUpLvs";

        /// <summary>
        /// Keyed by CLUB_LEVEL. If two rows share a level, the later row wins here while both stay
        /// in _all.
        /// </summary>
        private Dictionary<int, ClubUpLvClass> _dictByLevel;
        private List<ClubUpLvClass> _all;

        /// <summary>
        /// Largest CLUB_LEVEL seen, not the row count, so gaps in the numbering leave it above the
        /// number of rows.
        /// </summary>
        public int MaxLevel { get; private set; }
        public bool IsFromServer { get; private set; }

        public void SaveData(string data)
        {
            // Cleared first so that every early return leaves the table marked as not loaded.
            IsFromServer = false;

            if (string.IsNullOrEmpty(data))
            {
                Singleton<TableCheck>.Inst.CheckTableList.Add($"{TableName} _ Missing");
                Debug.LogWarning($"[{TableName}] spec 未提供 ClubUpLvs 欄位，社團等級資料為空（後端待補）");
                return;
            }

            List<ClubUpLvParse> list = TableJson.DeserializeList<ClubUpLvParse>(data, TableName);
            _all = new List<ClubUpLvClass>(list.Count);
            _dictByLevel = new Dictionary<int, ClubUpLvClass>(list.Count);
            MaxLevel = 0;

            foreach (ClubUpLvParse parse in list)
            {
                ClubUpLvClass setting = parse?.Setting;
                // Rows without a Setting are skipped rather than failing the whole load.
                if (setting == null) continue;

                _all.Add(setting);
                _dictByLevel[setting.CLUB_LEVEL] = setting;
                if (setting.CLUB_LEVEL > MaxLevel) MaxLevel = setting.CLUB_LEVEL;
            }

            // Reached when every row lacked a Setting. IsFromServer stays false and Verify is not
            // run, which matters because Verify reads _all[0] unconditionally.
            if (_all.Count == 0)
            {
                Singleton<TableCheck>.Inst.CheckTableList.Add($"{TableName} _ False");
                Debug.LogError($"[{TableName}] 解析後 0 筆資料，社團等級曲線與等級頁文案全部取不到值");
                return;
            }

            // Sorted by level because GetLevelByExp walks this list in order and Verify checks the
            // numbering by position.
            _all.Sort((a, b) => a.CLUB_LEVEL.CompareTo(b.CLUB_LEVEL));

            Singleton<TableCheck>.Inst.CheckTableList.Add($"{TableName} _ True");
            IsFromServer = true;
            Verify();
        }

        public List<ClubUpLvClass> GetAll()
        {
            return _all;
        }

        public ClubUpLvClass FindByLevel(int level)
        {
            if (_dictByLevel != null && _dictByLevel.TryGetValue(level, out ClubUpLvClass value))
                return value;

            return null;
        }

        // 累積制經驗曲線。EXP_TOTAL = 達到該級所需的「累積」經驗總量（規格 2.2.7），
        // LV.1 = 0、逐級累增、不得跳號——客端直接拿它當總量比活動經驗、算進度條，
        // 所以 EXP_TOTAL 必須是累積值，不能是「升到下一級所需」。
        public int GetExpTotal(int level)
        {
            ClubUpLvClass setting = FindByLevel(level);
            return setting?.EXP_TOTAL ?? 0;
        }

        // 升到 level+1 所需 = LV.{level+1}.EXP_TOTAL − LV.{level}.EXP_TOTAL（規格 2.2.7，累積制）。
        // 回傳 0 代表 level 是最高階（不存在 level+1 那一級）或 level 不存在。
        public int GetLevelUpExp(int level)
        {
            ClubUpLvClass cur = FindByLevel(level);
            ClubUpLvClass next = FindByLevel(level + 1);
            // Example: with LV2 at EXP_TOTAL 100 and LV3 at 500, level 2 yields 500 − 100 = 400.
            if (cur == null || next == null) return 0;

            return next.EXP_TOTAL - cur.EXP_TOTAL;
        }

        /// <summary>
        /// This getter and GetSubtitleMsgID return 0 both for a missing level and for a row whose
        /// ID is 0, so callers cannot tell the two apart.
        /// </summary>
        public int GetTitleMsgID(int level)
        {
            ClubUpLvClass setting = FindByLevel(level);
            return setting?.TITLE_MSG_ID ?? 0;
        }

        public int GetSubtitleMsgID(int level)
        {
            ClubUpLvClass setting = FindByLevel(level);
            return setting?.SUBTITLE_MSG_ID ?? 0;
        }

        // 累積值反查等級：回傳最高且 EXP_TOTAL 仍 ≤ totalExp 的那一級。
        // 同時服務「活動經驗一次可跨多級」——傳進去的是累積總量（規格 2.2.8 總量制），
        // 不用自己推算跨幾級，這裡給最終等級即可；最小回表上第一級。
        public int GetLevelByExp(int totalExp)
        {
            if (_all == null || _all.Count == 0) return 0;

            // Keeps the last level whose EXP_TOTAL is at or below totalExp and stops at the first
            // that exceeds it. With EXP_TOTAL 0, 100 and 500 for LV1 to LV3, a totalExp of 300
            // gives LV2 and 600 gives LV3. A negative totalExp breaks on the first row and still
            // returns LV1. The list is sorted by level, not by EXP_TOTAL, so the answer holds only
            // while EXP_TOTAL rises with level.
            int level = _all[0].CLUB_LEVEL;
            for (int i = 0; i < _all.Count; i++)
            {
                if (totalExp < _all[i].EXP_TOTAL) break;
                level = _all[i].CLUB_LEVEL;
            }
            return level;
        }

        private void Verify()
        {
            // Checks that the sorted levels run 1, 2, 3 and so on by position. Only the first
            // break is logged, so levels 1, 2, 4, 5 produce one error, at the third row.
            for (int i = 0; i < _all.Count; i++)
            {
                int expected = i + 1;
                if (_all[i].CLUB_LEVEL != expected)
                {
                    Debug.LogError($"[{TableName}] 等級不連號：第 {i + 1} 筆 CLUB_LEVEL = {_all[i].CLUB_LEVEL}，預期 {expected}");
                    break;
                }
            }

            // 累積制：LV.1 必須是 0、逐級不得倒退（規格 2.2.7）。
            // GetLevelByExp 靠這個遞增來正確反查等級。
            if (_all[0].EXP_TOTAL != 0)
                Debug.LogError($"[{TableName}] LV{_all[0].CLUB_LEVEL} 的 EXP_TOTAL = {_all[0].EXP_TOTAL}，累積制第一級應為 0");

            for (int i = 1; i < _all.Count; i++)
            {
                if (_all[i].EXP_TOTAL < _all[i - 1].EXP_TOTAL)
                    Debug.LogError($"[{TableName}] EXP_TOTAL 倒退：LV{_all[i].CLUB_LEVEL} = {_all[i].EXP_TOTAL} 小於 LV{_all[i - 1].CLUB_LEVEL} = {_all[i - 1].EXP_TOTAL}");
            }

            // ClubSetting 的 CLUB_LEVEL_MAX 不是伺服器下發的就不比對。
            if (!Singleton<ClubSettingTable>.Inst.IsServerProvided(nameof(ClubSettingClass.CLUB_LEVEL_MAX))) return;

            // 本表筆數才是實際可達的等級上限，兩邊不一致會出現「寫著 8 級、最高顯示 6 級」這種偏差。
            // 資料與上下限全由本表決定；客端不做 clamp（規格 2.2.7），這裡只拉警示。
            int cfgMax = Singleton<ClubSettingTable>.Inst.Setting.CLUB_LEVEL_MAX;
            // Compares against MaxLevel, the highest level present. A table holding levels 1 to 6
            // against a CLUB_LEVEL_MAX of 8 logs here.
            if (cfgMax != MaxLevel)
                Debug.LogError($"[{TableName}] 等級上限與 ClubSetting 不一致：本表 {MaxLevel} 級／CLUB_LEVEL_MAX = {cfgMax}，取值一律以本表為準");
        }
    }

    /// <summary>
    /// One serialized row. SaveData reads only Setting; ID is not used in this file.
    /// </summary>
    [Serializable]
    public class ClubUpLvParse
    {
        public int ID;
        public ClubUpLvClass Setting;
    }

    [Serializable]
    public class ClubUpLvClass
    {
        public int CLUB_LEVEL;   // 社團等級（1 起算）
        public int EXP_TOTAL;    // 達到該級所需的「累積」經驗總量；升到下一級所需 = 下一級的 EXP_TOTAL − 本級
        [JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int TITLE_MSG_ID; // MessageID，社團等級頁標題
        [JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int SUBTITLE_MSG_ID; // MessageID，社團等級頁副標題
    }
}
