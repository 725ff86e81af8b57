/*
 * Drives the login flow. On Start it registers the login and email APIs and both canvases with the
 * base service locator, subscribes to every provider's login response and to base service events,
 * and hides the launch and loop loading screens. Each login response funnels into OnLogin, which
 * accepts only an e of 0 with a token. An accepted login hides both canvases, stores the account
 * and token in CacheData and opens the WebSocket. TriggerLogOut reverses this.
 */
using BaseService;
using Login;
using UnityEngine;
using Utility.Event;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 登入模組管理器：啟動完成，收起啟動載入與轉圈畫面，登記登入 API、註冊畫面與登入畫面；
    /// 任一登入成功後收起登入與註冊畫面，記下帳號與憑證，開啟遊戲長連線；被拒時提示原因；登出（TriggerLogOut）時關閉長連線，回到登入畫面。
    /// </summary>
    public class LoginMGR : MonoBehaviour, IGameService,
        IEventListener<AppleLoginResponseEvent>, IEventListener<CbtLoginResponseEvent>, IEventListener<DeviceLoginResponseEvent>,
        IEventListener<DiscordLoginResponseEvent>, IEventListener<EmailLoginResponseEvent>, IEventListener<BaseServiceEvent>
    {
        private void Start()
        {
            // Registration must come before anything fetches these services; OnLogin reads both
            // canvases back from this locator.
            var locator = MonoSingleton<BaseServiceLocator>.Inst;
            locator.Register<AppleLoginAPI>(null);
            locator.Register<CbtLoginAPI>(null);
            locator.Register<DeviceLoginAPI>(null);
            locator.Register<DiscordLoginAPI>(null);
            locator.Register<DiscordStateAPI>(null);
            locator.Register<EmailCreateAPI>(null);
            locator.Register<EmailVerifyAPI>(null);
            locator.Register<EmailLoginAPI>(null);
            locator.Register<EmailForgotPasswordAPI>(null);
            locator.Register<EmailForgotPasswordVerifyAPI>(null);
            locator.RegisterMono<CanvasRegister>(null);
            locator.RegisterMono<CanvasLogin>(null);

            EventMGR.Subscribe<AppleLoginResponseEvent>(this);
            EventMGR.Subscribe<CbtLoginResponseEvent>(this);
            EventMGR.Subscribe<DeviceLoginResponseEvent>(this);
            EventMGR.Subscribe<DiscordLoginResponseEvent>(this);
            EventMGR.Subscribe<EmailLoginResponseEvent>(this);
            EventMGR.Subscribe<BaseServiceEvent>(this);

            // Runs last, after the services and subscriptions are in place.
            LaunchLoadingEvent.Trigger(LaunchLoadingEventType.HideCanvas);
            CavLoadingEvent.Trigger(CavLoadingEventType.HideLoop);
        }

        private void OnDestroy()
        {
            // Removes the same six subscriptions that Start added.
            EventMGR.UnSubscribe<AppleLoginResponseEvent>(this);
            EventMGR.UnSubscribe<CbtLoginResponseEvent>(this);
            EventMGR.UnSubscribe<DeviceLoginResponseEvent>(this);
            EventMGR.UnSubscribe<DiscordLoginResponseEvent>(this);
            EventMGR.UnSubscribe<EmailLoginResponseEvent>(this);
            EventMGR.UnSubscribe<BaseServiceEvent>(this);
        }

        /// <summary>
        /// 登出：關閉長連線、清掉憑證，通知各畫面，回到登入畫面
        /// </summary>
        public void OnEventTrigger(BaseServiceEvent events)
        {
            if (events.Type != BaseServiceEventType.TriggerLogOut)
            {
                return;
            }

            // The socket is closed before the token is cleared and before screens react to
            // DoLogOut.
            MonoSingleton<WebSocketService>.Inst.Close();
            CacheData.Inst.LoginToken = null;
            LobbyEvent.Trigger(LobbyEventType.DoLogOut);
            // Shows the login canvas again, which OnLogin hid on success.
            CanvasLoginEvent.Trigger(CanvasLoginEventType.DefaultLogin);
        }

        /// <summary>
        /// Apple, Cbt, Device and Discord responses go to OnLogin whatever their event type,
        /// failures included, because OnLogin checks the data itself.
        /// </summary>
        public void OnEventTrigger(AppleLoginResponseEvent events) => OnLogin(events.AppleLoginResponseData);
        public void OnEventTrigger(CbtLoginResponseEvent events) => OnLogin(events.CbtLoginResponseData);
        public void OnEventTrigger(DeviceLoginResponseEvent events) => OnLogin(events.DeviceLoginResponseData);
        public void OnEventTrigger(DiscordLoginResponseEvent events) => OnLogin(events.DiscordLoginResponseData);

        public void OnEventTrigger(EmailLoginResponseEvent events)
        {
            // DoLogin is excluded so it never reaches OnLogin's failure path. Every other email
            // type, including OnEmailLoginFailed, is checked there.
            if (events.Type != EmailLoginResponseEventType.DoLogin)
            {
                OnLogin(events.EmailLoginResponseData);
            }
        }

        /// <summary>
        /// 回覆 e 為 0 且帶憑證才算登入成功；之後以憑證開啟長連線
        /// </summary>
        private void OnLogin(LoginResponseData data)
        {
            // Waiting ends before the checks, so it closes on both success and rejection.
            WaitingEvent.Trigger(WaitingEventType.EndWaiting);
            // For example, e of 0 with an empty Token is still rejected. Null data shows no tip,
            // because ErrString is read through the null-conditional.
            if (data == null || data.e != 0 || string.IsNullOrEmpty(data.Token))
            {
                // 被拒的登入（含註冊完成步驟「進入學院」）以伺服器的錯誤說明提示
                if (!string.IsNullOrEmpty(data?.ErrString))
                {
                    TipEvent.Trigger(TipEventType.Fade, data.ErrString);
                }

                return;
            }

            // Both canvases are hidden on success, whichever provider was used.
            MonoSingleton<BaseServiceLocator>.Inst.GetService<CanvasLogin>().HideCanvas();
            MonoSingleton<BaseServiceLocator>.Inst.GetService<CanvasRegister>().HideCanvas();

            CacheData.Inst.Account = data.Account;
            CacheData.Inst.LoginToken = data.Token;
            // The token is stored in CacheData before Connect is called.
            MonoSingleton<WebSocketService>.Inst.Connect();
        }
    }
}
