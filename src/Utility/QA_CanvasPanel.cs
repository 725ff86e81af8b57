/*
 * Base for QA sub-panels placed in a prefab. Visibility is switched through the CanvasGroup's
 * alpha, raycast blocking and interactivity rather than by deactivating the object. The optional
 * close button calls Close, which runs actionClose before hiding.
 */
using System;
using UnityEngine;
using Utility.Extensions;
using Utility.UI;

namespace Utility
{
    /// <summary>
    /// QA 子畫面（prefab 內）：以 CanvasGroup 顯示 / 隱藏；返回回 QA 母頁，全部關閉收掉整個 QA。
    /// </summary>
    public abstract class QA_CanvasPanel : MonoBehaviour
    {
        public CanvasGroup canvasGroup;
        /// <summary>返回鍵（可無）</summary>
        public GameObject btn_Close;

        public Action actionClose;
        public Action actionCloseAll;

        /// <summary>
        /// Subclasses that override Awake must call the base, or the close button is never wired.
        /// </summary>
        protected virtual void Awake()
        {
            if (btn_Close != null)
            {
                btn_Close.GetOrAddComponent<ClickEvent>().OnClickCall = Close;
            }
        }

        public void ShowCanvas()
        {
            canvasGroup.alpha = 1.0f;
            canvasGroup.blocksRaycasts = true;
            canvasGroup.interactable = true;
        }

        public void HideCanvas()
        {
            canvasGroup.alpha = 0;
            canvasGroup.blocksRaycasts = false;
            canvasGroup.interactable = false;
        }

        /// <summary>返回 QA 母頁</summary>
        public void Close()
        {
            actionClose?.Invoke();
            HideCanvas();
        }
    }
}
