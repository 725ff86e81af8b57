/*
 * Stores only the latest received duel invite payload in the static Last, and each Process call
 * replaces it.
 */
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// friendFight|inviteNotify 收到好友决斗邀请；最近一次的內容保存在 Last
    /// </summary>
    public class FriendFightInviteNotifyComment : IPacketHandler
    {
        public static JObject Last;

        public void Process(JObject data)
        {
            Last = data;
        }
    }
}
