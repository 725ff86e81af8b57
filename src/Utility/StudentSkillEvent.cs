/*
 * Sends a request to open one character's skill page through EventMGR. Trigger writes the type and
 * character ID onto one shared static instance before each send.
 */
using Utility.Event;

namespace Utility
{
    public enum StudentSkillEventType
    {
        Open,
    }

    /// <summary>
    /// 學員技能頁事件：Open 開啟角色 CharacterID 的技能頁
    /// </summary>
    public struct StudentSkillEvent
    {
        public StudentSkillEventType Type;
        public int CharacterID;
        private static StudentSkillEvent s_event;

        public static void Trigger(StudentSkillEventType type, int characterID, int a = 0, int b = 0, int c = 0, bool d = false)
        {
            s_event.Type = type;
            s_event.CharacterID = characterID;
            EventMGR.SendNotify(s_event);
        }
    }
}
