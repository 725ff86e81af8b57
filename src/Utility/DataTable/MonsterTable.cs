/*
 * Loads monster rows from a JSON array into a table keyed by MONSTER_ID and looks them up by ID.
 * Each SaveData call replaces the whole table.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Utility.Singleton;

namespace Utility.DataTable
{
    /// <summary>
    /// 怪物表（首領血量）。
    /// </summary>
    public class MonsterTable : Singleton<MonsterTable>
    {
        private readonly Dictionary<int, MonsterClass> _dictByID = new Dictionary<int, MonsterClass>();

        public void SaveData(string data)
        {
            _dictByID.Clear();
            // Null input, or a null deserialized list, gives an empty table.
            foreach (MonsterClass row in JsonConvert.DeserializeObject<List<MonsterClass>>(data ?? "[]") ?? new List<MonsterClass>())
            {
                // Null rows are skipped, and duplicate IDs keep the last row.
                if (row != null) _dictByID[row.MONSTER_ID] = row;
            }
        }

        public MonsterClass FindDataByID(int monsterID)
        {
            // Unknown IDs return null.
            return _dictByID.TryGetValue(monsterID, out MonsterClass row) ? row : null;
        }
    }

    [Serializable]
    public class MonsterClass
    {
        public int MONSTER_ID;
        public long MONSTER_HP;
    }
}
