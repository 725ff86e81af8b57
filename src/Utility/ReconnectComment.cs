/*
 * Handles the room reconnect packet. It keeps the packet in Last, records whether the reconnect
 * came between rounds (false when the field is missing), and raises the reconnect service event.
 * The two finishing calls clear that flag and may trigger QuitRoom.
 */
using BaseService;
using Newtonsoft.Json.Linq;
using QUAMEDOR;

namespace Utility
{
    /// <summary>
    /// room|reconnect 斷線重連：記下是否在回合之間重連，並送出 BaseServiceEvent.RoomReconnect
    /// </summary>
    public class ReconnectComment : IPacketHandler
    {
        public static JObject Last;
        private static bool _betweenRounds;

        public void Process(JObject data)
        {
            Last = data;
            _betweenRounds = data.Value<bool?>("IsBetweenRounds") ?? false;
            BaseServiceEvent.Trigger(BaseServiceEventType.RoomReconnect);
        }

        /// <summary>
        /// 是否為回合之間（上一回合已結束、下一回合未開始）的重連
        /// </summary>
        public static bool IsBetweenRounds()
        {
            return _betweenRounds;
        }

        /// <summary>
        /// 回合間重連結束；backToLobby 時離開房間
        /// </summary>
        public static void BetweenRoundsEndedBackToLobby(bool backToLobby)
        {
            // Does nothing unless a between-rounds reconnect is pending, so a second call cannot
            // trigger QuitRoom again.
            if (!_betweenRounds) return;
            _betweenRounds = false;
            if (backToLobby) GameEvent.Trigger(GameEventType.QuitRoom);
        }

        /// <summary>
        /// 對戰已結束；backToLobby 時離開房間
        /// </summary>
        public static void BattleEndedBackToLobby(bool backToLobby)
        {
            _betweenRounds = false;
            if (backToLobby) GameEvent.Trigger(GameEventType.QuitRoom);
        }
    }
}
