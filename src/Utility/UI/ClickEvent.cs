/*
 * Forwards a pointer click on this object to OnClickCall; a subclass can override OnPointerClick
 * to add steps before calling the base.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Utility.UI
{
    /// <summary>
    /// 點擊節點時呼叫 OnClickCall。
    /// </summary>
    public class ClickEvent : MonoBehaviour, IPointerClickHandler
    {
        public Action OnClickCall;

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            OnClickCall?.Invoke();
        }
    }
}
