/*
 * A serializable slot record whose fields start as empty strings rather than null.
 */
using System;

namespace Utility
{
    /// <summary>
    /// 表情槽位：TargetID 為表情道具名，ItemName 為送出的表情名
    /// </summary>
    [Serializable]
    public class EmojiData
    {
        public string TargetID = "";
        public string PrizeType = "";
        public string ItemName = "";
    }
}
