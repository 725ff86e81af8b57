/*
 * Stores the latest user|normalMatchSet reply in a static field shared by all handler instances.
 */
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// user|normalMatchSet 加入公平配组队列；最近一次的內容保存在 Last
    /// </summary>
    public class UserNormalMatchSetComment : IPacketHandler
    {
        public static JObject Last;

        public void Process(JObject data)
        {
            Last = data;
        }
    }
}
