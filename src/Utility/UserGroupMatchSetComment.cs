/*
 * Stores the latest user|groupMatchSet reply in a static field shared by all handler instances.
 */
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// user|groupMatchSet 组队竞技队列设置结果；最近一次的內容保存在 Last
    /// </summary>
    public class UserGroupMatchSetComment : IPacketHandler
    {
        public static JObject Last;

        public void Process(JObject data)
        {
            Last = data;
        }
    }
}
