/*
 * Holds the plain data types for the login, email account and log APIs. These are config classes
 * carrying each endpoint's relative path, response classes sharing a result code and error text,
 * request payloads, and enums naming request and response events. The provider login replies
 * derive from LoginResponseData, so LoginMGR can read them all through one type.
 */
using System;

namespace Utility
{
    #region Config（各 API 的路徑）

    /// <summary>
    /// Each holds only a relative path. LogAPI, for example, passes its Config.URL straight to its
    /// request call.
    /// </summary>
    public class AppleLoginConfig { public string URL = "/api/login/apple"; }
    public class CbtLoginConfig { public string URL = "/api/login/cbt"; }
    public class DeviceLoginConfig { public string URL = "/api/login/device"; }
    public class DiscordLoginConfig { public string URL = "/api/login/discord"; }
    public class DiscordStateConfig { public string URL = "/api/login/discord/state"; }
    public class EmailCreateConfig { public string URL = "/api/email/create"; }
    public class EmailVerifyConfig { public string URL = "/api/email/verify"; }
    public class EmailLoginConfig { public string URL = "/api/login/email"; }
    public class EmailForgotPasswordConfig { public string URL = "/api/email/forgot"; }
    public class EmailForgotPasswordVerifyConfig { public string URL = "/api/email/forgot/verify"; }
    public class LogConfig { public string URL = "/api/log"; }

    #endregion

    #region 回覆

    /// <summary>
    /// 伺服器回覆：e 為結果碼，0 為成功
    /// </summary>
    [Serializable]
    public class ResponseData
    {
        /// <summary>
        /// 0 means success, and LogAPI and LoginMGR both branch on this value.
        /// </summary>
        public int e;
        /// <summary>
        /// Defaults to empty, so a reply that omits ErrString leaves an empty string. LoginMGR
        /// shows a tip only when this is non-empty.
        /// </summary>
        public string ErrString = "";
    }

    /// <summary>
    /// 登入回覆：帳號與長連線憑證（Token 於開啟遊戲長連線時出示）
    /// </summary>
    [Serializable]
    public class LoginResponseData : ResponseData
    {
        public string Account;
        /// <summary>
        /// LoginMGR treats an empty Token as a failed login even when e is 0, and stores a valid
        /// one in CacheData before connecting.
        /// </summary>
        public string Token;
    }

    /// <summary>
    /// These add no fields. LoginMGR passes each one to OnLogin as LoginResponseData.
    /// </summary>
    public class AppleLoginResponseData : LoginResponseData { }
    public class CbtLoginResponseData : LoginResponseData { }
    public class DeviceLoginResponseData : LoginResponseData { }
    public class DiscordLoginResponseData : LoginResponseData { }
    public class EmailLoginResponseData : LoginResponseData { }
    public class FBLoginResponseData { }
    public class GoogleLoginResponseData { }
    public class QuicklyLoginResponseData { }

    public class DiscordStateResponseData : ResponseData
    {
        /// <summary>
        /// Discord 授權用的 state，登入時帶回
        /// </summary>
        public string State;
    }

    public class EmailCreateResponseData : ResponseData { }
    public class EmailVerifyResponseData : ResponseData { }
    public class EmailForgotPasswordResponseData : ResponseData { }
    public class EmailForgotPasswordVerifyResponseData : ResponseData { }
    /// <summary>
    /// LogAPI deserializes its replies into this type, so only e and ErrString are read.
    /// </summary>
    public class LogResponseData : ResponseData { }
    public class GameVersionResponseData { }
    public class SpecListResponseData { }
    public class SystemInfoResponseData { }

    #endregion

    #region 請求

    public class AppleLoginRequestData
    {
        public string IdentityToken;
    }

    public class CbtLoginRequestData
    {
        public string Account;
    }

    public class DeviceLoginRequestData
    {
        public string DeviceID;
        public string OsDevice;
        public string OsVersion;
    }

    public class DiscordLoginRequestData
    {
        public string Code;
        public string State;
    }

    public class DiscordStateRequestData
    {
        /// <summary>
        /// Sent to obtain a Discord state, with the device ID as its only input.
        /// </summary>
        public string DeviceID;
    }

    public class EmailCreateRequestData
    {
        public string EmailAccount;
        public string Password;
    }

    /// <summary>
    /// Repeats the account and password from the create payload, alongside the emailed code.
    /// </summary>
    public class EmailVerifyRequestData
    {
        public string EmailAccount;
        public string Password;
        public string VerifyCode;
    }

    public class EmailLoginRequestData
    {
        public string EmailAccount;
        public string Password;
        public string OsDevice;
        public string OsVersion;
    }

    public class EmailForgotPasswordRequestData
    {
        public string EmailAccount;
    }

    /// <summary>
    /// Carries the new password together with the verification code.
    /// </summary>
    public class EmailForgotPasswordVerifyRequestData
    {
        public string EmailAccount;
        public string VerifyCode;
        public string Password;
    }

    /// <summary>
    /// Payload for LogAPI.CallAPI, carried inside a SendLog LogEvent.
    /// </summary>
    public class LogRequestData
    {
        public string Account;
        public string Message;
    }

    public class FBLoginRequestData { }
    public class GoogleLoginRequestData { }
    public class QuicklyLoginRequestData { }

    #endregion

    #region 事件類型

    /// <summary>
    /// Each API pairs a request enum naming its action with a response enum naming its outcomes,
    /// usually Complete and Failed.
    /// </summary>
    public enum AppleLoginRequestEventType { SendLogin }
    public enum AppleLoginResponseEventType { OnAppleLoginComplete, OnAppleLoginFailed }
    public enum CbtLoginRequestEventType { SendLogin }
    public enum CbtLoginResponseEventType { OnCbtLoginComplete, OnCbtLoginFailed }
    public enum DeviceLoginRequestEventType { SendLogin }
    public enum DeviceLoginResponseEventType { OnDeviceLoginComplete, OnDeviceLoginFailed }
    public enum DiscordLoginRequestEventType { SendLogin }
    public enum DiscordLoginResponseEventType { OnDiscordLoginComplete, OnDiscordLoginFailed }
    public enum DiscordStateRequestEventType { SendState }
    public enum DiscordStateResponseEventType { OnDiscordStateComplete, OnDiscordStateFailed }
    public enum EmailCreateRequestEventType { SendEmail }

    /// <summary>
    /// Register：由註冊流程送出，帶著待驗證資料
    /// </summary>
    public enum EmailCreateResponseEventType { OnEmailCreateComplete, OnEmailCreateFailed, OnEmailCreateRejected, Register }
    public enum EmailForgotPasswordEventType { SendEmail }
    public enum EmailForgotPasswordResponseEventType { OnEmailForgotPasswordComplete, OnEmailForgotPasswordFailed }
    public enum EmailForgotPasswordVerifyRequestEventType { SendVerify }
    public enum EmailForgotPasswordVerifyResponseEventType { OnEmailForgotPasswordVerifyComplete, OnEmailForgotPasswordVerifyFailed }
    public enum EmailLoginRequestEventType { DoEmailLoginAPI }

    /// <summary>
    /// DoLogin：註冊畫面關閉，回到登入
    /// </summary>
    public enum EmailLoginResponseEventType { OnEmailLoginSuccess, OnEmailLoginFailed, DoLogin }
    public enum EmailVerifyRequestEventType { DoEmailVerifyAPI }
    public enum EmailVerifyResponseEventType { OnEmailVerifyComplete, OnEmailVerifyFailed }
    /// <summary>
    /// SendLog is the only type LogAPI acts on.
    /// </summary>
    public enum LogEventType { SendLog }
    /// <summary>
    /// OnLogFailed covers both a nonzero e and a request failure; in the second case the data is
    /// null.
    /// </summary>
    public enum LogResponseEventType { OnLogComplete, OnLogFailed }
    public enum FBLoginRequestEventType { }
    public enum FBLoginResponseEventType { }
    public enum GoogleLoginRequestEventType { }
    public enum GoogleLoginResponseEventType { }
    public enum QuicklyLoginRequestEventType { }
    public enum QuicklyLoginResponseEventType { }
    public enum GameVersionRequestEventType { }
    public enum GameVersionResponseEventType { }
    public enum SpecListRequestEventType { }
    public enum SpecListResponseEventType { }
    public enum SystemInfoRequestEventType { }
    public enum SystemInfoResponseEventType { }

    #endregion
}
