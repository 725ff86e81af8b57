/*
 * Sends lobby notifications and jumps through one reused static instance. Only the type, lobby
 * target and store target are written before sending.
 */
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 大廳事件：跳轉（GoTo 帶目的地）與大廳狀態通知。
    /// </summary>
    public struct LobbyEvent
    {
        public LobbyEventType Type;
        public LobbyTarget LobbyTarget;
        public StoreTarget StoreTarget;

        /// <summary>
        /// A single shared instance; each Trigger overwrites the three fields so targets from an
        /// earlier GoTo do not remain.
        /// </summary>
        private static LobbyEvent s_event;

        public static void Trigger(LobbyEventType type, LobbyTarget target = LobbyTarget.None, StoreTarget storeTarget = StoreTarget.None,
            object a = null, object b = null, object c = null, int d = 0, float e = 0f, object f = null, bool g = false)
        {
            s_event.Type = type;
            s_event.LobbyTarget = target;
            s_event.StoreTarget = storeTarget;
            EventMGR.SendNotify(s_event);
        }
    }

}
