/*
 * Floating tip canvas. A TipEvent of type Fade shows its text at full opacity for 1.5 s of real
 * time, fades the CanvasGroup alpha over 0.5 s, and then hides the canvas. The canvas starts
 * hidden once its data is initialized. A new tip stops the running coroutine and restarts the
 * timing, so only the latest text is shown. TipEvent.Trigger reuses one static struct to send each
 * notification.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Utility.Event;
using Utility.Other;

namespace Utility
{
    /// <summary>
    /// 飄字提示：顯示 TipEvent 的文字，停留後淡出關閉。
    /// </summary>
    public class CanvasTip : BaseUIController, IEventListener<TipEvent>
    {
        /// <summary>停留秒數</summary>
        private const float StaySeconds = 1.5f;
        /// <summary>淡出秒數</summary>
        private const float FadeSeconds = 0.5f;

        private Text _txtTip;
        private CanvasGroup _canvasGroup;
        private Coroutine _fade;

        public void OnEventTrigger(TipEvent events)
        {
            switch (events.Type)
            {
                case TipEventType.Fade:
                    ShowTip(events.Content);
                    break;
            }
        }

        protected override void InitializeUI()
        {
            base.InitializeUI();
            // The txt_Tip child is found through the shared node cache. The CanvasGroup may be
            // absent; every alpha write checks it for null.
            _txtTip = Utilities.Select(RootTransformCache, transform, "txt_Tip").GetComponent<Text>();
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            EventMGR.Subscribe<TipEvent>(this);
        }

        protected override void UnregisterEvent()
        {
            base.UnregisterEvent();
            EventMGR.UnSubscribe<TipEvent>(this);
        }

        protected override void InitializeData()
        {
            base.InitializeData();
            HideCanvas();
        }

        /// <summary>
        /// 新提示蓋掉舊提示並重新計時
        /// </summary>
        private void ShowTip(string content)
        {
            ShowCanvas();
            _txtTip.text = content;
            // The old coroutine must be stopped; otherwise its HideCanvas would hide the new tip
            // early.
            if (_fade != null) StopCoroutine(_fade);
            _fade = StartCoroutine(FadeOut());
        }

        private IEnumerator FadeOut()
        {
            // Alpha goes back to 1, so a tip interrupted mid-fade is fully visible again.
            if (_canvasGroup != null) _canvasGroup.alpha = 1f;
            // Uses real, unscaled time, so the tip still times out when Time.timeScale is 0.
            yield return new WaitForSecondsRealtime(StaySeconds);
            // t grows by unscaled frame time; e.g. at t = 0.25 the alpha is 1 - 0.25 / 0.5 = 0.5.
            // The loop exits once t reaches 0.5, and HideCanvas then removes the tip.
            for (float t = 0f; t < FadeSeconds; t += Time.unscaledDeltaTime)
            {
                if (_canvasGroup != null) _canvasGroup.alpha = 1f - t / FadeSeconds;
                yield return null;
            }
            // Cleared before hiding, so a later ShowTip does not try to stop a finished coroutine.
            _fade = null;
            HideCanvas();
        }
    }

    /// <summary>
    /// 提示事件：Fade 顯示一段會自動淡出的文字
    /// </summary>
    public struct TipEvent
    {
        public TipEventType Type;
        public string Content;

        private static TipEvent s_event;

        /// <summary>
        /// content defaults to null. The static s_event is overwritten on every call before it is
        /// sent.
        /// </summary>
        public static void Trigger(TipEventType type, string content = null)
        {
            s_event.Type = type;
            s_event.Content = content;
            EventMGR.SendNotify(s_event);
        }
    }

    public enum TipEventType
    {
        Fade,
    }
}
