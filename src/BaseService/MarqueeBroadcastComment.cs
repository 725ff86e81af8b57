/*
 * Keeps only the newest broadcast packet as raw JSON; each Process call overwrites Last and does
 * not merge or queue packets.
 */
using Newtonsoft.Json.Linq;
using Utility;

namespace BaseService
{
    /// <summary>
    /// marquee|broadcast 跑马灯广播；最近一次的內容保存在 Last
    /// </summary>
    public class MarqueeBroadcastComment : IPacketHandler
    {
        public static JObject Last;

        public void Process(JObject data)
        {
            Last = data;
        }
    }
}
