/*
 * Handles the group match room packet by deserializing it and overwriting CacheData.RoomGroupMatch
 * with the new room.
 */
using Newtonsoft.Json.Linq;
using Utility;

namespace QUAMEDOR
{
    /// <summary>
    /// room|groupMatch 进入组队对战房间：房間存入 CacheData.RoomGroupMatch
    /// </summary>
    public class RoomGroupMatchComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            CacheData.Inst.RoomGroupMatch = data.ToObject<RoomGroupMatch>();
        }
    }
}
