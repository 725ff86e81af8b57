/*
 * Sends table results with a numeric value and a player list through EventMGR. Trigger rewrites
 * all three fields on one shared static instance, so omitted arguments send 0 and null instead of
 * earlier values.
 */
using System.Collections.Generic;
using QUAMEDOR;
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 桌面事件：TableResult 結算後交出各玩家結果
    /// </summary>
    public struct TableEvent
    {
        public TableEventType Type;
        public double Value;
        public List<Player> Players;
        private static TableEvent s_event;

        public static void Trigger(TableEventType type, double value = 0d, List<Player> players = null)
        {
            s_event.Type = type;
            s_event.Value = value;
            s_event.Players = players;
            EventMGR.SendNotify(s_event);
        }
    }

    public enum TableEventType
    {
        TableResult,
    }
}
