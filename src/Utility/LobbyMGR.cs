/*
 * Sets up the lobby. Awake subscribes to LobbyEvent and OnDestroy unsubscribes. Start then
 * registers packet handlers with the base packet service and registers the lobby screens with
 * LobbyServiceLocator. On an In event it syncs the theme season, returns CanvasLobby to its home
 * view, and sets the fight character and skin from the first entry of the cached character list.
 * OnEventTrigger relies on Start having registered CanvasLobby.
 */
using BaseService;
using Lobby;
using UnityEngine;
using Utility.Event;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 大廳模組管理器：大廳的服務與畫面登記到 LobbyServiceLocator。
    /// </summary>
    public class LobbyMGR : MonoBehaviour, IGameService, IEventListener<LobbyEvent>
    {
        private void Awake()
        {
            EventMGR.Subscribe<LobbyEvent>(this);
        }

        private void OnDestroy()
        {
            EventMGR.UnSubscribe<LobbyEvent>(this);
        }

        /// <summary>進大廳時同步主題賽季資訊，回到大廳首頁，背景換上帳號角色與其裝備中的時裝</summary>
        public void OnEventTrigger(LobbyEvent events)
        {
            // Every type other than In is ignored.
            if (events.Type != LobbyEventType.In)
                return;
            ThemeSeasonNet.RequestOnLobbyEnter();
            MonoSingleton<LobbyServiceLocator>.Inst.GetService<CanvasLobby>().LeaveToLobbyHome();
            // 帳號的角色：角色列表（character|list）的第一位，也是出戰角色
            var characters = CacheData.Inst.CharacterListInfo?.Characters;
            // With no character list, the season request and the return home still happen, but the
            // fight character and skin stay unchanged.
            if (characters == null || characters.Count == 0)
                return;
            Singleton<UserEditorHandler>.Inst.FightCharacterID = characters[0].CharacterID;
            LobbyCharacterEvent.Trigger(LobbyCharacterEventType.SetCharacterSkin, characterID: characters[0].CharacterID, characterSkin: characters[0].SkinID);
        }

        private void Start()
        {
            // 封包處理器在 BaseServiceInitializer 登記完後才有，所以在 Start 接線
            var packets = BaseServiceLocator.Inst.GetService<BaseServicePacketHandler>();
            // Each server-to-client handler in LobbyS2CEvent is registered under its own key.
            foreach (var pair in LobbyS2CEvent.Handlers)
            {
                packets.Register(pair.Key, pair.Value);
            }

            var locator = MonoSingleton<LobbyServiceLocator>.Inst;
            // 大廳背景：進大廳（LobbyEvent GoTo Lobby）才顯示
            locator.RegisterMono<CanvasBackground>(null);
            // The screen is fetched right after it is registered, so it starts hidden.
            locator.GetService<CanvasBackground>().HideCanvas();
            locator.RegisterMono<CanvasSetSkin>(null);
            // 限時禮包：BeginnerGiftEvent Open 開啟
            locator.RegisterMono<CanvasBeginnerGift>(null);
            // 大廳首頁：GoTo Lobby 顯示；入口解鎖、好友邀請頁由它開
            locator.RegisterMono<CanvasLobby>(null);

            // 社團
            packets.Register(ClientSend.ClubWeekBossPrizeRecord, new SocietiesWeekBossPrizeRecordComment());
            packets.Register(ClientSend.ClubWeekBossRank, new SocietiesWeekBossRankComment());
            packets.Register(ClubRaceGroupResultComment.Target, new ClubRaceGroupResultComment());
            locator.RegisterMono<CanvasClubRaceGroupResult>(null);
            locator.RegisterMono<CanvasSocietiesMilestone>(null);
            locator.RegisterMono<CanvasSocietiesTip>(null);

            // QA 選單：LobbyEvent ShowQA 開啟；QA 捷徑的伺服器回覆以提示顯示
            foreach (var target in QAReplyComment.Targets)
            {
                // A separate QAReplyComment instance is registered for each QA target.
                packets.Register(target, new QAReplyComment());
            }
            locator.RegisterMono<CanvasQA>(null);
        }
    }
}
