using Utility.Event;

namespace BaseService
{
    /// <summary>
    /// 基礎服務事件：DoWork 跑一次載入進度，RoomReconnect 房間重連，TriggerLogOut 登出。
    /// Every Trigger call writes all fields, then sends one shared static instance.
    /// </summary>
    public struct BaseServiceEvent
    {
        public BaseServiceEventType Type;

        /// <summary>
        /// 不顯示載入畫面（進度照跑）
        /// </summary>
        public bool isHideLoading;

        /// <summary>
        /// 是否播放音效
        /// </summary>
        public bool isPlayingAudio;

        private static BaseServiceEvent s_event;

        public static void Trigger(BaseServiceEventType type, bool isHideLoading = false, bool isPlayingAudio = false)
        {
            s_event.Type = type;
            s_event.isHideLoading = isHideLoading;
            s_event.isPlayingAudio = isPlayingAudio;
            EventMGR.SendNotify(s_event);
        }
    }

    public enum BaseServiceEventType
    {
        DoWork,
        RoomReconnect,
        TriggerLogOut,
    }
}
