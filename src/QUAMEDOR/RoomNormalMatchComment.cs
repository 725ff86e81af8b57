/*
 * Caches the normal match room in CacheData, then asks BaseCreate to clone the match characters.
 * The NormalMatchEvent trigger carrying the room is passed to that call as its callback.
 */
using Newtonsoft.Json.Linq;
using Utility;

namespace QUAMEDOR
{
    /// <summary>
    /// room|normalMatch 进入公平配组房间：房間存入 CacheData，建立配對畫面後通知 NormalMatchEvent（配對畫面顯示雙方）
    /// </summary>
    public class RoomNormalMatchComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            var room = data.ToObject<RoomNormalMatch>();
            CacheData.Inst.RoomNormalMatch = room;
            BaseCreate.Inst.CloneFightMatchCharacter(() => NormalMatchEvent.Trigger(NormalMatchEventType.RoomNormalMatch, room));
        }
    }
}
