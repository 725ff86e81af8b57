/*
 * Sends the week boss prize record request with the caller's source key; nothing comes back here,
 * and the reply arrives later through its packet handler.
 */
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 社團資料的重新請求。
    /// </summary>
    public static class SocietiesRefresh
    {
        /// <summary>
        /// 週王里程碑領獎紀錄（含本週/上週資料）；回覆見 SocietiesWeekBossPrizeRecordComment。
        /// </summary>
        public static void WeekBossPrizeGetRecord(string sourceKey)
        {
            Singleton<ClientSend>.Inst.ClubWeekBossPrizeGetRecord(sourceKey);
        }
    }
}
