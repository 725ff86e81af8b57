/*
 * Full-screen background that InitializeUI hides and OpenBackgroundClose shows; a click runs
 * CloseCallback. Clicking does not hide the background; whoever handles CloseCallback decides
 * that.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Utility.UI
{
    /// <summary>
    /// 全螢幕背景：開啟後點一下即呼叫 CloseCallback（點背景關閉畫面）。
    /// </summary>
    public class BackgroundCloseActor : MonoBehaviour, IPointerClickHandler
    {
        public Action CloseCallback;

        public void InitializeUI()
        {
            gameObject.SetActive(false);
        }

        public void OpenBackgroundClose()
        {
            gameObject.SetActive(true);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            CloseCallback?.Invoke();
        }
    }
}
