/*
 * Sets up the normal battle scene and relays battle traffic. Start registers the table result
 * packet handler and the battle services and canvases, wires the emoji buttons, hides the settings
 * canvas, marks creation as finished, and subscribes to request and game events. Request events
 * become ClientSend calls, and game events move the cached position and state between game and
 * lobby and show or hide the battle UI. OnDestroy removes both subscriptions.
 */
using BaseService;
using GameCharacter;
using QUAMEDOR;
using UnityEngine;
using Utility.Event;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 一般對戰模組管理器：對戰的服務、封包處理器與畫面登記到 GameNormalServiceLocator。
    /// </summary>
    public class GameNormalMGR : MonoBehaviour, IGameService, IEventListener<GameRequestEvent>, IEventListener<GameEvent>
    {
        private void Start()
        {
            // Registers the handler with the base service's packet handler under "table|result",
            // not with the battle locator.
            MonoSingleton<BaseServiceLocator>.Inst.GetService<BaseServicePacketHandler>().Register("table|result", new QUAMEDOR.TableResultComment());
            MonoSingleton<GameNormalServiceLocator>.Inst.RegisterMono<GameNormal.CanvasUserCardPool>(null);
            MonoSingleton<GameNormalServiceLocator>.Inst.RegisterMono<GameNormal.CanvasEnemyCardPool>(null);
            var locator = GameNormalServiceLocator.Inst;
            locator.Register<GameNormalPacketHandler>(null);
            locator.RegisterMono<CanvasCharacterUser>(null);
            locator.RegisterMono<CanvasCharacterEnemy>(null);
            locator.RegisterMono<CanvasGameSetting>(null);
            locator.RegisterMono<CanvasGameRuleTip>(null);
            locator.RegisterMono<CanvasHit>(null);
            locator.RegisterMono<CanvasGameBackground>(null);
            // 表情按鈕的點擊（prefab 上 Button → SendEmojiActor.OnClick）
            foreach (var actor in locator.GetService<CanvasGameSetting>().GetComponentsInChildren<SendEmojiActor>(true))
            {
                actor.GetComponent<CharacterIsHoldActorButton>().OnClickCallback = actor.OnClick;
            }
            // The settings canvas registered above starts hidden until a TableInit or UserReset
            // event shows it.
            locator.GetService<CanvasGameSetting>().HideCanvas();
            // Set only after every service is registered and the canvas is hidden.
            GameCreate.Inst.IsCreateFinish = true;
            // Subscribing last means no request or game event is handled before the setup above is
            // done.
            EventMGR.Subscribe<GameRequestEvent>(this);
            EventMGR.Subscribe<GameEvent>(this);
        }

        private void OnDestroy()
        {
            // Mirrors the two Subscribe calls in Start. Without it, EventMGR would keep this
            // destroyed component in its listener lists.
            EventMGR.UnSubscribe<GameRequestEvent>(this);
            EventMGR.UnSubscribe<GameEvent>(this);
        }

        public void OnEventTrigger(GameRequestEvent events)
        {
            // Each request type maps to one ClientSend call: ready, select, unselect and release
            // pass ID, quit passes Text, and reset passes nothing. Types not listed are ignored.
            switch (events.Type)
            {
                case GameRequestEventType.Ready:
                    ClientSend.Inst.UserReady(events.ID);
                    break;
                case GameRequestEventType.SelectCard:
                    ClientSend.Inst.UserSelectCard(events.ID);
                    break;
                case GameRequestEventType.UnselectCard:
                    ClientSend.Inst.UserUnselectCard(events.ID);
                    break;
                case GameRequestEventType.ReleaseSkill:
                    ClientSend.Inst.UserReleaseSkill(events.ID);
                    break;
                case GameRequestEventType.Reset:
                    ClientSend.Inst.UserReset();
                    break;
                case GameRequestEventType.Quit:
                    ClientSend.Inst.UserQuit(events.Text);
                    break;
            }
        }

        /// <summary>
        /// 開桌 / 重連時顯示對戰按鈕，離開房間時收起；開桌時向伺服器要桌面快照，快照套用後關閉配對畫面
        /// </summary>
        public void OnEventTrigger(GameEvent events)
        {
            // The settings canvas is looked up on every event, and the QuitRoom and TableInit
            // branches below depend on it.
            var setting = GameNormalServiceLocator.Inst.GetService<CanvasGameSetting>();
            // 離開房間（或開了新桌，上一桌已離開）時收起上一場的結算畫面，下一場的結果不再填進它
            if (events.Type is GameEventType.QuitRoom or GameEventType.TableInit) Destroy(GameCreate.Inst.ResultCanvas);
            switch (events.Type)
            {
                case GameEventType.TableInit:
                case GameEventType.UserReset:
                    CacheData.Inst.SetNowPosition(NowPosition.Game);
                    CacheData.Inst.NowState = BaseServiceState.GameNormal;
                    setting.ShowCanvas();
                    // Only TableInit sends UserReset to the server. A UserReset event closes the
                    // match character screen instead, so that screen stays open until a UserReset
                    // event follows the table.
                    if (events.Type == GameEventType.TableInit) ClientSend.Inst.UserReset();
                    else FightMatchCharacterEvent.Trigger(FightMatchCharacterEventType.CloseFightMatchCharacter);
                    break;
                case GameEventType.QuitRoom:
                    // QuitRoom undoes the TableInit switch: position and state go back to the
                    // lobby and the battle canvas is hidden.
                    CacheData.Inst.SetNowPosition(NowPosition.Lobby);
                    CacheData.Inst.NowState = BaseServiceState.Lobby;
                    setting.HideCanvas();
                    break;
            }
        }
    }
}
