using Newtonsoft.Json.Linq;
using Utility;

namespace QUAMEDOR
{
    /// <summary>
    /// room|normalMatch 进入公平配组房间：房間存入 CacheData 並通知 NormalMatchEvent
    /// </summary>
    public class RoomNormalMatchComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            var room = data.ToObject<RoomNormalMatch>();
            CacheData.Inst.RoomNormalMatch = room;
            NormalMatchEvent.Trigger(NormalMatchEventType.RoomNormalMatch, room);
        }
    }
}
