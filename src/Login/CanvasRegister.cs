/*
 * Drives the email sign-up dialog through three steps (register, verify, finish), each shown by a
 * layout module held on a Character component, with toggles, step images and number colours
 * marking progress. A successful registration, from the register module callback or an
 * EmailCreateResponseEvent, at once sends a verify request with the fixed development code and
 * keeps that request in _autoVerifyData. The verify response then either starts an email login or
 * falls back to the manual verify step. Showing and hiding are driven by subscribed events, and
 * InitializeData and ShowCanvas rely on the nodes looked up in InitializeUI.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.Extensions;
using Utility.Localization;
using Utility.Other;
using Utility.UI;
using Newtonsoft.Json;
using Utility.Singleton;
using Utility.Event;

namespace Login
{
    public class CanvasRegister : BaseUIController, IEventListener<CanvasLoginEvent>, IEventListener<EmailCreateResponseEvent>, IEventListener<EmailVerifyResponseEvent>, IEventListener<EmailLoginResponseEvent>, IEventListener<LobbyEvent>
    {
        private const string NodeLayoutRegister = "layout_Register";
        private const string NodeLayoutVerify = "layout_Verify";
        private const string NodeLayoutFinish = "layout_Finish";
        private const string NodeToggleRegister = "toggle_Register";
        private const string NodeToggleVerify = "toggle_Verify";
        private const string NodeToggleFinish = "toggle_Finish";
        private const string NodeImgStep01 = "img_Step01";
        private const string NodeImgStep02 = "img_Step02";
        private const string NodeImgRegisterNumber = "img_Register_number";
        private const string NodeImgVerifyNumber = "img_Verify_number";
        private const string NodeImgFinishNumber = "img_Finish_number";
        private const string NodeBackgroundClose = "BackgroundCloseFullScreenScaler";

        private Character _character;
        private Toggle _toggleRegister;
        private Toggle _toggleVerify;
        private Toggle _toggleFinish;
        private Image _imgStep01;
        private Image _imgStep02;
        private Image _imgRegisterNumber;
        private Image _imgVerifyNumber;
        private Image _imgFinishNumber;
        private BackgroundCloseActor _backgroundCloseActor;

        /// <summary>
        /// Pairs of node paths below this canvas and localization keys, applied each time the
        /// canvas is shown.
        /// </summary>
        private static readonly (string path, string localizedKey)[] LocalizedTexts =
        {
            ("btn_Register/img_Register/txt_Register", "422"),
            ("toggle_Register/txt_Register", "422"),
            ("img_TitleFrame/txt_Title", "8414"),
            ("layout_Register/EmailAndPassword/Email/txt_EmailTitle", "8415"),
            ("layout_Register/EmailAndPassword/Password/txt_PasswordTitle", "8416"),
            ("layout_Verify/Code/txt_TipVerify", "437"),
            ("layout_Verify/txt_StepVerify", "431"),
            ("layout_Verify/btn_Verify/txt_Verify", "431"),
            ("layout_Finish/btn_EnterAcademy/txt_EnterAcademy", "426"),
            ("layout_Finish/txt_StepFinish", "426")
        };

        // 開發期免驗證碼：註冊後直接以固定碼示意驗證通過
        private const string DevVerifyCode = "000000";

        /// <summary>
        /// Holds the registration request whose automatic verification is pending; it is non-null
        /// only between OnRegister and the next verify response, and it decides whether the verify
        /// handler reacts at all.
        /// </summary>
        private EmailVerifyRequestData _autoVerifyData;
        /// <summary>
        /// Set while the login sent by DoEmailLogin awaits its response, so login responses at
        /// other times are ignored.
        /// </summary>
        private bool _isAutoLogin;
        /// <summary>
        /// Set when the canvas hides for the privacy policy, so HideCanvas keeps the register
        /// module's entered data; ShowCanvas clears it.
        /// </summary>
        private bool _isDoPrivacyPolicy;

        public void OnEventTrigger(CanvasLoginEvent events)
        {
            switch (events.Type)
            {
                case CanvasLoginEventType.DoRegister:
                    ShowCanvas();
                    break;
                case CanvasLoginEventType.DefaultLogin:
                    if (IsShow)
                    {
                        HideCanvas();
                    }

                    break;
                case CanvasLoginEventType.DoPrivacyPolicy:
                    // The flag is raised only if the dialog was open, but the hide runs either
                    // way.
                    if (IsShow)
                    {
                        _isDoPrivacyPolicy = true;
                    }

                    HideCanvas();
                    break;
                case CanvasLoginEventType.DoQuickly:

                    break;
                case CanvasLoginEventType.DoGuestLoginTip:

                    break;
            }
        }

        public void OnEventTrigger(EmailCreateResponseEvent events)
        {
            // A server-side registration success takes the same path as the register module's
            // callback.
            if (events.Type == EmailCreateResponseEventType.Register)
            {
                OnRegister(true, events.EmailVerifyRequestData);
            }
        }

        public void OnEventTrigger(EmailVerifyResponseEvent events)
        {
            // Verify responses are ignored unless an automatic verification from OnRegister is
            // pending.
            if (_autoVerifyData is null)
            {
                return;
            }

            var verifyData = _autoVerifyData;
            // Cleared before the visibility check, so a response that arrives after the dialog
            // closed still consumes the pending request and a later response cannot reuse it.
            _autoVerifyData = null;

            if (!IsShow)
            {
                return;
            }

            switch (events.Type)
            {
                case EmailVerifyResponseEventType.OnEmailVerifyComplete:
                    DoEmailLogin(verifyData);
                    break;
                case EmailVerifyResponseEventType.OnEmailVerifyFailed:
                    // When the fixed code is rejected, the verify step opens so the user can enter
                    // a code by hand.
                    OpenVerifyStep(verifyData);
                    break;
            }
        }

        public void OnEventTrigger(EmailLoginResponseEvent events)
        {
            if (!_isAutoLogin)
            {
                return;
            }

            switch (events.Type)
            {
                case EmailLoginResponseEventType.OnEmailLoginSuccess:
                    _isAutoLogin = false;
                    break;
                case EmailLoginResponseEventType.OnEmailLoginFailed:
                    _isAutoLogin = false;
                    // A missing response body gives 0, which is neither excluded code, so it leads
                    // to the account login switch below.
                    var errorCode = events.EmailLoginResponseData?.e ?? 0;
                    // For any code other than 9001 or 1008, the login screen is switched to
                    // account login; for those two nothing more happens here.
                    if (errorCode != 9001 && errorCode != 1008)
                    {
                        CanvasLoginEvent.Trigger(CanvasLoginEventType.DoAccountLogin, LoginEventType.Agree, LoginEventType.Agree);
                    }

                    break;
            }
        }

        public void OnEventTrigger(LobbyEvent events)
        {
            switch (events.Type)
            {
                case LobbyEventType.DoOpenRegisterCanvas:
                case LobbyEventType.DoLogOut:
                    HideCanvas();
                    break;
            }
        }

        public override void ShowCanvas()
        {
            base.ShowCanvas();
            ApplyLocalizedText();

            // Resets the indicator to step one: only the first toggle on, both connector images
            // off, and only the first number white.
            _toggleRegister.isOn = true;
            _toggleVerify.isOn = false;
            _toggleFinish.isOn = false;
            _imgStep01.enabled = false;
            _imgStep02.enabled = false;
            _imgRegisterNumber.color = Color.white;
            _imgVerifyNumber.color = Color.gray;
            _imgFinishNumber.color = Color.gray;

            _backgroundCloseActor.OpenBackgroundClose();

            // This class's own CanvasLoginEvent handler has no case for DoEmailLogin, so the event
            // does nothing here.
            CanvasLoginEvent.Trigger(CanvasLoginEventType.DoEmailLogin, LoginEventType.Agree, LoginEventType.Agree);
            _character.FindModule<VerifyModule>().Reset();
            _character.FindModule<FinishModule>().gameObject.SetActive(false);
            _character.FindModule<RegisterModule>().Open();
            // Clearing both flags drops any automatic verify or login left from an earlier
            // opening, so their late responses are ignored.
            _isDoPrivacyPolicy = false;
            _autoVerifyData = null;
            _isAutoLogin = false;
        }

        public override void HideCanvas()
        {
            base.HideCanvas();
            // Raised on every hide, including the start-up hide in InitializeData; this class's
            // own login handler has no case for DoLogin, so _isAutoLogin is left as it was.
            EmailLoginResponseEvent.Trigger(EmailLoginResponseEventType.DoLogin, null);
            if (!_isDoPrivacyPolicy)
            {
                _character.FindModule<RegisterModule>().Reset();
            }

            _character.FindModule<VerifyModule>().Reset();
            _character.FindModule<FinishModule>().gameObject.SetActive(false);
            _autoVerifyData = null;
        }

        protected override void InitializeUI()
        {
            base.InitializeUI();

            // The layout list is assigned before Initialization is called, and every later
            // FindModule call relies on this setup.
            _character = gameObject.AddComponent<Utility.Character>();
            var registerLayout = Utilities.Select(RootTransformCache, transform, NodeLayoutRegister);
            var verifyLayout = Utilities.Select(RootTransformCache, transform, NodeLayoutVerify);
            var finishLayout = Utilities.Select(RootTransformCache, transform, NodeLayoutFinish);
            _character.AdditionalModuleList = new List<GameObject> { registerLayout, verifyLayout, finishLayout };
            _character.Initialization();

            _toggleRegister = Utilities.Select(RootTransformCache, transform, NodeToggleRegister).GetComponent<Toggle>();
            _toggleVerify = Utilities.Select(RootTransformCache, transform, NodeToggleVerify).GetComponent<Toggle>();
            _toggleFinish = Utilities.Select(RootTransformCache, transform, NodeToggleFinish).GetComponent<Toggle>();
            _imgStep01 = Utilities.Select(RootTransformCache, transform, NodeImgStep01).GetComponent<Image>();
            _imgStep02 = Utilities.Select(RootTransformCache, transform, NodeImgStep02).GetComponent<Image>();
            _imgRegisterNumber = Utilities.Select(RootTransformCache, transform, NodeImgRegisterNumber).GetComponent<Image>();
            _imgVerifyNumber = Utilities.Select(RootTransformCache, transform, NodeImgVerifyNumber).GetComponent<Image>();
            _imgFinishNumber = Utilities.Select(RootTransformCache, transform, NodeImgFinishNumber).GetComponent<Image>();
            _backgroundCloseActor = Utilities.Select(RootTransformCache, transform, NodeBackgroundClose).GetOrAddComponent<BackgroundCloseActor>();

            _backgroundCloseActor.InitializeUI();
            // Closing through the background runs OnClose, which returns the user to the default
            // login screen.
            _backgroundCloseActor.CloseCallback = OnClose;
        }

        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            EventMGR.Subscribe<CanvasLoginEvent>(this);
            EventMGR.Subscribe<EmailCreateResponseEvent>(this);
            EventMGR.Subscribe<EmailVerifyResponseEvent>(this);
            EventMGR.Subscribe<EmailLoginResponseEvent>(this);
            EventMGR.Subscribe<LobbyEvent>(this);
        }

        protected override void UnregisterEvent()
        {
            base.UnregisterEvent();
            EventMGR.UnSubscribe<CanvasLoginEvent>(this);
            EventMGR.UnSubscribe<EmailCreateResponseEvent>(this);
            EventMGR.UnSubscribe<EmailVerifyResponseEvent>(this);
            EventMGR.UnSubscribe<EmailLoginResponseEvent>(this);
            EventMGR.UnSubscribe<LobbyEvent>(this);
        }

        protected override void InitializeData()
        {
            base.InitializeData();

            _toggleRegister.isOn = true;
            _toggleVerify.isOn = false;
            _toggleFinish.isOn = false;
            _imgStep01.enabled = false;
            _imgStep02.enabled = false;
            _imgRegisterNumber.color = Color.white;
            _imgVerifyNumber.color = Color.gray;
            _imgFinishNumber.color = Color.gray;

            // Register success feeds the automatic verify; manual verify success opens the finish
            // step.
            _character.FindModule<RegisterModule>().ActionRegister = OnRegister;
            _character.FindModule<VerifyModule>().ActionVerify = OnVerify;

            // The canvas starts hidden until a DoRegister event shows it.
            HideCanvas();
        }

        private void ApplyLocalizedText()
        {
            foreach (var (path, key) in LocalizedTexts)
            {
                // Missing nodes and empty translations are skipped, so the text already on the
                // node stays.
                var uiText = Utilities.Select(RootTransformCache, transform, path)?.GetComponent<Text>();
                var value = MonoSingleton<LocalizationMGR>.Inst.GetLocalizedString(key);
                if (uiText != null && !string.IsNullOrEmpty(value))
                {
                    uiText.text = value;
                }
            }
        }

        private void OnClose()
        {
            _imgStep01.enabled = false;
            _imgStep02.enabled = false;
            _imgRegisterNumber.color = Color.white;
            _imgVerifyNumber.color = Color.gray;
            _imgFinishNumber.color = Color.gray;

            HideCanvas();

            // This class's own DefaultLogin case hides only while IsShow is true.
            CanvasLoginEvent.Trigger(CanvasLoginEventType.DefaultLogin, LoginEventType.Agree, LoginEventType.Agree);
        }

        private void OnRegister(bool isSuccess, EmailVerifyRequestData emailVerifyRequestData)
        {
            // Ignores failures, missing data and registrations that finish after the dialog was
            // closed.
            if (!isSuccess || !IsShow || emailVerifyRequestData == null)
            {
                return;
            }

            // 開發期免驗證碼：以固定碼送出驗證，觸發 OnEmailVerifyComplete → DoEmailLogin
            _autoVerifyData = emailVerifyRequestData;
            // Writes the code into the same object just stored in _autoVerifyData, which is later
            // handed to DoEmailLogin or OpenVerifyStep.
            emailVerifyRequestData.VerifyCode = DevVerifyCode;
            WaitingEvent.Trigger(WaitingEventType.StartWaiting, false);
            EmailVerifyRequestEvent.Trigger(EmailVerifyRequestEventType.DoEmailVerifyAPI, emailVerifyRequestData);
        }

        private void OpenVerifyStep(EmailVerifyRequestData emailVerifyRequestData)
        {
            // Marks step two as reached; the step-one indicators stay as they are.
            _toggleVerify.isOn = true;
            _imgStep01.enabled = true;
            _imgVerifyNumber.color = Color.white;

            _character.FindModule<RegisterModule>().Reset();
            _character.FindModule<VerifyModule>().Open(emailVerifyRequestData);
        }

        private void DoEmailLogin(EmailVerifyRequestData data)
        {
            // Calls the base hide rather than this class's override, so no DoLogin event is raised
            // and _isDoPrivacyPolicy plays no part; the three modules are reset here instead.
            base.HideCanvas();
            _character.FindModule<RegisterModule>().Reset();
            _character.FindModule<VerifyModule>().Reset();
            _character.FindModule<FinishModule>().gameObject.SetActive(false);

            // Set before the request is sent, so the login response handler reacts to its outcome.
            _isAutoLogin = true;
            WaitingEvent.Trigger(WaitingEventType.StartWaiting, false);
            // The credentials come straight from the registration request; the device fields come
            // from StaticData.
            var emailLoginRequestData = new EmailLoginRequestData
            {
                EmailAccount = data.EmailAccount,
                Password = data.Password,
                OsDevice = Singleton<StaticData>.Inst.OsDevice(),
                OsVersion = Singleton<StaticData>.Inst.OsVersion()
            };
            EmailLoginRequestEvent.Trigger(EmailLoginRequestEventType.DoEmailLoginAPI, emailLoginRequestData);
        }

        private void OnVerify(bool isSuccess, EmailVerifyRequestData data)
        {
            // A failed manual verification leaves the verify step open.
            if (!isSuccess)
            {
                return;
            }

            // Marks step three as reached and hands the verified credentials to the finish module
            // for its enter button.
            _toggleFinish.isOn = true;
            _imgStep02.enabled = true;
            _imgFinishNumber.color = Color.white;

            _character.FindModule<VerifyModule>().Reset();
            _character.FindModule<FinishModule>().Open(data);
        }
    }
}
