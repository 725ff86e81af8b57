/*
 * Drives the login screen, which has two layouts: a list of login methods and an e-mail form.
 * Button clicks and other code steer it through CanvasLoginEvent: DefaultLogin and DoAccountLogin
 * show the canvas with one layout, and DoRegister hides it. Guest, Discord, Apple and e-mail
 * clicks each send their own request event; guest and e-mail start a waiting indicator first. Sign
 * in with Apple is set up only where the platform supports it, and Update pumps its manager every
 * frame. InitializeUI must have cached the layouts and fields before ShowPage or OnClickLogin
 * runs.
 */
using System.Text;
using AppleAuth;
using AppleAuth.Enums;
using AppleAuth.Interfaces;
using AppleAuth.Native;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.Event;
using Utility.Other;
using Utility.Singleton;
using Utility.UI;

namespace Login
{
    /// <summary>
    /// 預設登入畫面：訪客（裝置）、Discord、Apple 登入與 e-mail 帳號登入，另可開啟註冊畫面。
    /// 啟動完成即顯示；DefaultLogin 回到登入方式列表，DoAccountLogin 開啟 e-mail 帳號登入，DoRegister 交給註冊畫面；
    /// 登入成功後由 LoginMGR 收起。
    /// </summary>
    public class CanvasLogin : BaseUIController, IEventListener<CanvasLoginEvent>
    {
        private const string NodeLayoutDefault = "layout_Default";
        private const string NodeLayoutAccount = "layout_Account";
        /// <summary>
        /// The field paths sit under the account layout, so the fields hide and show with it.
        /// </summary>
        private const string NodeInputEmail = "layout_Account/input_Email";
        private const string NodeInputPassword = "layout_Account/input_Password";

        [SerializeField]
        private AppleLoginHandler _appleLoginHandler;

        private GameObject _layoutDefault;
        private GameObject _layoutAccount;
        private InputField _inputEmail;
        private InputField _inputPassword;
        private IAppleAuthManager _appleAuthManager;

        public void OnEventTrigger(CanvasLoginEvent events)
        {
            switch (events.Type)
            {
                case CanvasLoginEventType.DefaultLogin:
                    ShowPage(false);
                    break;
                case CanvasLoginEventType.DoAccountLogin:
                    ShowPage(true);
                    break;
                case CanvasLoginEventType.DoRegister:
                    // Only ShowPage shows this canvas again, so after registering, a DefaultLogin
                    // or DoAccountLogin event is needed to return here.
                    HideCanvas();
                    break;
            }
        }

        protected override void InitializeUI()
        {
            base.InitializeUI();
            _layoutDefault = Utilities.Select(RootTransformCache, transform, NodeLayoutDefault);
            _layoutAccount = Utilities.Select(RootTransformCache, transform, NodeLayoutAccount);
            _inputEmail = Utilities.Select(RootTransformCache, transform, NodeInputEmail).GetComponent<InputField>();
            _inputPassword = Utilities.Select(RootTransformCache, transform, NodeInputPassword).GetComponent<InputField>();
        }

        protected override void InitializeUIClickEvent()
        {
            base.InitializeUIClickEvent();
            Utilities.Select(RootTransformCache, transform, "btn_Guest").AddComponent<ClickEventWithSound>().OnClickCall = OnClickGuest;
            Utilities.Select(RootTransformCache, transform, "btn_Discord").AddComponent<ClickEventWithSound>().OnClickCall = OnClickDiscord;
            // Unlike the other buttons, Apple uses the Button component's own listener rather than
            // an added ClickEventWithSound.
            Utilities.Select(RootTransformCache, transform, "btn_Apple").GetComponent<Button>().onClick.AddListener(OnClickApple);
            Utilities.Select(RootTransformCache, transform, "btn_Email").AddComponent<ClickEventWithSound>().OnClickCall =
                () => CanvasLoginEvent.Trigger(CanvasLoginEventType.DoAccountLogin);
            Utilities.Select(RootTransformCache, transform, "btn_Register").AddComponent<ClickEventWithSound>().OnClickCall =
                () => CanvasLoginEvent.Trigger(CanvasLoginEventType.DoRegister);
            Utilities.Select(RootTransformCache, transform, "btn_Login").AddComponent<ClickEventWithSound>().OnClickCall = OnClickLogin;
            Utilities.Select(RootTransformCache, transform, "btn_Back").AddComponent<ClickEventWithSound>().OnClickCall =
                () => CanvasLoginEvent.Trigger(CanvasLoginEventType.DefaultLogin);
        }

        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            EventMGR.Subscribe<CanvasLoginEvent>(this);
        }

        protected override void UnregisterEvent()
        {
            base.UnregisterEvent();
            EventMGR.UnSubscribe<CanvasLoginEvent>(this);
        }

        protected override void InitializeData()
        {
            base.InitializeData();
            // 本平台支援 Sign in with Apple 才顯示並啟用其按鈕
            var isAppleSupported = AppleAuthManager.IsCurrentPlatformSupported;
            if (isAppleSupported)
            {
                // Where the platform is unsupported, the manager stays null, and OnClickApple and
                // Update do nothing through their null-conditional calls.
                _appleAuthManager = new AppleAuthManager(new PayloadDeserializer());
            }

            _appleLoginHandler.SetSignInWithAppleButton(isAppleSupported, isAppleSupported);
            // The screen opens on the list of login methods.
            ShowPage(false);
        }

        private void Update()
        {
            // The AppleAuth manager needs this per-frame Update to deliver its login callbacks.
            _appleAuthManager?.Update();
        }

        /// <summary>
        /// 顯示畫面：登入方式列表，或 e-mail 帳號登入
        /// </summary>
        private void ShowPage(bool isAccount)
        {
            // ShowCanvas runs first so either layout becomes visible even after DoRegister has
            // hidden the canvas.
            ShowCanvas();
            _layoutDefault.SetActive(!isAccount);
            _layoutAccount.SetActive(isAccount);
        }

        private void OnClickGuest()
        {
            WaitingEvent.Trigger(WaitingEventType.StartWaiting, false);
            // The device ID comes from Unity's deviceUniqueIdentifier, which ties the guest
            // account to this device.
            DeviceLoginRequestEvent.Trigger(DeviceLoginRequestEventType.SendLogin, new DeviceLoginRequestData
            {
                DeviceID = SystemInfo.deviceUniqueIdentifier,
                OsDevice = Singleton<StaticData>.Inst.OsDevice(),
                OsVersion = Singleton<StaticData>.Inst.OsVersion()
            });
        }

        /// <summary>
        /// Discord 登入先向伺服器取 state，授權後以 code 與 state 登入
        /// </summary>
        private void OnClickDiscord()
        {
            // Unlike the guest and e-mail paths, this starts no waiting indicator; only the state
            // request is sent.
            DiscordStateRequestEvent.Trigger(DiscordStateRequestEventType.SendState, new DiscordStateRequestData { DeviceID = SystemInfo.deviceUniqueIdentifier });
        }

        private void OnClickApple()
        {
            _appleAuthManager?.LoginWithAppleId(new AppleAuthLoginArgs(LoginOptions.IncludeEmail | LoginOptions.IncludeFullName), credential =>
            {
                // Credentials that are not Apple ID credentials are dropped and no request is
                // sent. Errors are only logged.
                if (credential is IAppleIDCredential appleIdCredential)
                {
                    // The identity token arrives as bytes of a JWT and is sent as its UTF-8 text.
                    AppleLoginRequestEvent.Trigger(AppleLoginRequestEventType.SendLogin, new AppleLoginRequestData { IdentityToken = Encoding.UTF8.GetString(appleIdCredential.IdentityToken) });
                }
            }, error => Debug.LogWarning("[CanvasLogin] Sign in with Apple: " + error.LocalizedDescription));
        }

        private void OnClickLogin()
        {
            WaitingEvent.Trigger(WaitingEventType.StartWaiting, false);
            // The e-mail is trimmed but the password is sent as typed, so spaces in it are kept.
            // Neither field is checked for emptiness here.
            EmailLoginRequestEvent.Trigger(EmailLoginRequestEventType.DoEmailLoginAPI, new EmailLoginRequestData
            {
                EmailAccount = _inputEmail.text.Trim(),
                Password = _inputPassword.text,
                OsDevice = Singleton<StaticData>.Inst.OsDevice(),
                OsVersion = Singleton<StaticData>.Inst.OsVersion()
            });
        }
    }
}
