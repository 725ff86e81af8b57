/*
 * Wraps a back-navigation request in a BackEvent and broadcasts it through EventMGR.
 */
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 返回鍵事件：要求關閉目前的畫面
    /// </summary>
    public struct BackEvent
    {
        public BackEventType Type;

        public static void Trigger(BackEventType type)
        {
            EventMGR.SendNotify(new BackEvent { Type = type });
        }
    }

    public enum BackEventType
    {
        CloseCharacterSkin,
    }
}
