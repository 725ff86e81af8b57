/*
 * Stores the newest packet in the static Last; earlier packets are overwritten and nothing is
 * checked.
 */
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// remark|userset 设置会话角色备注；最近一次的內容保存在 Last
    /// </summary>
    public class RemarkUserSetComment : IPacketHandler
    {
        public static JObject Last;

        public void Process(JObject data)
        {
            Last = data;
        }
    }
}
