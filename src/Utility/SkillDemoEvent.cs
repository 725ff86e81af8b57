/*
 * Trigger overwrites one shared static struct with the given type, character and skill IDs and
 * hands it to EventMGR.SendNotify. Every call reuses that same field, so the values of the latest
 * call are the ones sent.
 */
using Utility.Event;

namespace Utility
{
    public enum SkillDemoEventType
    {
        ShowCanvas,
    }

    /// <summary>
    /// 技能展示事件：ShowCanvas 展示角色 CharacterID 的技能 SkillID
    /// </summary>
    public struct SkillDemoEvent
    {
        public SkillDemoEventType Type;
        public int CharacterID;
        public int SkillID;
        private static SkillDemoEvent s_event;

        public static void Trigger(SkillDemoEventType type, int characterID, int skillID)
        {
            s_event.Type = type;
            s_event.CharacterID = characterID;
            s_event.SkillID = skillID;
            EventMGR.SendNotify(s_event);
        }
    }
}
