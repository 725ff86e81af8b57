/*
 * Keeps the latest ready group packet in the static Last. It is overwritten by every packet and
 * shared by all instances.
 */
using Newtonsoft.Json.Linq;
using Utility;

namespace QUAMEDOR
{
    /// <summary>
    /// user|readyGroup 玩家准备开始对局；最近一次的內容保存在 Last
    /// </summary>
    public class UserReadyGroupComment : IPacketHandler
    {
        public static JObject Last;

        public void Process(JObject data)
        {
            Last = data;
        }
    }
}
