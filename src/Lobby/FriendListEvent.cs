/*
 * Sends friend-list notifications through EventMGR. Trigger reuses one static value, overwriting
 * its Type on each call before sending it.
 */
using Utility.Event;

namespace Lobby
{
    /// <summary>
    /// 好友列表事件：UserQuitFight 好友對戰結束（邀請失敗或離場）
    /// </summary>
    public struct FriendListEvent
    {
        public FriendListEventType Type;
        private static FriendListEvent s_event;

        public static void Trigger(FriendListEventType type)
        {
            s_event.Type = type;
            EventMGR.SendNotify(s_event);
        }
    }

    public enum FriendListEventType
    {
        UserQuitFight,
    }
}
