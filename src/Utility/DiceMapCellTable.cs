/*
 * Builds per-event lists of board cells from the serialized table and hands out copies of them.
 * SaveData clears the previous index first, groups each row under its event ID, and sorts every
 * group by CELL_NO. Verify then logs any group whose numbering does not run 0, 1, 2 and so on by
 * position; nothing is removed or corrected. TryGetCells is the only read path and succeeds only
 * for an event that has at least one cell.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 骰子地圖的特效格表（動態長路）。
    /// DiceMaps.DICE_LENGTH 已在表上、界面都有，但「七個特殊事件」從沒有
    /// 「哪一格」的來源——這裡補上，副棋盤快取命中時優先用這張，
    /// 配色／星位／結算／居中這些一律照舊走既有邏輯。
    /// </summary>
    public class DiceMapCellTable : Singleton<DiceMapCellTable>
    {
        public const string TableName = "DiceMapCells";

        // EVENT_ID = FEVER_ABILITY_INDEXES.FEVER_ABILITY_ID
        // CELL_NO 由 0 連續而且唯一定一格
        private Dictionary<int, List<DiceMapCell>> _dictByEvent = new Dictionary<int, List<DiceMapCell>>();

        public bool IsFromServer { get; private set; }

        public void SaveData(string data)
        {
            IsFromServer = false;
            // Reset before the empty check, so an empty payload also clears any cells loaded
            // earlier.
            _dictByEvent = new Dictionary<int, List<DiceMapCell>>();

            if (string.IsNullOrEmpty(data))
            {
                Singleton<TableCheck>.Inst.CheckTableList.Add($"{TableName} _ Missing");
                return;
            }

            foreach (DiceMapCellParse parse in TableJson.DeserializeList<DiceMapCellParse>(data, TableName))
            {
                DiceMapCellSetting setting = parse?.Setting;
                if (setting == null) continue;

                // The row-level EventID takes priority when positive. Otherwise the setting's
                // EVENT_ID is used, and rows with neither are dropped.
                int eventID = parse.EventID > 0 ? parse.EventID : setting.EVENT_ID;
                if (eventID <= 0) continue;

                if (!_dictByEvent.TryGetValue(eventID, out List<DiceMapCell> list))
                {
                    list = new List<DiceMapCell>();
                    _dictByEvent[eventID] = list;
                }

                // CELL_NO defaults to -1 in the setting, so when the setting carries no cell
                // number the row-level CellNo is used instead.
                list.Add(new DiceMapCell
                {
                    CELL_NO = setting.CELL_NO >= 0 ? setting.CELL_NO : parse.CellNo,
                    CELL_TYPE = setting.CELL_TYPE,
                    CELL_PARAM = setting.CELL_PARAM,
                    CELL_ICON = setting.CELL_ICON
                });
            }

            foreach (List<DiceMapCell> list in _dictByEvent.Values)
                list.Sort((a, b) => a.CELL_NO.CompareTo(b.CELL_NO));

            // Marked True even when every row was dropped. IsFromServer is what shows whether any
            // event actually has cells.
            Singleton<TableCheck>.Inst.CheckTableList.Add($"{TableName} _ True");
            IsFromServer = _dictByEvent.Count > 0;
            Verify();
        }

        /// <summary>此事件有伺服器表 → 格子清單（副棋盤長度應等於 DICE_LENGTH）</summary>
        public bool TryGetCells(int eventID, out List<DiceMapCell> cells)
        {
            cells = null;
            if (!_dictByEvent.TryGetValue(eventID, out List<DiceMapCell> list) || list.Count == 0)
                return false;

            // Returns a new list, so callers can add or remove entries without changing the stored
            // group.
            cells = new List<DiceMapCell>(list);
            return true;
        }

        private void Verify()
        {
            // 同一事件內 CELL_NO 必須由 0 連續而且不重
            foreach (KeyValuePair<int, List<DiceMapCell>> pair in _dictByEvent)
            {
                for (int i = 0; i < pair.Value.Count; i++)
                {
                    // For example, sorted numbers 0, 1, 3 fail at index 2, and duplicates 0, 0, 1
                    // fail at index 1. Only the first mismatch per event is logged.
                    if (pair.Value[i].CELL_NO != i)
                    {
                        Debug.LogError($"[{TableName}] EVENT_ID {pair.Key} 的 CELL_NO 不是由 0 連續（第 {i} 格是 {pair.Value[i].CELL_NO}）");
                        break;
                    }
                }
            }
        }
    }

    [Serializable]
    public class DiceMapCellParse
    {
        public int EventID;
        public int CellNo;
        public DiceMapCellSetting Setting;
    }

    [Serializable]
    public class DiceMapCellSetting
    {
        [JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int EVENT_ID;
        [JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int CELL_NO = -1;
        public string CELL_TYPE;
        [JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int CELL_PARAM;
        public string CELL_ICON;
    }
}
