/*
 * Loads the weekly boss rows, drops any whose ENABLED is not 1, and indexes the rest three ways:
 * by WEEK_BOSS_ID, by SEASON as a list sorted by WEEK_BOSS_ID, and by ID to its 1-based position
 * in that sorted list. Level lookups, season counts and the week-to-season rotation all read those
 * season lists, so they reflect only enabled rows. Verify runs after a successful load and only
 * logs. It checks that seasons have equal level counts, that KING_TARGET_LV fits, and that growth,
 * monster and scene IDs are filled in. Before SaveData succeeds, lookups return null, 0, false or
 * empty lists, and GetAll returns null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// WeekBoss 主表（規格文件 § 2.2.6）。
    /// 依 SEASON 分季，每季依 WEEK_BOSS_ID 排出各級。
    /// prefab/傷害/結算/獎勵全部走既有系統，這張表只管「血條怎麼長、這一級是哪一關」。
    /// </summary>
    public class ClubWeekBossTable : Singleton<ClubWeekBossTable>
    {
        public const string TableName = "ClubWeekBosses";

        private Dictionary<int, ClubWeekBossClass> _dictByID;
        private Dictionary<int, List<ClubWeekBossClass>> _dictBySeason;  // 每季依「週名次顯示順序」排好的各級
        private Dictionary<int, int> _levelByID;                         // WEEK_BOSS_ID → 當季第幾級（1 起算，挑戰次數用）
        private List<ClubWeekBossClass> _all;

        public bool IsFromServer { get; private set; }

        public void SaveData(string data)
        {
            IsFromServer = false;

            if (string.IsNullOrEmpty(data))
            {
                Singleton<TableCheck>.Inst.CheckTableList.Add($"{TableName} _ Missing");
                Debug.LogWarning($"[{TableName}] spec 未提供 ClubWeekBosses 欄位，社團週王資料為空（後端待補）");
                return;
            }

            List<ClubWeekBossParse> list = TableJson.DeserializeList<ClubWeekBossParse>(data, TableName);
            _all = new List<ClubWeekBossClass>(list.Count);
            _dictByID = new Dictionary<int, ClubWeekBossClass>(list.Count);
            _dictBySeason = new Dictionary<int, List<ClubWeekBossClass>>();
            _levelByID = new Dictionary<int, int>(list.Count);
            // Counts the rows dropped for ENABLED != 1 so that the zero-row error and Verify can
            // report them.
            int disabled = 0;

            foreach (ClubWeekBossParse parse in list)
            {
                ClubWeekBossClass setting = parse?.Setting;
                if (setting == null) continue;

                // Disabled rows are left out of every index, so they never count as a level and
                // never make a season exist.
                if (setting.ENABLED != 1)
                {
                    disabled++;
                    continue; // 未上線：保留 ENABLED = 0 的格式骨架，啟用時改 1 即可（規格 2.2.6）
                }

                _all.Add(setting);
                // A repeated WEEK_BOSS_ID overwrites the earlier row here, but both rows stay in
                // _all and in their season list.
                _dictByID[setting.WEEK_BOSS_ID] = setting;

                if (!_dictBySeason.TryGetValue(setting.SEASON, out List<ClubWeekBossClass> season))
                {
                    season = new List<ClubWeekBossClass>();
                    _dictBySeason[setting.SEASON] = season;
                }
                season.Add(setting);
            }

            if (_all.Count == 0)
            {
                Singleton<TableCheck>.Inst.CheckTableList.Add($"{TableName} _ False");
                Debug.LogError($"[{TableName}] 解析後 0 筆可用資料（{disabled} 筆 ENABLED != 1），社團週王無法開啟");
                return;
            }

            // 同一季內依 WEEK_BOSS_ID 由小到大排，當作「週名次顯示順序」
            foreach (List<ClubWeekBossClass> season in _dictBySeason.Values)
            {
                season.Sort((a, b) => a.WEEK_BOSS_ID.CompareTo(b.WEEK_BOSS_ID));
                // Level is the 1-based position after sorting. For example, IDs 305, 301 and 310
                // in one season become levels 2, 1 and 3.
                for (int i = 0; i < season.Count; i++)
                    _levelByID[season[i].WEEK_BOSS_ID] = i + 1;
            }

            Singleton<TableCheck>.Inst.CheckTableList.Add($"{TableName} _ True");
            IsFromServer = true;
            Verify(disabled);
        }

        public List<ClubWeekBossClass> GetAll()
        {
            return _all;
        }

        public ClubWeekBossClass FindByID(int weekBossID)
        {
            if (_dictByID != null && _dictByID.TryGetValue(weekBossID, out ClubWeekBossClass value))
                return value;

            return null;
        }

        public List<ClubWeekBossClass> FindBySeason(int season)
        {
            if (_dictBySeason != null && _dictBySeason.TryGetValue(season, out List<ClubWeekBossClass> value))
                return value;

            // A miss returns a fresh empty list. A hit returns the stored list itself, so any
            // change a caller makes to a hit alters the table.
            return new List<ClubWeekBossClass>();
        }

        // 第 level 級（1 起算）的關卡設定；超出該季級數時回 null
        public ClubWeekBossClass FindByLevel(int season, int level)
        {
            List<ClubWeekBossClass> list = FindBySeason(season);
            // Level maps straight to a list index, so level 1 is the season's lowest enabled
            // WEEK_BOSS_ID.
            if (level < 1 || level > list.Count) return null;

            return list[level - 1];
        }

        public int GetLevel(int weekBossID)
        {
            // Returns 0 for an ID that is unknown or that belongs to a disabled row.
            if (_levelByID != null && _levelByID.TryGetValue(weekBossID, out int level))
                return level;
            return 0;
        }

        // 這一季表上實際有幾級（0 = 該季全 ENABLED = 0）
        public int GetMaxLevel(int season)
        {
            return FindBySeason(season).Count;
        }

        // 該季是否有任何一級 ENABLED = 1
        public bool HasSeason(int season)
        {
            return FindBySeason(season).Count > 0;
        }

        // 目前表上開放的總季數（SEASON 從 1 起算、逐季連號；第 1 季缺就回 0）
        public int GetSeasonCount()
        {
            int count = 0;
            while (HasSeason(count + 1)) count++;
            return count;
        }

        // weekID 起算的輪播季號：weekID 1 起由 S1 起算，逐週錯開
        // 回 0 代表該週沒有可用的季（所有季全關）
        public int ResolveSeason(long weekID)
        {
            int seasonCount = GetSeasonCount();
            if (weekID <= 0 || seasonCount <= 0) return 0;
            // With 3 seasons, weeks 1, 2 and 3 map to seasons 1, 2 and 3, and week 4 wraps back to
            // season 1. The weekID ≤ 0 check keeps the modulo result from turning zero or
            // negative.
            return (int)((weekID - 1) % seasonCount) + 1;
        }

        // 建議角色（表沒帶就回空陣列）
        public static List<int> GetRecommendCharacters(ClubWeekBossClass boss)
        {
            // Returns the row's own list when present, so callers share it. A null boss or a
            // missing list gives a new empty list.
            return boss?.RECOMMEND_CHARS ?? new List<int>();
        }

        private void Verify(int disabledCount)
        {
            if (disabledCount > 0)
                Debug.Log($"[{TableName}] 已濾掉 {disabledCount} 筆 ENABLED != 1 的資料，剩 {_all.Count} 筆可用");

            int expected = 0;
            int expectedSeason = 0;

            // The first season enumerated sets the expected level count. Every stored season has
            // at least one row, so expected is positive from then on.
            foreach (KeyValuePair<int, List<ClubWeekBossClass>> pair in _dictBySeason)
            {
                if (expected <= 0)
                {
                    expected = pair.Value.Count;
                    expectedSeason = pair.Key;
                    continue; // 第一個季當基準
                }

                if (pair.Value.Count != expected)
                    Debug.LogError($"[{TableName}] SEASON {pair.Key} 有 {pair.Value.Count} 級，與 SEASON {expectedSeason} 的 {expected} 級不符");
            }

            // 目標等級不能超過表上的等級數，否則目標等級永遠達不到（§ 2.2.5）
            int target = Singleton<ClubSettingTable>.Inst?.Setting?.KING_TARGET_LV ?? 0;
            if (target > 0 && expected > 0 && target > expected)
                Debug.LogError($"[{TableName}] KING_TARGET_LV = {target} 超過表上的 {expected} 級，目標等級永遠達不到");

            // 血量成長曲線與關卡資訊缺漏檢查
            foreach (KeyValuePair<int, List<ClubWeekBossClass>> pair in _dictBySeason)
            {
                int missMonster = 0;
                int missScene = 0;
                foreach (ClubWeekBossClass lvl in pair.Value)
                {
                    // A missing GROWTH_ID is logged as an error for each row. Missing MONSTER_ID
                    // and SCENE_ID values are only tallied and reported once per season as
                    // warnings.
                    if (lvl.GROWTH_ID <= 0)
                        Debug.LogError($"[{TableName}] WEEK_BOSS_ID {lvl.WEEK_BOSS_ID} 未填 GROWTH_ID，該級血量成長曲線查不到");
                    if (lvl.MONSTER_ID <= 0) missMonster++;
                    if (lvl.SCENE_ID <= 0) missScene++;
                }
                if (missMonster > 0)
                    Debug.LogWarning($"[{TableName}] SEASON {pair.Key} 有 {missMonster}/{pair.Value.Count} 級未填 MONSTER_ID（企劃待補）");
                if (missScene > 0)
                    Debug.LogWarning($"[{TableName}] SEASON {pair.Key} 有 {missScene}/{pair.Value.Count} 級未填 SCENE_ID（企劃待補）");
            }
        }
    }

    [Serializable]
    public class ClubWeekBossParse
    {
        public int ID;
        public ClubWeekBossClass Setting;
    }

    [Serializable]
    public class ClubWeekBossClass
    {
        public int WEEK_BOSS_ID;
        public int SEASON;                       // 季號，1 起算，依序輪替
        public int GROWTH_ID;                    // 對 CLUB_WEEK_BOSS_GROWTH.REF_LEVEL（血量/倍率探針）
        [JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int MONSTER_ID;                   // 打穿關卡出哪隻怪（關卡資訊，伺服器端用）
        [JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int SCENE_ID;                     // PlayScene，客端進場用（規格 § 4.2 service 方法 4）
        /// <summary>
        /// May be null when the row carries no list. Read it through GetRecommendCharacters to get
        /// an empty list instead.
        /// </summary>
        public List<int> RECOMMEND_CHARS;        // 建議角色卡 character_id 清單
        [JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int RECOMMEND_MSG_ID;             // MESSAGE_TABLE.MESSAGE_ID，建議說明文案
        public string ART_KEY;
        public int ENABLED;                       // 0 = 格式骨架未上線，客端排除
    }
}
