/*
 * Event payload for the looping loading canvas. Trigger overwrites every field of one shared
 * static instance and passes it to EventMGR.SendNotify, so each call replaces all five fields with
 * its arguments or their defaults. Because this is a struct, SendNotify receives a copy, and
 * listeners see only that call's values. CanvasLoopLoading reads just Type.
 */
using UnityEngine;
using Utility.Event;

namespace Utility
{
    public struct CavLoadingEvent
    {
        /// <summary>
        /// 事件類型
        /// </summary>
        public CavLoadingEventType Type;

        /// <summary>
        /// 下载完成度（0-100）
        /// </summary>
        public float DownloadPercentage;

        /// <summary>
        /// 下载大小信息
        /// </summary>
        public string DownloadSize;

        /// <summary>
        /// 開啟過場動畫
        /// </summary>
        public bool OpenLoadingTransition;

        /// <summary>
        /// 是否播放音效
        /// </summary>
        public bool IsPlayingAudio;


        /// <summary>
        /// A single reused instance. Fields left over from an earlier trigger never leak, because
        /// Trigger assigns all of them each time.
        /// </summary>
        private static CavLoadingEvent s_event = new CavLoadingEvent();

        /// <summary>
        /// 触发 Loading 事件
        /// </summary>
        /// <param name="type">事件类型</param>
        /// <param name="downloadPercentage">下载完成度（0-100）</param>
        /// <param name="downloadSize">下载大小信息</param>
        public static void Trigger(CavLoadingEventType type, float downloadPercentage = 0f, string downloadSize = null, bool openLoadingTransition = false, bool isPlayingAudio = false)
        {
            s_event.Type = type;
            s_event.DownloadPercentage = downloadPercentage;
            s_event.DownloadSize = downloadSize;
            s_event.OpenLoadingTransition = openLoadingTransition;
            s_event.IsPlayingAudio = isPlayingAudio;
            EventMGR.SendNotify(s_event);
        }
    }
}
