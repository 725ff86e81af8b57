/*
 * Singleton that builds JSON request bodies and sends them, with a TM string, through the
 * WebSocketService singleton; BaseServicePacketHandler dispatches the replies. Most methods are
 * thin wrappers that fix the TM and the field names the server expects, and many pass an s or
 * SourceKey string that the reply carries back so the caller can match it. ReadyMatchType is the
 * only state kept here, and StoreSkinBuy is the only method that checks the socket before sending.
 */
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
        /// <summary>
        /// Every request goes through here. data may be null; UserReset, SystemTime and the other
        /// body-less calls send none.
        /// </summary>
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

        #region 對戰
        /// <summary>
        /// 最近一次準備要求的對戰模式；伺服器答應後才成為本局模式（被拒時開著的桌子照舊）
        /// </summary>
        public int ReadyMatchType { get; private set; }

        /// <summary>
        /// 準備開桌；matchType 為對戰模式（房間已開時以房間為準）
        /// </summary>
        public void UserReady(int matchType)
        {
            // Recorded before sending, so it holds the last requested mode even if the server
            // refuses it.
            ReadyMatchType = matchType;
            Send(QUAMEDOR.GameNormalS2CEvent.UserReady, new JObject { ["MatchType"] = matchType });
        }

        /// <summary>
        /// Select and unselect identify the card by its board slot PosID.
        /// </summary>
        public void UserSelectCard(int posID)
        {
            Send(QUAMEDOR.GameNormalS2CEvent.UserSelectCard, new JObject { ["PosID"] = posID });
        }

        public void UserUnselectCard(int posID)
        {
            Send(QUAMEDOR.GameNormalS2CEvent.UserUnselectCard, new JObject { ["PosID"] = posID });
        }

        public void UserReleaseSkill(int skillID)
        {
            Send(QUAMEDOR.GameNormalS2CEvent.UserReleaseSkill, new JObject { ["SkillID"] = skillID });
        }

        /// <summary>
        /// 重連後要求目前桌面的快照
        /// </summary>
        public void UserReset()
        {
            Send(QUAMEDOR.GameNormalS2CEvent.UserReset);
        }

        public void UserGiveup(string account)
        {
            Send(QUAMEDOR.GameNormalS2CEvent.UserGiveup, new JObject { ["Account"] = account });
        }

        /// <summary>
        /// 送出表情；key 由回覆的 s 帶回
        /// </summary>
        public void UserEmoji(string emojiName, string key)
        {
            Send(QUAMEDOR.GameNormalS2CEvent.UserEmoji, new JObject { ["EmojiName"] = emojiName, ["s"] = key });
        }
        #endregion


        #region 社團週王
        /// <summary>
        /// Both rank requests share one TM; RankType and WeekOffset choose which ranking the server
        /// returns.
        /// </summary>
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
            // A null sourceKey is sent as an empty string.
            Send(ClubWeekBossPrizeRecord, new JObject { ["SourceKey"] = sourceKey ?? string.Empty });
        }
        #endregion
        #region 大廳：時裝、稱號、改名
        /// <summary>已擁有時裝清單；s 隨回覆帶回</summary>
        public void GetCharacterSkin(JObject filter, string s)
        {
            Send(LobbyS2CEvent.SkinList, new JObject { ["s"] = s });
        }

        public void SetCharacterSkin(int characterId, int skinId)
        {
            Send(LobbyS2CEvent.SkinSet, new JObject { ["CharacterID"] = characterId, ["SkinID"] = skinId });
        }

        /// <summary>用時裝券買時裝；socket 沒開時回 false</summary>
        public bool StoreSkinBuy(int storeId, string s)
        {
            // Checking first tells the caller whether the purchase request was actually sent.
            if (!MonoSingleton<WebSocketService>.Inst.IsOpen) return false;
            Send(LobbyS2CEvent.SkinBuy, new JObject { ["StoreID"] = storeId, ["s"] = s });
            return true;
        }

        /// <summary>查詢自己的道具數量</summary>
        public void SelfPrizeType(List<PrizesTypeItemInput> items, string s)
        {
            // JArray.FromObject serializes the item list with Json.NET's default settings.
            Send(LobbyS2CEvent.SelfPrizeType, new JObject { ["Items"] = JArray.FromObject(items), ["s"] = s });
        }

        #region 主題賽季
        /// <summary>賽季資訊（可領狀態、季表、活動表）；s 為來源，回包原樣帶回</summary>
        public void SeasonactivityInfo(string s)
        {
            Send(BaseService.BaseServiceS2CEvent.SeasonactivityInfo, new JObject { ["s"] = s });
        }

        /// <summary>賽季劇情列表</summary>
        public void SeasonactivityStoryList()
        {
            Send(BaseService.BaseServiceS2CEvent.SeasonactivityStoryList);
        }

        /// <summary>通行證資訊</summary>
        public void PassticketInfo(string s)
        {
            Send(BaseService.BaseServiceS2CEvent.PassticketInfo, new JObject { ["s"] = s });
        }
        #endregion

        /// <summary>
        /// Invite, title and rename requests carry only their own fields; TitleList sends no body.
        /// </summary>
        public void InviteInfo(string s)
        {
            Send(LobbyS2CEvent.InviteInfo, new JObject { ["s"] = s });
        }

        public void AcademyTitleList()
        {
            Send(LobbyS2CEvent.TitleList);
        }

        public void AcademyTitleEquip(int titleId)
        {
            Send(LobbyS2CEvent.TitleEquip, new JObject { ["TitleID"] = titleId });
        }

        public void Rename(string nickName)
        {
            Send(LobbyS2CEvent.Rename, new JObject { ["NickName"] = nickName });
        }

        /// <summary>時裝試打：以試穿時裝與牌組開單場房（MatchType 2），回覆 room|pVE</summary>
        public void TryOutFight(int characterId, int skinId, List<int> skills)
        {
            // A null skills list is sent as an empty SkillList array.
            Send(BaseService.BaseServiceS2CEvent.RoomPVE, new JObject { ["MatchType"] = 2, ["CharacterID"] = characterId, ["SkinID"] = skinId, ["SkillList"] = new JArray(skills?.ToArray() ?? new int[0]) });
        }
        #endregion

        /// <summary>
        /// 角色對話章節完成；source 記錄來源（如 "QA"）
        /// </summary>
        public void ChapterCharacterDone(string chapterID, System.Collections.Generic.List<int> ids, string source)
        {
            // ids must not be null, because it is copied into a JSON array.
            Send("chapter|characterDone", new JObject { ["ChapterID"] = chapterID, ["IDs"] = new JArray(ids.ToArray()), ["Source"] = source });
        }

        /// <summary>
        /// 角色技能升級；isMax 直接升到滿級
        /// </summary>
        public void CharacterSkillLevelUp(int characterID, System.Collections.Generic.List<CharacterSkillLevelUpItem> items, bool isMax, string source)
        {
            // Items are serialized into Skills with Json.NET. This is the same TM that
            // CanvasStudentSkill listens for to play upgrade presentations.
            Send("character|skillLevelUp", new JObject { ["CharacterID"] = characterID, ["Skills"] = JArray.FromObject(items), ["IsMax"] = isMax, ["Source"] = source });
        }

        /// <summary>
        /// 活動兌換清單；回覆 activity|exchangelist
        /// </summary>
        public void ActivityExchangelist(int activityID, string name)
        {
            // activityID and name are sent as ActivityID and Name.
            Send("activity|exchangelist", new JObject { ["ActivityID"] = activityID, ["Name"] = name });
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
            // The TM is taken from StorePendingListComment.Target.
            Send(StorePendingListComment.Target, new JObject { ["SourceKey"] = sourceKey });
        }

        /// <summary>
        /// 以原生收據補單；storeID 為 0 時不指定訂單。回覆 store|pendingCheck 帶回 sourceKey
        /// </summary>
        public void StorePendingCheckout(string provider, string productId, string token, string sourceKey, string transactionId, long storeID)
        {
            // A null transactionId is sent as an empty string; the other fields are sent as given.
            var data = new JObject
            {
                ["ProviderType"] = provider,
                ["ProductCode"] = productId,
                ["Token"] = token,
                ["SourceKey"] = sourceKey,
                ["TransactionID"] = transactionId ?? "",
            };
            // StoreID is added only when it is positive. A value of 0 or less leaves the field out
            // of the body entirely.
            if (storeID > 0) data["StoreID"] = storeID;
            Send(StorePendingCheckoutComment.Target, data);
        }
    }
}
