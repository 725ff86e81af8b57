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
        private List<ItemClass> _all = new List<ItemClass>();
        private Dictionary<string, ItemClass> _dictByName = new Dictionary<string, ItemClass>();

        public void SaveData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                Singleton<TableCheck>.Inst.CheckTableList.Add("Item _ False");
                return;
            }
            Singleton<TableCheck>.Inst.CheckTableList.Add("Item _ True");
            _all = new List<ItemClass>();
            _dictByName = new Dictionary<string, ItemClass>();
            foreach (var parse in TableJson.DeserializeList<ItemParse>(data, "Item"))
            {
                if (parse?.Setting == null) continue;
                _all.Add(parse.Setting);
                if (!string.IsNullOrEmpty(parse.Setting.ITEM_NAME))
                    _dictByName[parse.Setting.ITEM_NAME] = parse.Setting;
            }
        }

        public ItemClass FindDataByName(string name)
        {
            return name != null && _dictByName.TryGetValue(name, out var item) ? item : null;
        }

        public ItemClass FindDataByType(string prizeType, string targetID)
        {
            return _all.Find(x => x.PRIZE_TYPE == prizeType && x.TARGET_ID == targetID);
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
        public string TIP_ID;
    }
}
