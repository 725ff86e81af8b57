/*
 * Packet handler whose Process overwrites the static Last, so only the newest packet's data is
 * kept.
 */
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// friendFight|invite 进入双人好友决斗 自己的会话；最近一次的內容保存在 Last
    /// </summary>
    public class FriendFightInviteComment : IPacketHandler
    {
        public static JObject Last;

        public void Process(JObject data)
        {
            Last = data;
        }
    }
}
