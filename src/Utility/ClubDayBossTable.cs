/*
 * Keeps club day boss rows from a JSON array in a table keyed by DAY_BOSS_ID and answers lookups
 * by ID or by group. Each SaveData call replaces the whole table, so FindByID and FindByGroup see
 * only the latest load.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 社團日王表：每組（GROUP_ID）三種難度，各有怪物與評級 1..4 的獎章獎勵。
    /// </summary>
    public class ClubDayBossTable : Singleton<ClubDayBossTable>
    {
        private readonly Dictionary<int, ClubDayBossClass> _dictByID = new Dictionary<int, ClubDayBossClass>();

        public void SaveData(string data)
        {
            _dictByID.Clear();
            // Null data, or JSON that deserializes to null, leaves an empty table.
            foreach (ClubDayBossClass row in JsonConvert.DeserializeObject<List<ClubDayBossClass>>(data ?? "[]") ?? new List<ClubDayBossClass>())
            {
                // Null rows are skipped, and when two rows share a DAY_BOSS_ID the later one wins.
                if (row != null) _dictByID[row.DAY_BOSS_ID] = row;
            }
        }

        public ClubDayBossClass FindByID(int dayBossID)
        {
            // Returns null for an unknown ID instead of throwing.
            return _dictByID.TryGetValue(dayBossID, out ClubDayBossClass row) ? row : null;
        }

        public List<ClubDayBossClass> FindByGroup(int groupID)
        {
            var list = new List<ClubDayBossClass>();
            // Scans every row, and the result follows dictionary enumeration order, not
            // DIFFICULTY, so callers that need difficulty order must sort it.
            foreach (ClubDayBossClass row in _dictByID.Values)
            {
                if (row.GROUP_ID == groupID) list.Add(row);
            }
            return list;
        }
    }

    [Serializable]
    public class ClubDayBossClass
    {
        public int DAY_BOSS_ID;
        public int GROUP_ID;
        public int DIFFICULTY;          // 1..3
        public int MONSTER_ID;
        public long[] MEDAL_REWARD;     // 評級 1..4 的社團獎章
    }
}
