using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 道具表（Item）：依獎勵類型 + 目標 ID 找道具
    /// </summary>
    public class ItemTable : Singleton<ItemTable>
    {
        private readonly List<ItemClass> _rows = new List<ItemClass>();

        public void SaveData(string json)
        {
            _rows.Clear();
            _rows.AddRange(JsonConvert.DeserializeObject<List<ItemClass>>(json) ?? new List<ItemClass>());
        }

        public ItemClass FindDataByType(string prizeType, string targetId)
        {
            return _rows.Find(x => x.PRIZE_TYPE == prizeType && x.TARGET_ID == targetId);
        }
    }

    [Serializable]
    public class ItemClass
    {
        public string PRIZE_TYPE;
        public string TARGET_ID;
        public string MESSAGE_ID;
    }
}
