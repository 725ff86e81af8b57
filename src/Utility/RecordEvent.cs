/*
 * Raises record events through EventMGR with one reused static struct. ClearAllPackets bumps
 * ResetVersion before listeners are notified, so they already see the new value, and a flow that
 * saved the old value can tell it is stale.
 */
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 對戰紀錄事件；每次 ClearAllPackets（重連重置）ResetVersion 加一，進行中的非同步流程據此作廢
    /// </summary>
    public struct RecordEvent
    {
        public RecordEventType Type;
        private static RecordEvent s_event;

        public static int ResetVersion { get; private set; }

        public static void Trigger(RecordEventType type)
        {
            if (type == RecordEventType.ClearAllPackets)
            {
                ResetVersion++;
            }
            s_event.Type = type;
            EventMGR.SendNotify(s_event);
        }
    }

    public enum RecordEventType
    {
        Quit,
        ClearAllPackets,
    }
}
