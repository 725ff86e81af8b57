/*
 * Adds a click sound and an optional cooldown to ClickEvent. A click inside the cooldown is
 * dropped entirely; otherwise the sound plays and the base callback runs.
 */
using UnityEngine.EventSystems;

namespace Utility.UI
{
    /// <summary>
    /// 點擊音效種類（名稱即系統 UI 音效清單的 id）
    /// </summary>
    public enum SoundType
    {
        ButtonClick,
        Cancel,
    }

    /// <summary>
    /// 點擊時先經 SoundEvent 播放點擊音效，再呼叫 OnClickCall。
    /// </summary>
    public class ClickEventWithSound : ClickEvent
    {
        public SoundType SoundType = SoundType.ButtonClick;

        /// <summary>兩次點擊的最短間隔（秒，不受 timeScale 影響）；0 不限</summary>
        public float ClickCooldown;
        /// <summary>
        /// Starts at float.MinValue, so the first click always passes the cooldown.
        /// </summary>
        private float _lastClickTime = float.MinValue;

        public override void OnPointerClick(PointerEventData eventData)
        {
            if (ClickCooldown > 0f && UnityEngine.Time.unscaledTime - _lastClickTime < ClickCooldown)
            {
                return;
            }
            _lastClickTime = UnityEngine.Time.unscaledTime;
            // The enum member name is sent as the sound id, so renaming a member changes which
            // sound plays.
            SoundEvent.Trigger(SoundEventType.SetUI, SceneType.System, SoundStateType.PlayOneShot, SoundType.ToString());
            base.OnPointerClick(eventData);
        }
    }
}
