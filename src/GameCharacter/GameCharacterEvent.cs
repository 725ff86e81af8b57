/*
 * Battle character event sent through EventMGR. Trigger fills one shared static instance with
 * every argument and then sends it, so no field keeps a value from an earlier trigger, even for
 * omitted optional arguments.
 */
using Utility.Event;

namespace GameCharacter
{
    /// <summary>
    /// 對戰角色事件；posID 為 "1p" / "2p"
    /// </summary>
    public struct GameCharacterEvent
    {
        public GameCharacterEventType Type;
        public bool IsSelf;
        public EnergyBarPowerType PowerType;
        public object Data;
        public bool IsPlay;
        public bool IsEnd;
        public string PosID;
        /// <summary>
        /// Reused by every Trigger call instead of building a new event each time.
        /// </summary>
        private static GameCharacterEvent s_event;

        public static void Trigger(GameCharacterEventType type, bool isSelf = false, EnergyBarPowerType powerType = EnergyBarPowerType.Basic, object data = null, bool isPlay = false, bool isEnd = false, string posID = "")
        {
            s_event.Type = type;
            s_event.IsSelf = isSelf;
            s_event.PowerType = powerType;
            s_event.Data = data;
            s_event.IsPlay = isPlay;
            s_event.IsEnd = isEnd;
            s_event.PosID = posID;
            EventMGR.SendNotify(s_event);
        }
    }

    public enum GameCharacterEventType
    {
        UserBehit,
        PlayerBehit,
        ResetStun,
        ResetSleep,
    }

    public enum EnergyBarPowerType
    {
        Basic,
    }
}
