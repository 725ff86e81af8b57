/*
 * Handles the code verification step. Open stores the pending e-mail data, clears the input and
 * tip, shows the module and ends the waiting indicator. OnClickVerify puts the trimmed code into
 * that data and sends the verify request. It sets _isVerifying so that only one request is in
 * flight and only a response arriving after a request is handled. Success passes the same data to
 * ActionVerify; any other response type shows the wrong-code tip. Reset drops the data and the
 * flag and hides the module.
 */
using System;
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
    /// 手動驗證步驟：輸入驗證碼送出；驗證成功以 ActionVerify 交出資料，失敗或空白顯示提示。
    /// </summary>
    public class VerifyModule : CharacterModule, IEventListener<EmailVerifyResponseEvent>
    {
        private const string NodeInputCode = "Code/input_Code";
        private const string NodeTipCode = "Code/txt_TipCode";
        private const string NodeBtnVerify = "btn_Verify";

        public Action<bool, EmailVerifyRequestData> ActionVerify;

        private InputField _inputCode;
        private Text _tipCode;
        private EmailVerifyRequestData _data;
        private bool _isVerifying;

        public override void Initialization()
        {
            base.Initialization();
            _inputCode = Utilities.Select(RootTransformCache, transform, NodeInputCode).GetComponent<InputField>();
            _tipCode = Utilities.Select(RootTransformCache, transform, NodeTipCode).GetComponent<Text>();
            Utilities.Select(RootTransformCache, transform, NodeBtnVerify).AddComponent<ClickEventWithSound>().OnClickCall = OnClickVerify;
            EventMGR.Subscribe<EmailVerifyResponseEvent>(this);
        }

        private void OnDestroy()
        {
            EventMGR.UnSubscribe<EmailVerifyResponseEvent>(this);
        }

        public void Open(EmailVerifyRequestData data)
        {
            _data = data;
            _inputCode.text = string.Empty;
            ShowTip(null);
            gameObject.SetActive(true);
            WaitingEvent.Trigger(WaitingEventType.EndWaiting);
        }

        public void Reset()
        {
            _data = null;
            _isVerifying = false;
            _inputCode.text = string.Empty;
            ShowTip(null);
            gameObject.SetActive(false);
        }

        private void OnClickVerify()
        {
            var code = _inputCode.text.Trim();
            // Before Open, after Reset, or while a request is pending, clicks do nothing.
            if (_data == null || _isVerifying)
            {
                return;
            }

            if (string.IsNullOrEmpty(code))
            {
                ShowTip("register_tip_code_empty");
                return;
            }

            ShowTip(null);
            _isVerifying = true;
            // The code is written into the object given to Open, so the holder of that reference
            // sees it too.
            _data.VerifyCode = code;
            WaitingEvent.Trigger(WaitingEventType.StartWaiting, false);
            EmailVerifyRequestEvent.Trigger(EmailVerifyRequestEventType.DoEmailVerifyAPI, _data);
        }

        public void OnEventTrigger(EmailVerifyResponseEvent events)
        {
            // No sender check is made; the flag alone decides whether a response belongs to this
            // module.
            if (!_isVerifying)
            {
                return;
            }

            // The flag is cleared before the result is checked, so the player can retry after a
            // wrong code.
            _isVerifying = false;
            WaitingEvent.Trigger(WaitingEventType.EndWaiting);
            if (events.Type == EmailVerifyResponseEventType.OnEmailVerifyComplete)
            {
                ActionVerify?.Invoke(true, _data);
            }
            else
            {
                ShowTip("register_tip_code_wrong");
            }
        }

        private void ShowTip(string key)
        {
            _tipCode.gameObject.SetActive(key != null);
            _tipCode.text = key == null ? string.Empty : MonoSingleton<LocalizationMGR>.Inst.GetLocalizedString(key);
        }
    }
}
