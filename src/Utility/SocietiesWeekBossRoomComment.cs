/*
 * Packet handler that keeps only the most recent received JObject in the static Last, replacing
 * any earlier one.
 */
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// room|cWB 社团周首领房间；最近一次的內容保存在 Last
    /// </summary>
    public class SocietiesWeekBossRoomComment : IPacketHandler
    {
        public static JObject Last;

        public void Process(JObject data)
        {
            Last = data;
        }
    }
}
