using System;
using System.Collections.Generic;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 道具表
    /// </summary>
    public class ItemTable : Singleton<ItemTable>
    {
        private readonly Dictionary<int, ItemClass> _dictByID = new Dictionary<int, ItemClass>();
        private readonly Dictionary<string, ItemClass> _dictByName = new Dictionary<string, ItemClass>();

        public void SaveData(List<ItemClass> rows)
        {
            _dictByID.Clear();
            _dictByName.Clear();
            foreach (var row in rows)
            {
                _dictByID[row.ID] = row;
                _dictByName[row.NAME] = row;
            }
        }

        public ItemClass FindDataByID(int id)
        {
            return _dictByID.TryGetValue(id, out var row) ? row : null;
        }

        public ItemClass FindDataByName(string name)
        {
            return name != null && _dictByName.TryGetValue(name, out var row) ? row : null;
        }

        /// <summary>
        /// 道具是可在對戰中送出的表情
        /// </summary>
        public static bool IsPlayableEmojiTarget(int targetID)
        {
            return Inst.FindDataByID(targetID)?.TYPE == "Emoji";
        }

        /// <summary>
        /// 表情所屬角色；不是表情或找不到時為 0
        /// </summary>
        public static int GetEmojiCharacterID(int targetID)
        {
            return IsPlayableEmojiTarget(targetID) ? Inst.FindDataByID(targetID).CHARACTER_ID : 0;
        }
    }

    [Serializable]
    public class ItemClass
    {
        public int ID;
        public string NAME = "";
        public string TYPE = "";
        public string ICON = "";
        public int CHARACTER_ID;
    }
}
