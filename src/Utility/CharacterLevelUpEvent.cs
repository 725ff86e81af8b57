/*
 * Event struct sent through EventMGR to ask listeners to check for and play the level-up
 * animation. Trigger overwrites a single static instance before sending it.
 */
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 角色升級事件：升級畫面建立後要求檢查並播放升級動畫
    /// </summary>
    public struct CharacterLevelUpEvent
    {
        public CharacterLevelUpEventType Type;
        private static CharacterLevelUpEvent s_event;

        public static void Trigger(CharacterLevelUpEventType type)
        {
            s_event.Type = type;
            EventMGR.SendNotify(s_event);
        }
    }

    public enum CharacterLevelUpEventType
    {
        CheckCharacterLevelUpAnimation,
    }
}
