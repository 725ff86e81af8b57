/*
 * Parses the mini game level table from JSON into a lookup by level ID and records the load result
 * in TableCheck. SaveData rebuilds the dictionary and always clears IsFromSpecList. SaveSpecList
 * calls it, then sets the flag only if at least one row was kept. Rows with a null setting or an
 * ID of 0 or less are dropped, and a repeated ID keeps the last row.
 */
using System;
using System.Collections.Generic;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 主題活動小遊戲關卡表。
    /// </summary>
    public class MiniGameLevelTable : Singleton<MiniGameLevelTable>
    {
        public const string TableName = "MiniGameLevels";

        private Dictionary<int, MiniGameLevelClass> _dictByID = new Dictionary<int, MiniGameLevelClass>();

        /// <summary>資料來自設定清單（至少一列）</summary>
        public bool IsFromSpecList { get; private set; }

        public void SaveSpecList(string data)
        {
            SaveData(data);
            IsFromSpecList = _dictByID.Count > 0;
        }

        public void SaveData(string data)
        {
            IsFromSpecList = false;
            if (string.IsNullOrEmpty(data))
            {
                // Empty input keeps the previous dictionary and records the table as missing.
                Singleton<TableCheck>.Inst.CheckTableList.Add(TableName + " _ Missing");
                return;
            }
            _dictByID = new Dictionary<int, MiniGameLevelClass>();
            foreach (var parse in TableJson.DeserializeList<MiniGameLevelParse>(data, TableName))
            {
                if (parse?.Setting != null && parse.Setting.MINIGAME_LEVEL_ID > 0)
                    _dictByID[parse.Setting.MINIGAME_LEVEL_ID] = parse.Setting;
            }
            Singleton<TableCheck>.Inst.CheckTableList.Add(TableName + " _ True");
        }

        public MiniGameLevelClass FindByID(int id) => _dictByID.TryGetValue(id, out var row) ? row : null;
    }

    [Serializable]
    public class MiniGameLevelParse
    {
        public MiniGameLevelClass Setting;
    }

    [Serializable]
    public class MiniGameLevelClass
    {
        public int MINIGAME_LEVEL_ID;
        public string MINIGAME_KEY;
        public int LEVEL;
    }
}
