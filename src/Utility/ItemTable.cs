using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 物品表：ITEM_NAME 為索引鍵，PRIZE_TYPE + TARGET_ID 對應獎勵
    /// </summary>
    public class ItemTable : Singleton<ItemTable>
    {
        private List<ItemClass> _items = new List<ItemClass>();

        public void SaveData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return;
            }
            var rows = JsonConvert.DeserializeObject<List<ItemParse>>(data) ?? new List<ItemParse>();
            _items = new List<ItemClass>(rows.Count);
            foreach (var row in rows)
            {
                if (row?.Setting != null) _items.Add(row.Setting);
            }
        }

        public ItemClass FindDataByName(string itemName)
        {
            if (string.IsNullOrEmpty(itemName)) return null;
            return _items.Find(i => i.ITEM_NAME == itemName);
        }

        public ItemClass FindDataByType(string prizeType, string targetId)
        {
            return _items.Find(i => i.PRIZE_TYPE == prizeType && i.TARGET_ID == targetId);
        }

        /// <summary>
        /// 道具是可在對戰中送出的表情（PRIZE_TYPE 為 Emoji）
        /// </summary>
        public static bool IsPlayableEmojiTarget(string targetID)
        {
            return Inst.FindDataByName(targetID)?.PRIZE_TYPE == "Emoji";
        }

        /// <summary>
        /// 表情所屬角色（表情道具的 TARGET_ID）；不是表情時為 0
        /// </summary>
        public static int GetEmojiCharacterID(string targetID)
        {
            return IsPlayableEmojiTarget(targetID) && int.TryParse(Inst.FindDataByName(targetID).TARGET_ID, out int id) ? id : 0;
        }
    }

    [Serializable]
    public class ItemParse
    {
        public ItemClass Setting = null;
    }

    [Serializable]
    public class ItemClass
    {
        public string ITEM_NAME;
        public string MESSAGE_ID;
        public int TIP_ID;
        public string PRIZE_TYPE;
        public string TARGET_ID;
        public string RARITY;
        public string ICON;
    }
}
