/*
 * Routes server push packets to per-key handlers. A private dictionary maps each packet key string
 * to a single IPacketHandler. Initialize fills it through RegisterHandlers and then subscribes to
 * PacketHandlerEvent and QUAMEDOR.GameEvent; OnDestroyEvent removes both subscriptions. Either
 * event ends up in Handle, which looks up the event's TM string and passes the JSON payload to the
 * matching handler's Process. Keys with no handler are dropped without any log or error.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Utility;
using Utility.Event;

namespace BaseService
{
    /// <summary>
    /// BaseService 模块封包处理器注册表。
    /// 模块自行管理自己的 packet handler key→handler 映射，任何模块无需碰这个类即可接线。
    /// </summary>
    public class BaseServicePacketHandler : IGameService
        , IInitializable
        , IDestroyable
        , IEventListener<PacketHandlerEvent>
        , IEventListener<QUAMEDOR.GameEvent>
    {
        /// <summary>
        /// Keyed by the packet key, such as "skill|list", using the default ordinal comparer, so
        /// case matters: "room|pVE" and "room|pve" would be different keys.
        /// </summary>
        private readonly Dictionary<string, IPacketHandler> handlers = new Dictionary<string, IPacketHandler>();

        public void Initialize(InitializeArgs args)
        {
            // Handlers are registered before subscribing so the first delivered event already
            // finds a filled table; subscribing first could let an early packet pass through
            // Handle unmatched.
            RegisterHandlers();
            EventMGR.Subscribe<PacketHandlerEvent>(this);
            EventMGR.Subscribe<QUAMEDOR.GameEvent>(this);
        }

        /// <summary>
        /// Removes the two subscriptions made in Initialize; the registered handlers stay in the
        /// dictionary.
        /// </summary>
        public void OnDestroyEvent()
        {
            EventMGR.UnSubscribe<PacketHandlerEvent>(this);
            EventMGR.UnSubscribe<QUAMEDOR.GameEvent>(this);
        }

        public void OnEventTrigger(PacketHandlerEvent events)
        {
            // No filtering on this path: every PacketHandlerEvent goes to Handle, and its TM
            // string is the lookup key.
            Handle(events.TM, events.Data);
        }

        /// <summary>
        /// 兼容老代碼仍會 Publish QUAMEDOR.GameEvent 的路徑
        /// </summary>
        public void OnEventTrigger(QUAMEDOR.GameEvent events)
        {
            // Only SERVER_PUSH_EVENT carries a server packet; game events of any other type are
            // ignored here.
            if (events.Type == QUAMEDOR.GameEventType.SERVER_PUSH_EVENT)
            {
                Handle(events.TM, events.JObject);
            }
        }

        public void Handle(string target, JObject data)
        {
            // An unknown target does nothing, while a null target makes Dictionary.TryGetValue
            // throw ArgumentNullException. The handler runs synchronously on the thread that
            // published the event.
            if (handlers.TryGetValue(target, out IPacketHandler handler))
            {
                handler.Process(data);
            }
        }

        /// <summary>
        /// Public, so other code can add or replace handlers after Initialize has run.
        /// </summary>
        public void Register(string key, IPacketHandler handler)
        {
            // The indexer assignment overwrites rather than throwing as Add would, so registering
            // a key twice keeps the last handler.
            handlers[key] = handler;
        }

        private void RegisterHandlers()
        {
            // Most keys come from BaseServiceS2CEvent constants. Each key gets one handler
            // instance, created here and reused for every packet with that key.
            Register(BaseServiceS2CEvent.SkillList, new Utility.SkillListComment());
            Register(BaseServiceS2CEvent.CharacterList, new Utility.CharacterListComment());
            Register(BaseServiceS2CEvent.RemarkUserSet, new Utility.RemarkUserSetComment());
            Register(BaseServiceS2CEvent.RemarkUserGet, new Utility.RemarkUserGetComment());
            Register(BaseServiceS2CEvent.RemarkCharacterSet, new Utility.RemarkCharacterSetComment());
            Register(BaseServiceS2CEvent.RemarkCharacterGet, new Utility.RemarkCharacterGetComment());

            Register(BaseServiceS2CEvent.RoomReconnect, new Utility.ReconnectComment());
            Register(BaseServiceS2CEvent.RoomNormalMatch, new QUAMEDOR.RoomNormalMatchComment());
            Register(BaseServiceS2CEvent.RoomGroupMatch, new QUAMEDOR.RoomGroupMatchComment());
            Register(BaseServiceS2CEvent.RoomClubRaceGroup, new QUAMEDOR.RoomClubRaceGroupComment());

            Register(BaseServiceS2CEvent.UserNormalMatchCancel, new QUAMEDOR.UserNormalMatchCancelComment());
            Register(BaseServiceS2CEvent.UserReadyGroup, new QUAMEDOR.UserReadyGroupComment());
            Register(BaseServiceS2CEvent.UserGroupMatchCancel, new QUAMEDOR.UserGroupMatchCancelComment());

            Register(BaseServiceS2CEvent.TableAnimation, new QUAMEDOR.TableAnimationComment());
            Register(BaseServiceS2CEvent.TableInit, new QUAMEDOR.TableInitComment());
            Register(BaseServiceS2CEvent.CharacterDefaultVersion, new Utility.CharacterDefaultVersionComment());
            Register(BaseServiceS2CEvent.MarqueeBroadcast, new MarqueeBroadcastComment());
            Register(BaseServiceS2CEvent.MarqueeMaintainBroadcast, new MarqueeMaintainBroadcastComment());
            Register(BaseServiceS2CEvent.KickCustomer, new Utility.KickCustomerComment());

            Register(BaseServiceS2CEvent.SystemTime, new Utility.SystemTimeComment());
            Register(BaseServiceS2CEvent.SystemCondition, new Utility.SystemConditionComment());
            Register(BaseServiceS2CEvent.RoomPVE, new Utility.RoomPVEComment());
            Register(BaseServiceS2CEvent.RoomMonsterTest, new Utility.RoomMonsterTestComment());

            Register(BaseServiceS2CEvent.FriendFightInvite, new Utility.FriendFightInviteComment());
            Register(BaseServiceS2CEvent.FriendFightInviteNotify, new Utility.FriendFightInviteNotifyComment());
            Register(BaseServiceS2CEvent.FriendFightAnswer, new Utility.FriendFightAnswerComment());

            Register(BaseServiceS2CEvent.RoomObs, new Utility.RoomObsComment());

            // These two keys are literals rather than BaseServiceS2CEvent constants, so they must
            // match the server's strings exactly, including case.
            Register("room|cWB", new Utility.SocietiesWeekBossRoomComment());
            Register("club|racegroupentryinfo", new Utility.ClubRaceGroupEntryInfoComment());
            Register(BaseServiceS2CEvent.TableWaitMatchSet, new Utility.TableWaitMatchSetComment());
            Register(BaseServiceS2CEvent.TableSeasonactivityMissionSettlement, new Utility.TableSeasonactivityMissionSettlementComment());
            Register(BaseServiceS2CEvent.UserGroupMatchSet, new Utility.UserGroupMatchSetComment());
            Register(BaseServiceS2CEvent.UserNormalMatchSet, new Utility.UserNormalMatchSetComment());
            //系統的繼續/逃跑離場封包（roomWaiting 階段逃跑觸發）
            Register(BaseServiceS2CEvent.UserQuit, new QUAMEDOR.UserQuitComment());
            //聊天
            Register(BaseServiceS2CEvent.ChatUnread, new Utility.ChatUnreadComment());
            //通知
            Register(BaseServiceS2CEvent.SelfInfo, new Utility.SelfInfoComment());

            // 抽卡活動
            Register(BaseServiceS2CEvent.ActivityList, new Utility.ActivityListComment());
            Register(BaseServiceS2CEvent.GuideRewardGet, new Utility.GuideRewardGetComment());

            // 設定清單（資料表）與主題賽季
            Register(BaseServiceS2CEvent.SpecList, new Utility.SpecListComment());
            Register(BaseServiceS2CEvent.SeasonactivityInfo, new Utility.SeasonactivityInfoComment());
            Register(BaseServiceS2CEvent.SeasonactivityStoryList, new Utility.SeasonactivityStoryListComment());
            Register(BaseServiceS2CEvent.SeasonactivityMiniGameList, new Utility.SeasonactivityMiniGameListComment());
            Register(BaseServiceS2CEvent.PassticketInfo, new Utility.PassticketInfoComment());
            // This key is taken from TeamVsCache.Target instead of the constants class, so
            // changing that value changes which packet this handler receives.
            Register(Utility.TeamVsCache.Target, new Utility.TeamVsCurrentComment());
        }
    }
}
