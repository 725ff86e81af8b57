/*
 * Stores each processed packet's JObject in the static Last, replacing the previous one without
 * any validation.
 */
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// remark|characterget 查询角色备注；最近一次的內容保存在 Last
    /// </summary>
    public class RemarkCharacterGetComment : IPacketHandler
    {
        public static JObject Last;

        public void Process(JObject data)
        {
            Last = data;
        }
    }
}
