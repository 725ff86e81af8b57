/*
 * Keeps the latest group match cancel packet in the static Last. It is overwritten by every packet
 * and shared by all instances.
 */
using Newtonsoft.Json.Linq;
using Utility;

namespace QUAMEDOR
{
    /// <summary>
    /// user|groupMatchCancel 玩家取消组队竞技匹配；最近一次的內容保存在 Last
    /// </summary>
    public class UserGroupMatchCancelComment : IPacketHandler
    {
        public static JObject Last;

        public void Process(JObject data)
        {
            Last = data;
        }
    }
}
