/*
 * Records each room response in Last, then branches on the error field "e". A missing or zero code
 * hides the match loading. Any other code shows ErrString as a fading tip and closes the match
 * screen.
 */
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// room|pVE 闯关放单场对战；最近一次的內容保存在 Last。
    /// 開房成功結束配對畫面的配對中；失敗提示原因並關閉配對畫面。
    /// </summary>
    public class RoomPVEComment : IPacketHandler
    {
        public static JObject Last;

        public void Process(JObject data)
        {
            Last = data;
            if (((int?)data["e"] ?? 0) == 0)
            {
                FightMatchCharacterEvent.Trigger(FightMatchCharacterEventType.HideLoading);
                return;
            }
            TipEvent.Trigger(TipEventType.Fade, (string)data["ErrString"]);
            FightMatchCharacterEvent.Trigger(FightMatchCharacterEventType.CloseFightMatchCharacter);
        }
    }
}
