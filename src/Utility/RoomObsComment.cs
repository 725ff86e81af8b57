/*
 * Each Process call overwrites the static Last with the incoming packet, keeping only the newest.
 */
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// room|obs 进入Ai对战的观战房间；最近一次的內容保存在 Last
    /// </summary>
    public class RoomObsComment : IPacketHandler
    {
        public static JObject Last;

        public void Process(JObject data)
        {
            Last = data;
        }
    }
}
