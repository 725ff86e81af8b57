/*
 * Loads the item table from JSON and answers lookups. SaveData records the load result with
 * TableCheck, then builds a full list and a name index. FindDataByType scans the list, and the
 * emoji helpers use the name index.
 */
using System;
using System.Collections.Generic;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 道具表：以 ITEM_NAME（中文原文）或 PRIZE_TYPE + TARGET_ID 查詢。
    /// </summary>
    public class ItemTable : Singleton<ItemTable>
    {
        /// <summary>
        /// The list keeps the table order, so FindDataByType returns the first match in that order.
        /// </summary>
        private List<ItemClass> _all = new List<ItemClass>();
        /// <summary>
        /// The name index holds only items with a non-empty ITEM_NAME; when two items share a name,
        /// the later row wins.
        /// </summary>
        private Dictionary<string, ItemClass> _dictByName = new Dictionary<string, ItemClass>();

        public void SaveData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                // On empty data the earlier table stays loaded, and only the failure is recorded.
                Singleton<TableCheck>.Inst.CheckTableList.Add("Item _ False");
                return;
            }
            Singleton<TableCheck>.Inst.CheckTableList.Add("Item _ True");
            // New collections replace the old ones, so rows from a previous load do not remain.
            _all = new List<ItemClass>();
            _dictByName = new Dictionary<string, ItemClass>();
            foreach (var parse in TableJson.DeserializeList<ItemParse>(data, "Item"))
            {
                // Rows that are null or have no Setting are skipped in both collections.
                if (parse?.Setting == null) continue;
                _all.Add(parse.Setting);
                if (!string.IsNullOrEmpty(parse.Setting.ITEM_NAME))
                    _dictByName[parse.Setting.ITEM_NAME] = parse.Setting;
            }
        }

        public ItemClass FindDataByName(string name)
        {
            // A null name returns null without a lookup, because Dictionary rejects null keys.
            return name != null && _dictByName.TryGetValue(name, out var item) ? item : null;
        }

        public ItemClass FindDataByType(string prizeType, string targetID)
        {
            // The comparison is an exact, case-sensitive string match on both fields; with no
            // match the result is null.
            return _all.Find(x => x.PRIZE_TYPE == prizeType && x.TARGET_ID == targetID);
        }

        /// <summary>
        /// 道具是可在對戰中送出的表情（PRIZE_TYPE 為 Emoji）
        /// </summary>
        public static bool IsPlayableEmojiTarget(string targetID)
        {
            // The argument is looked up as an ITEM_NAME. An unknown name gives null, and null !=
            // "Emoji" gives false.
            return Inst.FindDataByName(targetID)?.PRIZE_TYPE == "Emoji";
        }

        /// <summary>
        /// 表情所屬角色（表情道具的 TARGET_ID）；不是表情時為 0
        /// </summary>
        public static int GetEmojiCharacterID(string targetID)
        {
            // Example: a name whose item has PRIZE_TYPE "Emoji" and TARGET_ID "12" returns 12. A
            // non-numeric TARGET_ID or a non-emoji item returns 0.
            return IsPlayableEmojiTarget(targetID) && int.TryParse(Inst.FindDataByName(targetID).TARGET_ID, out int id) ? id : 0;
        }
    }

    [Serializable]
    public class ItemParse
    {
        public int ID;
        public ItemClass Setting;
    }

    [Serializable]
    public class ItemClass
    {
        public string ITEM_NAME;
        public string PRIZE_TYPE;
        public string TARGET_ID;
        public string MESSAGE_ID;
        public int TIP_ID;
        public string RARITY;
        public string ICON;
    }
}
