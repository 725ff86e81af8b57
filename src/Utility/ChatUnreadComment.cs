/*
 * Packet handler that stores the latest chat|unread payload in the static Last, replacing the
 * earlier one.
 */
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// chat|unread 聊天未读；最近一次的內容保存在 Last
    /// </summary>
    public class ChatUnreadComment : IPacketHandler
    {
        public static JObject Last;

        public void Process(JObject data)
        {
            Last = data;
        }
    }
}
