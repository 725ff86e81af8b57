/*
 * Parses the board table JSON into a dictionary keyed by BOARD_ID, which FindDataByID reads once
 * SaveData has run. GetBoardEffectName maps a fixed set of four board effect names to effect IDs.
 * BoardClass turns its optional priority field into a value usable for ordering.
 */
using System.Collections.Generic;
using Game.AOT;
using Utility.Singleton;

namespace Utility
{
    public class BoardTable : Singleton<BoardTable>
    {
        private Dictionary<int, BoardClass> _boardDict;
        
        /// <summary>
        /// 解析看板JSON
        /// </summary>
        public void SaveData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                Singleton<TableCheck>.Inst.CheckTableList.Add("Board _ False");
                return;
            }
            Singleton<TableCheck>.Inst.CheckTableList.Add("Board _ True");

            var list = TableJson.DeserializeList<BoardParse>(data, "Board");
            var count = list.Count;
            // The dictionary is replaced on every load, so entries from an earlier load are
            // discarded.
            _boardDict = new Dictionary<int, BoardClass>(count);

            foreach (var item in list)
            {
                // Rows without settings are skipped. When a BOARD_ID repeats, the last row read
                // wins.
                if (item?.Setting == null)
                {
                    continue;
                }

                var boardData = item.Setting;
                // Keyed by the setting's BOARD_ID, not by the row's own ID field.
                _boardDict[boardData.BOARD_ID] = boardData;
            }
        }
        
        /// <summary>
        /// 查找看板Data
        /// </summary>
        public BoardClass FindDataByID(int id)
        {
            if (_boardDict != null && _boardDict.TryGetValue(id, out var parse))
            {
                return parse;
            }

            // Returns null both for an unknown ID and when no table has been loaded.
            return null;
        }
        
        /// <summary>
        /// 取得看板特效id
        /// </summary>
        public string GetBoardEffectName(string boardEffect)
        {
            string boardEffectID = "";
            // Any name outside these four cases, including null, falls through and returns an
            // empty string.
            switch (boardEffect)
            {
                case "taunt_board_1":
                    boardEffectID = "taunt_1";
                    break;
                case "taunt_board_2":
                    boardEffectID = "taunt_2";
                    break;
                case "faint_board":
                    boardEffectID = "E000001";
                    break;
                case "sleep_board":
                    boardEffectID = "E000003";
                    break;
            }
            return boardEffectID;
        }
    }
    
    [System.Serializable]
    public class BoardParse
    {
        public int ID;
        public BoardClass Setting;
    }

    [System.Serializable]
    public class BoardClass
    {
        public int BOARD_ID;                    // 看板ID
        public string BOARD_EFFECT;             // 看板Effect
        public string BOARD_POS;                // 看板位置
        public string UI_EFFECT_CASTING;        // 施放狀態特效
        public string UI_EFFECT_WAITTING;       // 待命狀態特效
        public string UI_EFFECT_HP;             // 是否展示血條
        public string TARGET;                   // 全隊or個人
        public int? BOARD_PRIORITY;             // 行動优先级，从大到小依次最先行动。空或NULL时按优先级=500处理，保证全版本完全兼容。

        /// <summary>策划文档默认优先级</summary>
        public const int DefaultPriority = 500;

        /// <summary>实际参与排序的优先级（空值保底为500）</summary>
        public int Priority
        {
            get
            {
                // Zero and negative values are treated the same as a missing value. Example: null,
                // 0 or -3 give 500, while 800 gives 800.
                if (!BOARD_PRIORITY.HasValue || BOARD_PRIORITY.Value <= 0)
                {
                    return DefaultPriority;
                }
                return BOARD_PRIORITY.Value;
            }
        }
    }
}
