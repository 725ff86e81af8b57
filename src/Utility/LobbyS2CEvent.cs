/*
 * Maps lobby server packet names to handlers for skins, prize counts, invite info, academy titles,
 * renames and beginner gifts. Each handler's Process reads the packet's JObject and then stores
 * results in CacheData or ItemTool, forwards a typed reply to another service, or raises an event
 * for the screens. Handlers is a static table built once, so one handler instance serves every
 * packet of its name. Several handlers fall back to 0, an empty list or an empty object when a
 * field is missing.
 */
using System;
using System.Collections.Generic;
using Lobby;
using Newtonsoft.Json.Linq;
using Utility.Localization;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 大廳（時裝、稱號、改名）的封包 TM
    /// </summary>
    public static class LobbyS2CEvent
    {
        public const string SkinList = "skin|list";
        public const string SkinSet = "skin|set";
        public const string SkinBuy = "skin|buy";
        public const string SelfPrizeType = "prize|selftype";
        public const string InviteInfo = "invite|info";
        public const string TitleList = "title|list";
        public const string TitleEquip = "title|equip";
        public const string Rename = "user|rename";
        public const string BeginnerGiftList = "beginnerGift|list";

        /// <summary>
        /// Holds one instance per packet name. The handlers hold no fields, so a single instance
        /// can serve every packet of that name.
        /// </summary>
        public static readonly Dictionary<string, IPacketHandler> Handlers = new Dictionary<string, IPacketHandler>
        {
            { SkinList, new SkinListComment() },
            { SkinSet, new SkinSetComment() },
            { SkinBuy, new SkinBuyComment() },
            { SelfPrizeType, new SelfPrizeTypeComment() },
            { InviteInfo, new InviteInfoComment() },
            { TitleList, new AcademyTitleListComment() },
            { TitleEquip, new AcademyTitleEquipComment() },
            { Rename, new NickNameChangeComment() },
            { BeginnerGiftList, new BeginnerGiftListComment() },
        };
    }

    /// <summary>skin|list：存入已擁有時裝，通知時裝頁重整</summary>
    public class SkinListComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            // A null deserialization result is replaced with an empty SkinListInfo, so the cache
            // holds an object after this packet.
            CacheData.Inst.SkinListInfo = data.ToObject<SkinListInfo>() ?? new SkinListInfo();
            LobbyCharacterEvent.Trigger(LobbyCharacterEventType.ReloadCharacterSkin);
        }
    }

    /// <summary>skin|set：成功時更新角色的裝備時裝；成敗都結束等待並重讀角色清單</summary>
    public class SkinSetComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            // Waiting ends before the branch, so it closes whether or not the set succeeded.
            WaitingEvent.Trigger(WaitingEventType.EndWaiting);
            // A missing CharacterID becomes 0, and that value is still passed to the reload event
            // at the end.
            int characterId = (int?)data["CharacterID"] ?? 0;
            // The nullable cast makes a missing or null IsOK count as failure.
            if ((bool?)data["IsOK"] == true)
            {
                // Updates the cached character in place. A missing CharacterListInfo or a
                // non-matching ID leaves the cache unchanged.
                var info = CacheData.Inst.CharacterListInfo?.Characters.Find(x => x.CharacterID == characterId);
                if (info != null)
                {
                    // When the reply has no SkinID, the current skin is kept.
                    info.SkinID = (int?)data["SkinID"] ?? info.SkinID;
                }
            }
            else
            {
                TipEvent.Trigger(TipEventType.Fade, (string)data["ErrString"]);
            }
            // Raised on both success and failure, so the character list reloads from the cache
            // either way.
            LobbyCharacterEvent.Trigger(LobbyCharacterEventType.ReloadCharacterList, characterID: characterId);
        }
    }

    /// <summary>skin|buy：依 s 回給發出請求的畫面；Amount 為購買後的時裝券</summary>
    public class SkinBuyComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            // The s value is forwarded as the event key, or an empty string when it is absent.
            var key = (string)data["s"] ?? string.Empty;
            if ((bool?)data["IsOK"] == true)
            {
                // Amount defaults to 0 when missing. For example, IsOK true with Amount 35 raises
                // SkinBuyFinish carrying 35.
                StoreEvent.Trigger(StoreType.SkinBuyFinish, key, (long?)data["Amount"] ?? 0);
            }
            else
            {
                TipEvent.Trigger(TipEventType.Fade, (string)data["ErrString"]);
                // On failure the requester also gets an event, with amount 0, in addition to the
                // tip.
                StoreEvent.Trigger(StoreType.SkinBuyFail, key, 0L);
            }
        }
    }

    /// <summary>prize|selftype：道具數量寫入 ItemTool</summary>
    public class SelfPrizeTypeComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            // A missing Items array yields an empty list, so the wallet update below still fires
            // with no item changes.
            foreach (var item in data["Items"]?.ToObject<List<PrizesTypeItemInput>>() ?? new List<PrizesTypeItemInput>())
            {
                ItemTool.Inst.SetItem(item.PrizeType, item.TargetID, item.Amount);
            }
            // Raised once after all items are written, not once per item.
            WalletEvent.Trigger(WalletEventType.WalletUpdate);
        }
    }

    [Serializable]
    public class InviteInfo
    {
        public string InviteCode;
        public int InviteCount;
        /// <summary>邀請活動開放中</summary>
        public bool Enable;
    }

    public class InviteInfoComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            // Replaces the cached invite info wholesale with the deserialized packet.
            CacheData.Inst.InviteInfo = data.ToObject<InviteInfo>();
            InviteEvent.Trigger(InviteEventType.ReloadInviteData);
        }
    }

    public class AcademyTitleListComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            // Deserializes the whole packet as the reply type and hands it on unchanged.
            AcademyTitle.NetService.OnListReply(data.ToObject<AcademyTitleListReply>());
        }
    }

    public class AcademyTitleEquipComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            var reply = data.ToObject<AcademyTitleEquipReply>();
            // The cached title changes only on success and only when SelfInfo exists. The reply
            // goes to the title service in every case.
            if (reply.IsSuccess && CacheData.Inst.SelfInfo != null)
            {
                CacheData.Inst.SelfInfo.TitleID = reply.EquippedTitleID;
            }
            AcademyTitle.NetService.OnEquipReply(reply);
        }
    }

    public class NickNameChangeComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            // Passes the raw JObject through, leaving all parsing to NickNameChangeLimit.
            NickNameChangeLimit.OnReply(data);
        }
    }

    /// <summary>beginnerGift|list：限時禮包商品清單，以 BeginnerGiftEvent ProductList 送給禮包畫面</summary>
    public class BeginnerGiftListComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            // When Products is absent, the gift screen receives an empty list rather than null.
            BeginnerGiftEvent.Trigger(BeginnerGiftEventType.ProductList, data["Products"]?.ToObject<List<BeginnerGiftProductInfo>>() ?? new List<BeginnerGiftProductInfo>());
        }
    }
}
