/*
 * Login screen event: Trigger sends the requested screen or login method together with the
 * privacy-policy and terms-of-service consent states.
 */
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 登入畫面事件：切換登入方式/畫面；附帶隱私權政策與服務條款的同意狀態
    /// </summary>
    public struct CanvasLoginEvent
    {
        public CanvasLoginEventType Type;
        public LoginEventType PrivacyPolicy;
        public LoginEventType TermsOfService;

        /// <summary>
        /// A single static instance is reused; each Trigger overwrites all three fields before
        /// sending.
        /// </summary>
        private static CanvasLoginEvent _event;

        /// <summary>
        /// Both consent arguments default to Agree, the only LoginEventType member, so callers may
        /// pass just the type.
        /// </summary>
        public static void Trigger(CanvasLoginEventType type, LoginEventType privacyPolicy = LoginEventType.Agree, LoginEventType termsOfService = LoginEventType.Agree)
        {
            _event.Type = type;
            _event.PrivacyPolicy = privacyPolicy;
            _event.TermsOfService = termsOfService;
            EventMGR.SendNotify(_event);
        }
    }

    public enum CanvasLoginEventType
    {
        DefaultLogin,
        DoRegister,
        DoPrivacyPolicy,
        DoQuickly,
        DoGuestLoginTip,
        DoEmailLogin,
        DoAccountLogin,
        DoAppleLogin,
    }

    /// <summary>
    /// 條款同意狀態
    /// </summary>
    public enum LoginEventType
    {
        Agree,
    }
}
