using UnityEngine;
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// Payload handled by CanvasLaunchLoading. Every Trigger call writes all fields, then sends one
    /// shared static instance.
    /// </summary>
    public struct LaunchLoadingEvent
    {
        /// <summary>
        /// 事件類型
        /// </summary>
        public LaunchLoadingEventType Type;

        /// <summary>
        /// 下载完成度（0-100）
        /// </summary>
        public float DownloadPercentage;

        /// <summary>
        /// 下载大小信息
        /// </summary>
        public string DownloadSize;


        /// <summary>
        /// 是否播放音效
        /// </summary>
        public bool IsPlayingAudio;


        /// <summary>
        /// This is the single instance reused by every Trigger call.
        /// </summary>
        private static LaunchLoadingEvent s_event = new LaunchLoadingEvent();

        /// <summary>
        /// 触发 Loading 事件
        /// </summary>
        /// <param name="type">事件类型</param>
        /// <param name="downloadPercentage">下载完成度（0-100）</param>
        /// <param name="downloadSize">下载大小信息</param>
        public static void Trigger(LaunchLoadingEventType type, float downloadPercentage = 0f, string downloadSize = null, bool isPlayingAudio = false)
        {
            // Every field is reassigned, so omitted arguments reset to their defaults instead of
            // keeping values from the previous trigger.
            s_event.Type = type;
            s_event.DownloadPercentage = downloadPercentage;
            s_event.DownloadSize = downloadSize;
            s_event.IsPlayingAudio = isPlayingAudio;
            EventMGR.SendNotify(s_event);
        }
    }
}
