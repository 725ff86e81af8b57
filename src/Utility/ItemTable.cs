using System.Collections.Generic;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 物品表
    /// </summary>
    public class ItemTable : Singleton<ItemTable>
    {
        private readonly List<ItemClass> _all = new List<ItemClass>();

        /// <summary>依名稱找物品；找不到回傳 null</summary>
        public ItemClass FindDataByName(string name)
        {
            return _all.Find(item => item.NAME == name);
        }
    }
}
