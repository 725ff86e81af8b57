/*
 * Packet handler that overwrites the static Last with each received JObject, keeping only the
 * newest.
 */
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// table|waitMatchSet 实时对列官方回复；最近一次的內容保存在 Last
    /// </summary>
    public class TableWaitMatchSetComment : IPacketHandler
    {
        public static JObject Last;

        public void Process(JObject data)
        {
            Last = data;
        }
    }
}
