/*
 * Handles the club race group room packet by deserializing it as RoomGroupMatch and replacing the
 * cached room.
 */
using Newtonsoft.Json.Linq;
using Utility;

namespace QUAMEDOR
{
    /// <summary>
    /// room|cRG 进入社团竞赛分组房间：與組隊房間同型，存入 CacheData.RoomGroupMatch
    /// </summary>
    public class RoomClubRaceGroupComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            CacheData.Inst.RoomGroupMatch = data.ToObject<RoomGroupMatch>();
        }
    }
}
