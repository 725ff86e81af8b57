/*
 * Keeps the latest normal match cancel packet in the static Last. It is overwritten by every
 * packet and shared by all instances.
 */
using Newtonsoft.Json.Linq;
using Utility;

namespace QUAMEDOR
{
    /// <summary>
    /// user|normalMatchCancel 取消公平配组；最近一次的內容保存在 Last
    /// </summary>
    public class UserNormalMatchCancelComment : IPacketHandler
    {
        public static JObject Last;

        public void Process(JObject data)
        {
            Last = data;
        }
    }
}
