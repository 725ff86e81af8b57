/*
 * Stores only the latest invite answer payload in the static Last, and each Process call replaces
 * it.
 */
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// friendFight|inviteAnswer 答覆好友邀请；最近一次的內容保存在 Last
    /// </summary>
    public class FriendFightAnswerComment : IPacketHandler
    {
        public static JObject Last;

        public void Process(JObject data)
        {
            Last = data;
        }
    }
}
