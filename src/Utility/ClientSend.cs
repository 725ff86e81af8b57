using Newtonsoft.Json.Linq;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 對伺服器的請求；回覆由 BaseServicePacketHandler 依 TM 分發
    /// </summary>
    public class ClientSend : Singleton<ClientSend>
    {
        public void Send(string tm, JObject data = null)
        {
            MonoSingleton<WebSocketService>.Inst.Send(tm, data);
        }

        /// <summary>
        /// 離開房間；s 為離場原因
        /// </summary>
        public void UserQuit(string s)
        {
            Send(BaseService.BaseServiceS2CEvent.UserQuit, new JObject { ["s"] = s });
        }

        #region 社團週王
        public const string ClubWeekBossRank = "club|weekbossrank";
        public const string ClubWeekBossPrizeRecord = "club|weekbossprizegetrecord";

        /// <summary>本週社團週王排行（回覆 RankType 1, WeekOffset 0）</summary>
        public void ClubWeekBossClubRank()
        {
            Send(ClubWeekBossRank, new JObject { ["RankType"] = 1, ["WeekOffset"] = 0 });
        }

        /// <summary>上週成員週王排行（回覆 RankType 0, WeekOffset 1）</summary>
        public void ClubWeekBossPersonalRank()
        {
            Send(ClubWeekBossRank, new JObject { ["RankType"] = 0, ["WeekOffset"] = 1 });
        }

        /// <summary>週王里程碑資料與領獎紀錄（本週與上週）</summary>
        public void ClubWeekBossPrizeGetRecord(string sourceKey)
        {
            Send(ClubWeekBossPrizeRecord, new JObject { ["SourceKey"] = sourceKey ?? string.Empty });
        }
        #endregion
    }
}
