/*
 * Each Process call replaces the static Last with the incoming JObject, so only the newest
 * response stays.
 */
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// remark|userget 查询会话角色备注；最近一次的內容保存在 Last
    /// </summary>
    public class RemarkUserGetComment : IPacketHandler
    {
        public static JObject Last;

        public void Process(JObject data)
        {
            Last = data;
        }
    }
}
