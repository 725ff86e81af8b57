using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.Event;
using Utility.Localization;
using Utility.Other;
using Utility.Singleton;
using Utility.UI;

namespace Login
{
    /// <summary>
    /// 註冊步驟：輸入 e-mail 與密碼，送出建立帳號；成功後以 ActionRegister 交出待驗證資料。
    /// 欄位空白或格式不符、帳號已被註冊時顯示該欄位的提示，不送出。
    /// </summary>
    public class RegisterModule : CharacterModule, IEventListener<EmailCreateResponseEvent>
    {
        private const string NodeInputEmail = "EmailAndPassword/Email/input_Email";
        private const string NodeInputPassword = "EmailAndPassword/Password/input_Password";
        private const string NodeTipEmail = "EmailAndPassword/Email/txt_TipEmail";
        private const string NodeTipPassword = "EmailAndPassword/Password/txt_TipPassword";
        private const string NodeBtnRegister = "btn_Register";

        /// <summary>
        /// 伺服器結果碼：e-mail 已被註冊
        /// </summary>
        public const int ErrorEmailTaken = 1001;

        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public Action<bool, EmailVerifyRequestData> ActionRegister;

        private InputField _inputEmail;
        private InputField _inputPassword;
        private Text _tipEmail;
        private Text _tipPassword;
        private EmailCreateRequestData _sentRequest;

        public override void Initialization()
        {
            base.Initialization();
            _inputEmail = Utilities.Select(RootTransformCache, transform, NodeInputEmail).GetComponent<InputField>();
            _inputPassword = Utilities.Select(RootTransformCache, transform, NodeInputPassword).GetComponent<InputField>();
            _tipEmail = Utilities.Select(RootTransformCache, transform, NodeTipEmail).GetComponent<Text>();
            _tipPassword = Utilities.Select(RootTransformCache, transform, NodeTipPassword).GetComponent<Text>();
            Utilities.Select(RootTransformCache, transform, NodeBtnRegister).AddComponent<ClickEventWithSound>().OnClickCall = OnClickRegister;
            EventMGR.Subscribe<EmailCreateResponseEvent>(this);
        }

        private void OnDestroy()
        {
            EventMGR.UnSubscribe<EmailCreateResponseEvent>(this);
        }

        public void Open()
        {
            gameObject.SetActive(true);
            // Open clears the tips but keeps any typed text; only Reset empties the fields.
            ShowTip(_tipEmail, null);
            ShowTip(_tipPassword, null);
        }

        /// <summary>
        /// 清空欄位並收起
        /// </summary>
        public void Reset()
        {
            _inputEmail.text = string.Empty;
            _inputPassword.text = string.Empty;
            ShowTip(_tipEmail, null);
            ShowTip(_tipPassword, null);
            gameObject.SetActive(false);
        }

        private void OnClickRegister()
        {
            var email = _inputEmail.text.Trim();
            var password = _inputPassword.text;
            // An empty e-mail gets the empty tip; a non-empty one that does not match the pattern
            // gets the invalid tip; otherwise null hides the tip.
            ShowTip(_tipEmail, string.IsNullOrEmpty(email) ? "register_tip_email_empty" : EmailPattern.IsMatch(email) ? null : "register_tip_email_invalid");
            ShowTip(_tipPassword, string.IsNullOrEmpty(password) ? "register_tip_password_empty" : null);
            // Tip visibility serves as the validation result, so the SetActive inside ShowTip is
            // what blocks sending.
            if (_tipEmail.gameObject.activeSelf || _tipPassword.gameObject.activeSelf)
            {
                return;
            }

            WaitingEvent.Trigger(WaitingEventType.StartWaiting, false);
            // The request is kept so the success branch can pass the same e-mail and password on
            // to verification.
            _sentRequest = new EmailCreateRequestData { EmailAccount = email, Password = password };
            // Passing this as the sender lets the response handler match it by reference.
            EmailCreateRequestEvent.Trigger(EmailCreateRequestEventType.SendEmail, _sentRequest, this);
        }

        public void OnEventTrigger(EmailCreateResponseEvent events)
        {
            if (!ReferenceEquals(events.Sender, this))
            {
                return;
            }

            switch (events.Type)
            {
                case EmailCreateResponseEventType.OnEmailCreateComplete:
                    // Unlike the failure branch, waiting is not ended here.
                    ActionRegister?.Invoke(true, new EmailVerifyRequestData { EmailAccount = _sentRequest.EmailAccount, Password = _sentRequest.Password });
                    break;
                case EmailCreateResponseEventType.OnEmailCreateFailed:
                    WaitingEvent.Trigger(WaitingEventType.EndWaiting);
                    // Code 1001 shows the taken tip; any other code, or missing response data,
                    // shows the generic failure tip.
                    ShowTip(_tipEmail, events.EmailCreateResponseData?.e == ErrorEmailTaken ? "register_tip_email_taken" : "register_tip_failed");
                    break;
            }
        }

        /// <summary>
        /// key 為 null 時收起提示
        /// </summary>
        private static void ShowTip(Text tip, string key)
        {
            // A null key hides the tip and clears its text; any other key is looked up in the
            // localization table.
            tip.gameObject.SetActive(key != null);
            tip.text = key == null ? string.Empty : MonoSingleton<LocalizationMGR>.Inst.GetLocalizedString(key);
        }
    }
}
