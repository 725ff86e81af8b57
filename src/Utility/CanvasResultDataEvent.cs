/*
 * Carries all players' results to the result screen. Trigger reuses one static instance and
 * overwrites both fields. Players defaults to null, which CanvasResult ignores.
 */
using System.Collections.Generic;
using QUAMEDOR;
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 結算畫面資料事件：TableResultSetData 帶各玩家結果給結算畫面
    /// </summary>
    public struct CanvasResultDataEvent
    {
        public CanvasResultDataEventType Type;
        public List<Player> Players;
        private static CanvasResultDataEvent s_event;

        public static void Trigger(CanvasResultDataEventType type, List<Player> players = null)
        {
            s_event.Type = type;
            s_event.Players = players;
            EventMGR.SendNotify(s_event);
        }
    }

    public enum CanvasResultDataEventType
    {
        TableResultSetData,
        ShowCanvasTest,
    }
}
