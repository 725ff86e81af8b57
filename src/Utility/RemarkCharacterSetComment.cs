/*
 * Keeps only the latest processed packet in the static Last; every Process call overwrites it
 * unchanged.
 */
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// remark|characterset 设置角色备注；最近一次的內容保存在 Last
    /// </summary>
    public class RemarkCharacterSetComment : IPacketHandler
    {
        public static JObject Last;

        public void Process(JObject data)
        {
            Last = data;
        }
    }
}
