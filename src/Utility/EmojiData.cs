using System;

namespace Utility
{
    /// <summary>
    /// 表情槽位：TargetID 為道具 ID，ItemName 為送出的表情名
    /// </summary>
    [Serializable]
    public class EmojiData
    {
        public int TargetID;
        public string PrizeType = "";
        public string ItemName = "";
    }
}
