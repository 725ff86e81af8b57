/*
 * Handles a reward-claim packet by storing its data in a static field that other code reads.
 */
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// guide|rewardget 邮件领取通知回传；最近一次的內容保存在 Last
    /// </summary>
    public class GuideRewardGetComment : IPacketHandler
    {
        public static JObject Last;

        public void Process(JObject data)
        {
            // Each packet replaces the previous one, so only the latest payload is kept.
            Last = data;
        }
    }
}
