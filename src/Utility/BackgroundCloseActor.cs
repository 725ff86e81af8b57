using System;
using UnityEngine;
using UnityEngine.UI;
using Utility.Extensions;
using Utility.UI;

namespace Utility
{
    /// <summary>
    /// 全螢幕透明背景：點擊即呼叫 CloseCallback。
    /// </summary>
    public class BackgroundCloseActor : MonoBehaviour
    {
        public Action CloseCallback;

        public void InitializeUI()
        {
            // 需要可接收點擊的 Graphic
            Image image = gameObject.GetOrAddComponent<Image>();
            image.color = new Color(0f, 0f, 0f, 0f);
            image.raycastTarget = true;
            gameObject.GetOrAddComponent<ClickEvent>().OnClickCall = () => CloseCallback?.Invoke();
        }
    }
}
