using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Utility
{
    public class CharacterIsHoldActorButton : Button
    {
        public Action OnHoldCallback;
        public Action OnClickCallback;

        private bool _isHold = false;
        private const float HoldDelaySeconds = 3f;
        private const float ClickDelaySeconds = 0.5f;

        private const string InvokeHoldCheck = nameof(OnPointerDownHoldCheck);
        private const string InvokeClickCallback = nameof(OnClickCallBack);

        /// <summary>
        /// Scrolling cancels a pending hold; a click is still evaluated on release.
        /// </summary>
        public void OnScrolling()
        {
            if (OnHoldCallback != null && IsInvoking(InvokeHoldCheck))
            {
                CancelInvoke(InvokeHoldCheck);
            }
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            _isHold = false;
            if (OnHoldCallback != null)
            {
                // A hold fires after 3 seconds pressed.
                Invoke(InvokeHoldCheck, HoldDelaySeconds);
            }
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            DailyMissionProgressEvent.Trigger(DailyMissionProgressType.CloseTip);
            // The click is judged 0.5 s after release. A release at 2.8 s still lets the hold fire
            // at 3.0 s, and the click at 3.3 s is then dropped.
            Invoke(InvokeClickCallback, ClickDelaySeconds);
        }

        void OnPointerDownHoldCheck()
        {
            _isHold = true;
            OnHoldCallback.Invoke();
        }

        void OnClickCallBack()
        {
            if (!_isHold)
            {
                if (IsInvoking(InvokeHoldCheck))
                {
                    CancelInvoke(InvokeHoldCheck);
                }

                if (OnClickCallback != null)
                {
                    OnClickCallback.Invoke();
                }
            }
        }
    }
}
