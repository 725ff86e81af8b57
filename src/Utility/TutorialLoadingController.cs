/*
 * Tells callers whether the tutorial loading canvas is currently active.
 */
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 載入畫面分流：教學載入畫面（CanvasTutorialLoading）顯示中時由它負責載入表現，其他載入畫面不再顯示。
    /// </summary>
    public static class TutorialLoadingController
    {
        /// <summary>
        /// Find matches this exact name across loaded scenes, so any other active object with this
        /// name also reports as handled.
        /// </summary>
        private const string TutorialLoadingCanvasName = "CanvasTutorialLoading";

        /// <summary>
        /// 教學載入畫面正在顯示時回傳 true（已處理）；否則 false，由呼叫端顯示一般載入畫面。
        /// </summary>
        public static bool TryHandleShowLoading()
        {
            // GameObject.Find 只找啟用中的節點，畫面隱藏時視為未處理
            return GameObject.Find(TutorialLoadingCanvasName) != null;
        }
    }
}
