/*
 * A Button subclass that separates holding from tapping using MonoBehaviour Invoke timers. A press
 * starts a 3-second hold timer, which a release or OnScrolling cancels. Each release schedules a
 * click check 0.5 seconds later, which runs OnClickCallback only if the hold never fired.
 */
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

        /// <summary>
        /// Invoke and CancelInvoke take method names as strings, and nameof keeps these strings
        /// matched to the methods.
        /// </summary>
        private const string InvokeHoldCheck = nameof(OnPointerDownHoldCheck);
        private const string InvokeClickCallback = nameof(OnClickCallBack);

        public void OnScrolling()
        {
            // Cancelling here stops a drag in a scroll list from turning into a hold.
            if (OnHoldCallback != null && IsInvoking(InvokeHoldCheck))
            {
                CancelInvoke(InvokeHoldCheck);
            }
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            _isHold = false;
            if (OnHoldCallback != null)
            {
                Invoke(InvokeHoldCheck, HoldDelaySeconds);
            }
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            DailyMissionProgressEvent.Trigger(DailyMissionProgressType.CloseTip);
            // A release before the hold delay cancels the hold. The click is judged 0.5 s after
            // release.
            CancelInvoke(InvokeHoldCheck);
            Invoke(InvokeClickCallback, ClickDelaySeconds);
        }

        void OnPointerDownHoldCheck()
        {
            _isHold = true;
            // _isHold is set before the callback, so the pending click check skips the click.
            OnHoldCallback.Invoke();
        }

        void OnClickCallBack()
        {
            if (!_isHold)
            {
                // A new press within the 0.5-second window schedules a fresh hold check, and this
                // cancels it.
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
