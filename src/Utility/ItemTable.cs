using System.Collections.Generic;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 道具表（spec|list）
    /// </summary>
    public class ItemTable : Singleton<ItemTable>
    {
        private List<ItemClass> _datas = new List<ItemClass>();

        public void SaveData(List<ItemClass> datas)
        {
            _datas = datas ?? new List<ItemClass>();
        }

        /// <summary>
        /// 找欄位 column 的值等於 value 的第一列
        /// </summary>
        public ItemClass FindDataByType(string column, string value)
        {
            var field = typeof(ItemClass).GetField(column);
            if (field == null) return null;
            return _datas.Find(d => d != null && System.Convert.ToString(field.GetValue(d)) == value);
        }
    }

    [System.Serializable]
    public class ItemClass
    {
        public int ID;
        public string NAME = "";
        public string ICON = "";
        public string MESSAGE_ID = "";
        public int TitleID;
    }
}
