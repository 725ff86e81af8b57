/*
 * Stores the latest club race group entry payload in the static Last, and each Process call
 * replaces it.
 */
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// club|racegroupentryinfo 社团竞赛分组报名信息；最近一次的內容保存在 Last
    /// </summary>
    public class ClubRaceGroupEntryInfoComment : IPacketHandler
    {
        public static JObject Last;

        public void Process(JObject data)
        {
            Last = data;
        }
    }
}
