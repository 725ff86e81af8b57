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

        public override void OnPointerClick(PointerEventData eventData)
        {
            SoundEvent.Trigger(SoundEventType.SetUI, SceneType.System, SoundStateType.PlayOneShot, SoundType.ToString());
            base.OnPointerClick(eventData);
        }
    }
}
