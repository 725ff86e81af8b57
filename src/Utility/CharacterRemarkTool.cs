/*
 * Reads one character's deck and emoji data from the latest remark|characterget payload in
 * RemarkCharacterGetComment.Last. When that payload belongs to another character, both readers
 * return nothing. NewCharacterTool builds default decks from a skill list, mapping each character
 * ID to the IDs of its skill entries, and hands out copies of them.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 角色備註（remark|characterget）中的牌組資料
    /// </summary>
    public class CharacterRemarkTool : Singleton<CharacterRemarkTool>
    {
        public class CharacterRemarkData
        {
            public int CharacterID;
            public List<SkillData> SkillDatas = new List<SkillData>();
        }

        public class SkillData
        {
            public bool isUsing;
            public List<int> SkillList = new List<int>();
        }

        /// <summary>最近一次 remark|characterget 的內容是該角色時才有資料</summary>
        public CharacterRemarkData GetCharacterRemarkData(int characterID)
        {
            // Deserializes afresh on every call; a null Last gives null.
            var data = RemarkCharacterGetComment.Last?.ToObject<CharacterRemarkData>();
            return data != null && data.CharacterID == characterID ? data : null;
        }

        /// <summary>
        /// 角色的表情槽位（remark|characterget 的 EmojiSlots），最多 count 個；沒有資料時為空
        /// </summary>
        public List<EmojiData> GetAccountEmojiSlots(int characterID, int count)
        {
            var slots = new List<EmojiData>();
            JObject remark = RemarkCharacterGetComment.Last;
            // Returns the empty list when there is no payload or the payload is for another
            // character.
            if (remark == null || remark.Value<int>("CharacterID") != characterID) return slots;
            if (remark["EmojiSlots"] is JArray array)
            {
                foreach (var item in array)
                {
                    // Stops after count items; e.g. five stored slots with count 3 yield the first
                    // three. A count of 0 or less yields an empty list.
                    if (slots.Count >= count) break;
                    // A null slot is kept as null to preserve positions, so the result can contain
                    // null entries.
                    slots.Add(item.Type == JTokenType.Null ? null : item.ToObject<EmojiData>());
                }
            }
            return slots;
        }
    }

    /// <summary>
    /// 新角色的預設牌組：角色擁有的技能（skill|list）
    /// </summary>
    public class NewCharacterTool : Singleton<NewCharacterTool>
    {
        public readonly Dictionary<int, List<int>> DefaultDecks = new Dictionary<int, List<int>>();

        public void SaveSkillList(SkillListInfo info)
        {
            DefaultDecks.Clear();
            // A null info or null Skills leaves every deck cleared.
            foreach (var character in info?.Skills ?? new List<SkillsObj>())
            {
                // A later entry for the same character replaces the earlier deck.
                DefaultDecks[character.CharacterID] = character.Datas.ConvertAll(x => x.ID);
            }
        }

        public List<int> GetDefaultDeckSkills(int characterID)
        {
            // Returns a copy, so callers can edit it without changing the stored deck. Unknown IDs
            // get a new empty list.
            return DefaultDecks.TryGetValue(characterID, out var deck) ? new List<int>(deck) : new List<int>();
        }
    }
}
