/*
 * Handles a kick packet by keeping its data in a static field.
 */
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// kick|customer 踢下线；最近一次的內容保存在 Last
    /// </summary>
    public class KickCustomerComment : IPacketHandler
    {
        public static JObject Last;

        public void Process(JObject data)
        {
            // Each kick replaces the previously stored payload.
            Last = data;
        }
    }
}
