using System.Collections.Generic;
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

        #region 主題賽季
        /// <summary>
        /// 賽季資訊（可領狀態、季表、活動表）；s 為來源，回包原樣帶回
        /// </summary>
        public void SeasonactivityInfo(string s)
        {
            Send(BaseService.BaseServiceS2CEvent.SeasonactivityInfo, new JObject { ["s"] = s });
        }

        /// <summary>
        /// 賽季劇情列表
        /// </summary>
        public void SeasonactivityStoryList()
        {
            Send(BaseService.BaseServiceS2CEvent.SeasonactivityStoryList);
        }

        /// <summary>
        /// 查詢玩家持有的指定獎勵（如 ActivityCoin）
        /// </summary>
        public void SelfPrizeType(List<PrizesTypeItemInput> items, string s)
        {
            Send(BaseService.BaseServiceS2CEvent.SelfPrizeType, new JObject { ["Items"] = JArray.FromObject(items), ["s"] = s });
        }

        /// <summary>
        /// 通行證資訊
        /// </summary>
        public void PassticketInfo(string s)
        {
            Send(BaseService.BaseServiceS2CEvent.PassticketInfo, new JObject { ["s"] = s });
        }
        #endregion
}
}
