/*
 * Packet handler that keeps only the latest mission settlement JObject in the static Last,
 * overwriting any previous one.
 */
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// table|seasonactivityMissionsettlement 任务奖励封包；最近一次的內容保存在 Last
    /// </summary>
    public class TableSeasonactivityMissionSettlementComment : IPacketHandler
    {
        public static JObject Last;

        public void Process(JObject data)
        {
            Last = data;
        }
    }
}
