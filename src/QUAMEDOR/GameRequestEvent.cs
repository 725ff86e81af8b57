/*
 * Carries one battle request raised by the screen through EventMGR. Trigger overwrites a single
 * static instance and hands it to SendNotify, so every call reuses the same storage.
 */
using Utility.Event;

namespace QUAMEDOR
{
    /// <summary>
    /// 對戰操作請求（選卡、放技能等畫面送出）；GameNormalMGR 轉成 ClientSend
    /// </summary>
    public struct GameRequestEvent
    {
        public GameRequestEventType Type;
        public int ID;
        public string Text;
        private static GameRequestEvent s_event;

        public static void Trigger(GameRequestEventType type, int id = 0, string text = "")
        {
            // id and text default to 0 and empty, so a call that passes only a type also clears
            // the values left by the previous request.
            s_event.Type = type;
            s_event.ID = id;
            s_event.Text = text;
            EventMGR.SendNotify(s_event);
        }
    }

    public enum GameRequestEventType
    {
        /// <summary>ID 為對戰模式（MatchType）</summary>
        Ready,
        SelectCard,
        UnselectCard,
        ReleaseSkill,
        Reset,
        Quit,
    }
}
