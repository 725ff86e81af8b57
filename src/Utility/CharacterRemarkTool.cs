using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 角色備註（remark|characterget）：帳號在各角色上設定的表情槽位
    /// </summary>
    public class CharacterRemarkTool : Singleton<CharacterRemarkTool>
    {
        /// <summary>
        /// 角色的表情槽位，最多 count 個；沒有資料時為空
        /// </summary>
        public List<EmojiData> GetAccountEmojiSlots(int characterID, int count)
        {
            var slots = new List<EmojiData>();
            JObject remark = RemarkCharacterGetComment.Last;
            if (remark == null || remark.Value<int>("CharacterID") != characterID) return slots;
            if (remark["EmojiSlots"] is JArray array)
            {
                foreach (var item in array)
                {
                    if (slots.Count >= count) break;
                    slots.Add(item.Type == JTokenType.Null ? null : item.ToObject<EmojiData>());
                }
            }
            return slots;
        }
    }
}
