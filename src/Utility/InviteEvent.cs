/*
 * Sends a notification that invite data should be reloaded. Each Trigger sends a new instance.
 */
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 邀請資料事件：invite|info 回覆後 ReloadInviteData
    /// </summary>
    public struct InviteEvent
    {
        public InviteEventType Type;

        public static void Trigger(InviteEventType type)
        {
            // A new struct is built on every call, unlike the static instance that the other
            // events reuse.
            EventMGR.SendNotify(new InviteEvent { Type = type });
        }
    }

    public enum InviteEventType
    {
        ReloadInviteData,
    }
}
