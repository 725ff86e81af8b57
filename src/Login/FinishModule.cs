/*
 * Shows the last sign-up step and, when its enter button is clicked, sends an email login using
 * the email and password from the request given to Open.
 */
using UnityEngine;
using Utility;
using Utility.Other;
using Utility.UI;
using Utility.Singleton;

namespace Login
{
    public class FinishModule : CharacterModule
    {
        private const string NodeBtnEnterAcademy = "btn_EnterAcademy";

        /// <summary>
        /// Null until Open is called; the click handler does nothing while it is null.
        /// </summary>
        private EmailVerifyRequestData _emailVerifyRequestData;

        public override void Initialization()
        {
            base.Initialization();
            InitializeUIClickEvent();

            // Starts hidden; only Open shows it.
            gameObject.SetActive(false);
        }

        public void Open(EmailVerifyRequestData data)
        {
            _emailVerifyRequestData = data;
            gameObject.SetActive(true);
        }

        private void InitializeUIClickEvent()
        {
            var btnEnter = Utilities.Select(RootTransformCache, transform, NodeBtnEnterAcademy);
            // Clicks reach OnClickEnter through the added ClickEventWithSound component.
            var clickComponent = btnEnter.AddComponent<ClickEventWithSound>();
            clickComponent.OnClickCall = OnClickEnter;
        }

        private void OnClickEnter()
        {
            if (_emailVerifyRequestData == null)
            {
                return;
            }

            // 註冊+驗證皆成功後自動登入
            WaitingEvent.Trigger(WaitingEventType.StartWaiting, false);
            var emailLoginRequestData = new EmailLoginRequestData
            {
                EmailAccount = _emailVerifyRequestData.EmailAccount,
                Password = _emailVerifyRequestData.Password,
                OsDevice = Singleton<StaticData>.Inst.OsDevice(),
                OsVersion = Singleton<StaticData>.Inst.OsVersion()
            };
            EmailLoginRequestEvent.Trigger(EmailLoginRequestEventType.DoEmailLoginAPI, emailLoginRequestData);
        }
    }
}
