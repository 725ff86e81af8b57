using System;

namespace Utility
{
    /// <summary>
    /// 物品表的一列
    /// </summary>
    [Serializable]
    public class ItemClass
    {
        public string TARGET_ID;
        public string NAME;
    }
}
