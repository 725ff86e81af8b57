using System;

namespace Utility
{
    /// <summary>
    /// 卡池中的一張卡：PosID 為格位（0-15，每列 4 格），AttributesType 為屬性，IsNormal 為可使用的一般狀態
    /// </summary>
    [Serializable]
    public class CardInfo
    {
        public int PosID;
        public int AttributesType;
        public bool IsNormal = true;
    }
}
