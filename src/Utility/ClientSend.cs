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

        /// <summary>
        /// 角色對話章節完成；source 記錄來源（如 "QA"）
        /// </summary>
        public void ChapterCharacterDone(string chapterID, System.Collections.Generic.List<int> ids, string source)
        {
            Send("chapter|characterDone", new JObject { ["ChapterID"] = chapterID, ["IDs"] = new JArray(ids.ToArray()), ["Source"] = source });
        }

        /// <summary>
        /// 角色技能升級；isMax 直接升到滿級
        /// </summary>
        public void CharacterSkillLevelUp(int characterID, System.Collections.Generic.List<CharacterSkillLevelUpItem> items, bool isMax, string source)
        {
            Send("character|skillLevelUp", new JObject { ["CharacterID"] = characterID, ["Skills"] = JArray.FromObject(items), ["IsMax"] = isMax, ["Source"] = source });
        }

        /// <summary>
        /// 取伺服器時間（回覆 system|time，亦用於量 Ping）
        /// </summary>
        public void SystemTime()
        {
            Send(BaseService.BaseServiceS2CEvent.SystemTime);
        }

        /// <summary>
        /// 查詢帳號已下單未入帳的訂單；回覆 store|pendingList 帶回 sourceKey
        /// </summary>
        public void StorePendingList(string sourceKey)
        {
            Send(StorePendingListComment.Target, new JObject { ["SourceKey"] = sourceKey });
        }

        /// <summary>
        /// 以原生收據補單；storeID 為 0 時不指定訂單。回覆 store|pendingCheck 帶回 sourceKey
        /// </summary>
        public void StorePendingCheckout(string provider, string productId, string token, string sourceKey, string transactionId, long storeID)
        {
            var data = new JObject
            {
                ["ProviderType"] = provider,
                ["ProductCode"] = productId,
                ["Token"] = token,
                ["SourceKey"] = sourceKey,
                ["TransactionID"] = transactionId ?? "",
            };
            if (storeID > 0) data["StoreID"] = storeID;
            Send(StorePendingCheckoutComment.Target, data);
        }
    }
}
