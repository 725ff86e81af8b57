/*
 * Defines the event structs for login, email account, version, spec, system info and log traffic,
 * plus the classes that turn request events into web POSTs and report the results as response
 * events. Each event struct keeps one static instance, which its Trigger method fills and hands to
 * EventMGR.SendNotify, so callers never build events themselves. Each API class subscribes to its
 * request event in Initialize and unsubscribes in OnDestroyEvent, so Initialize must run before
 * any request can reach it. When a request of the handled type arrives, OnEventTrigger calls
 * CallAPI, which posts through the base class's CallRequest. The base then calls OnComplete or
 * OnFailure, which store the response, raise the matching response event and call Reset.
 */
using Cysharp.Threading.Tasks;
using Login;
using Newtonsoft.Json;
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// Request event that AppleLoginAPI listens for. A SendLogin type with non-null
    /// AppleLoginRequestData starts an Apple sign-in post.
    /// </summary>
    public struct AppleLoginRequestEvent
    {
        /// <summary>
        /// Chooses what the listener does. AppleLoginAPI acts only on SendLogin and ignores every
        /// other value.
        /// </summary>
        public AppleLoginRequestEventType                                           Type;
        public AppleLoginRequestData                                                AppleLoginRequestData;
        /// <summary>
        /// Shared instance reused by every Trigger call. Trigger assigns both instance fields each
        /// time, so nothing from an earlier event carries into the next one.
        /// </summary>
        static private  AppleLoginRequestEvent                                                      s_event;
        /// <summary>
        /// Callers raise the event only through this method. Leaving the data at its default of
        /// null suits types with no payload, but AppleLoginAPI reads IdentityToken from it on
        /// SendLogin, so that type needs real data.
        /// </summary>
        static public void Trigger(AppleLoginRequestEventType type, AppleLoginRequestData appleLoginRequestData = null)
        {
            s_event.Type     = type;
            s_event.AppleLoginRequestData = appleLoginRequestData;
            // EventMGR dispatches by the struct's type, so only objects subscribed to
            // AppleLoginRequestEvent receive it.
            EventMGR.SendNotify(s_event);
        }
    }
    /// <summary>
    /// Outcome event raised by AppleLoginAPI. OnAppleLoginComplete carries the parsed response and
    /// OnAppleLoginFailed carries null, so listeners should check Type before reading the data.
    /// </summary>
    public struct AppleLoginResponseEvent
    {
        public AppleLoginResponseEventType                                           Type;
        public AppleLoginResponseData                                                AppleLoginResponseData;
        /// <summary>
        /// Same reuse pattern as the request event: one static instance, with both fields
        /// overwritten on each Trigger.
        /// </summary>
        static private  AppleLoginResponseEvent                                                      s_event;
        static public void Trigger(AppleLoginResponseEventType type, AppleLoginResponseData appleLoginResponseData = null)
        {
            s_event.Type     = type;
            s_event.AppleLoginResponseData = appleLoginResponseData;
            EventMGR.SendNotify(s_event);
        }
    }
    /// <summary>
    /// Request event handled by CbtLoginAPI, which posts CbtLoginRequestData when Type is
    /// SendLogin. It uses the same static-instance Trigger pattern as the Apple events.
    /// </summary>
    public struct CbtLoginRequestEvent
    {
        public CbtLoginRequestEventType                                           Type;
        public CbtLoginRequestData                                                CbtLoginRequestData;
        static private  CbtLoginRequestEvent                                                      s_event;
        static public void Trigger(CbtLoginRequestEventType type, CbtLoginRequestData cbtLoginRequestData = null)
        {
            s_event.Type     = type;
            s_event.CbtLoginRequestData = cbtLoginRequestData;
            EventMGR.SendNotify(s_event);
        }
    }
    /// <summary>
    /// CbtLoginAPI raises this with OnCbtLoginComplete and the response data, or with
    /// OnCbtLoginFailed and null when the request fails.
    /// </summary>
    public struct CbtLoginResponseEvent
    {
        public CbtLoginResponseEventType                                           Type;
        public CbtLoginResponseData                                                CbtLoginResponseData;
        static private  CbtLoginResponseEvent                                                      s_event;
        static public void Trigger(CbtLoginResponseEventType type, CbtLoginResponseData cbtLoginResponseData = null)
        {
            s_event.Type     = type;
            s_event.CbtLoginResponseData = cbtLoginResponseData;
            EventMGR.SendNotify(s_event);
        }
    }
    /// <summary>
    /// DeviceLoginAPI acts on this event only when Type is SendLogin, and it posts
    /// DeviceLoginRequestData exactly as given.
    /// </summary>
    public struct DeviceLoginRequestEvent
    {
        public DeviceLoginRequestEventType                                           Type;
        public DeviceLoginRequestData                                                DeviceLoginRequestData;
        static private  DeviceLoginRequestEvent                                                      s_event;
        static public void Trigger(DeviceLoginRequestEventType type, DeviceLoginRequestData deviceLoginRequestData = null)
        {
            s_event.Type     = type;
            s_event.DeviceLoginRequestData = deviceLoginRequestData;
            EventMGR.SendNotify(s_event);
        }
    }
    /// <summary>
    /// Completion carries the DeviceLoginResponseData and failure always sends null. Type, not the
    /// presence of data, tells the two apart.
    /// </summary>
    public struct DeviceLoginResponseEvent
    {
        public DeviceLoginResponseEventType                                           Type;
        public DeviceLoginResponseData                                                DeviceLoginResponseData;
        static private  DeviceLoginResponseEvent                                                      s_event;
        static public void Trigger(DeviceLoginResponseEventType type, DeviceLoginResponseData deviceLoginResponseData = null)
        {
            s_event.Type     = type;
            s_event.DeviceLoginResponseData = deviceLoginResponseData;
            EventMGR.SendNotify(s_event);
        }
    }
    /// <summary>
    /// Consumed by DiscordLoginAPI, which starts a post only for SendLogin.
    /// </summary>
    public struct DiscordLoginRequestEvent
    {
        public DiscordLoginRequestEventType                                           Type;
        public DiscordLoginRequestData                                                DiscordLoginRequestData;
        static private  DiscordLoginRequestEvent                                                      s_event;
        static public void Trigger(DiscordLoginRequestEventType type, DiscordLoginRequestData discordLoginRequestData = null)
        {
            s_event.Type     = type;
            s_event.DiscordLoginRequestData = discordLoginRequestData;
            EventMGR.SendNotify(s_event);
        }
    }
    /// <summary>
    /// Raised from DiscordLoginAPI's OnComplete with the data, or from its OnFailure with null.
    /// </summary>
    public struct DiscordLoginResponseEvent
    {
        public DiscordLoginResponseEventType                                           Type;
        public DiscordLoginResponseData                                                DiscordLoginResponseData;
        static private  DiscordLoginResponseEvent                                                      s_event;
        static public void Trigger(DiscordLoginResponseEventType type, DiscordLoginResponseData discordLoginResponseData = null)
        {
            s_event.Type     = type;
            s_event.DiscordLoginResponseData = discordLoginResponseData;
            EventMGR.SendNotify(s_event);
        }
    }
    /// <summary>
    /// DiscordStateAPI listens for SendState rather than SendLogin, and that is the only type it
    /// reacts to.
    /// </summary>
    public struct DiscordStateRequestEvent
    {
        public DiscordStateRequestEventType                                           Type;
        public DiscordStateRequestData                                                DiscordStateRequestData;
        static private  DiscordStateRequestEvent                                                      s_event;
        static public void Trigger(DiscordStateRequestEventType type, DiscordStateRequestData discordStateRequestData = null)
        {
            s_event.Type     = type;
            s_event.DiscordStateRequestData = discordStateRequestData;
            EventMGR.SendNotify(s_event);
        }
    }
    /// <summary>
    /// Sent by DiscordStateAPI as OnDiscordStateComplete with data, or as OnDiscordStateFailed with
    /// null.
    /// </summary>
    public struct DiscordStateResponseEvent
    {
        public DiscordStateResponseEventType                                           Type;
        public DiscordStateResponseData                                                DiscordStateResponseData;
        static private  DiscordStateResponseEvent                                                      s_event;
        static public void Trigger(DiscordStateResponseEventType type, DiscordStateResponseData discordStateResponseData = null)
        {
            s_event.Type     = type;
            s_event.DiscordStateResponseData = discordStateResponseData;
            EventMGR.SendNotify(s_event);
        }
    }
    /// <summary>
    /// Unlike most request events here, this one carries a Sender so the response can be routed
    /// back to the requester. EmailCreateAPI stores the Sender and hands it back on the matching
    /// response event.
    /// </summary>
    public struct EmailCreateRequestEvent
    {
        public EmailCreateRequestEventType                                           Type;
        public EmailCreateRequestData                                                EmailCreateRequestData;

        /// <summary>
        /// Requester token that is only stored and passed back, never inspected, so any object or
        /// null works.
        /// </summary>
        public object                                                                Sender;

        /// <summary>
        /// Starts as default and is overwritten field by field on each Trigger. All three fields
        /// are set every time, so a null sender really replaces an earlier one.
        /// </summary>
        static private  EmailCreateRequestEvent _event = default;
        static public void Trigger(EmailCreateRequestEventType type, EmailCreateRequestData emailCreateRequestData = null, object sender = null)
        {
            _event.Type     = type;
            _event.EmailCreateRequestData = emailCreateRequestData;
            _event.Sender   = sender;
            EventMGR.SendNotify(_event);
        }
    }
    /// <summary>
    /// Response to EmailCreateRequestEvent. Sender echoes the Sender of the request it answers,
    /// which lets a listener ignore responses meant for another requester.
    /// </summary>
    public struct EmailCreateResponseEvent
    {
        public EmailCreateResponseEventType                                           Type;
        public EmailCreateResponseData                                                EmailCreateResponseData;

        /// <summary>
        /// Every Trigger call in EmailCreateAPI passes null for this field.
        /// </summary>
        public EmailVerifyRequestData                                                 EmailVerifyRequestData;
        public object                                                                 Sender;

        static private          EmailCreateResponseEvent _event = default;
        /// <summary>
        /// Every parameter after type defaults to null, so a call that names only the type clears
        /// the data, the verify data and the sender left by the previous event.
        /// </summary>
        static public void Trigger(EmailCreateResponseEventType type, EmailCreateResponseData emailCreateResponseData = null, EmailVerifyRequestData emailVerifyRequestData = null, object sender = null)
        {
            _event.Type     = type;
            _event.EmailCreateResponseData = emailCreateResponseData;
            _event.EmailVerifyRequestData  = emailVerifyRequestData;
            _event.Sender   = sender;
            EventMGR.SendNotify(_event);
        }
    }
    /// <summary>
    /// Request event that starts a password reset. EmailForgotPasswordAPI posts its data when Type
    /// is SendEmail.
    /// </summary>
    public struct EmailForgotPasswordEvent
    {
        public EmailForgotPasswordEventType                                           Type;
        public EmailForgotPasswordRequestData                                         EmailForgotPasswordRequestData;

        static private          EmailForgotPasswordEvent _event = default;
        static public void Trigger(EmailForgotPasswordEventType type, EmailForgotPasswordRequestData emailForgotPasswordRequestData = null)
        {
            _event.Type     = type;
            _event.EmailForgotPasswordRequestData = emailForgotPasswordRequestData;
            EventMGR.SendNotify(_event);
        }
    }
    /// <summary>
    /// The failed type arrives in two forms: with data when the server answered with a nonzero e,
    /// and with null when the request itself failed.
    /// </summary>
    public struct EmailForgotPasswordResponseEvent
    {
        public EmailForgotPasswordResponseEventType                                           Type;
        public EmailForgotPasswordResponseData                                                EmailForgotPasswordResponseData;

        static private          EmailForgotPasswordResponseEvent _event = default;
        static public void Trigger(EmailForgotPasswordResponseEventType type, EmailForgotPasswordResponseData emailForgotPasswordResponseData = null)
        {
            _event.Type     = type;
            _event.EmailForgotPasswordResponseData = emailForgotPasswordResponseData;
            EventMGR.SendNotify(_event);
        }
    }
    /// <summary>
    /// Handled by EmailForgotPasswordVerifyAPI, which posts the data only for SendVerify.
    /// </summary>
    public struct EmailForgotPasswordVerifyRequestEvent
    {
        public EmailForgotPasswordVerifyRequestEventType                              Type;
        public EmailForgotPasswordVerifyRequestData                                   EmailForgotPasswordVerifyRequestData;

        static private          EmailForgotPasswordVerifyRequestEvent _event = default;
        static public void Trigger(EmailForgotPasswordVerifyRequestEventType type, EmailForgotPasswordVerifyRequestData emailForgotPasswordVerifyRequestData = null)
        {
            _event.Type     = type;
            _event.EmailForgotPasswordVerifyRequestData = emailForgotPasswordVerifyRequestData;
            EventMGR.SendNotify(_event);
        }
    }
    /// <summary>
    /// As with the forgot-password response, the failed type may carry data (server answered with a
    /// nonzero e) or null (request failure).
    /// </summary>
    public struct EmailForgotPasswordVerifyResponseEvent
    {
        public EmailForgotPasswordVerifyResponseEventType                                     Type;
        public EmailForgotPasswordVerifyResponseData                                          EmailForgotPasswordVerifyResponseData;

        static private          EmailForgotPasswordVerifyResponseEvent _event = default;
        static public void Trigger(EmailForgotPasswordVerifyResponseEventType type, EmailForgotPasswordVerifyResponseData emailForgotPasswordVerifyResponseData = null)
        {
            _event.Type     = type;
            _event.EmailForgotPasswordVerifyResponseData = emailForgotPasswordVerifyResponseData;
            EventMGR.SendNotify(_event);
        }
    }
    /// <summary>
    /// Email login request. Trigger fills the shared instance with the type and data, then sends
    /// it.
    /// </summary>
    public struct EmailLoginRequestEvent
    {
        public EmailLoginRequestEventType                                           Type;
        public EmailLoginRequestData                                                EmailLoginRequestData;

        static private EmailLoginRequestEvent _event = default;
        static public void Trigger(EmailLoginRequestEventType type, EmailLoginRequestData emailLoginRequestData = null)
        {
            _event.Type     = type;
            _event.EmailLoginRequestData   = emailLoginRequestData;
            EventMGR.SendNotify(_event);
        }
    }
    /// <summary>
    /// Email login outcome. Its Trigger overwrites both fields of the shared instance before
    /// sending.
    /// </summary>
    public struct EmailLoginResponseEvent
    {
        public EmailLoginResponseEventType                                           Type;
        public EmailLoginResponseData                                                EmailLoginResponseData;
        
        static private EmailLoginResponseEvent _event = default;
        static public void Trigger(EmailLoginResponseEventType type, EmailLoginResponseData emailLoginResponseData = null)
        {
            _event.Type     = type;
            _event.EmailLoginResponseData   = emailLoginResponseData;
            EventMGR.SendNotify(_event);
        }
    }
    /// <summary>
    /// Email verification request. It follows the same single-instance Trigger pattern as the other
    /// events.
    /// </summary>
    public struct EmailVerifyRequestEvent
    {
        public EmailVerifyRequestEventType                                           Type;
        public EmailVerifyRequestData                                                EmailVerifyRequestData;

        static private EmailVerifyRequestEvent _event = default;
        static public void Trigger(EmailVerifyRequestEventType type, EmailVerifyRequestData emailVerifyRequestData = null)
        {
            _event.Type     = type;
            _event.EmailVerifyRequestData   = emailVerifyRequestData;
            EventMGR.SendNotify(_event);
        }
    }
    /// <summary>
    /// Email verification outcome. A call that omits the data sends null in
    /// EmailVerifyResponseData.
    /// </summary>
    public struct EmailVerifyResponseEvent
    {
        public EmailVerifyResponseEventType                                           Type;
        public EmailVerifyResponseData                                                EmailVerifyResponseData;

        static private EmailVerifyResponseEvent _event = default;
        static public void Trigger(EmailVerifyResponseEventType type, EmailVerifyResponseData emailVerifyResponseData = null)
        {
            _event.Type     = type;
            _event.EmailVerifyResponseData   = emailVerifyResponseData;
            EventMGR.SendNotify(_event);
        }
    }
    /// <summary>
    /// Facebook-style login request. Trigger replaces both the type and the data on every call.
    /// </summary>
    public struct FBLoginRequestEvent
    {
        public FBLoginRequestEventType                                           Type;
        public FBLoginRequestData                                                FBLoginRequestData;
        static private  FBLoginRequestEvent                                                      s_event;
        static public void Trigger(FBLoginRequestEventType type, FBLoginRequestData fbLoginRequestData = null)
        {
            s_event.Type     = type;
            s_event.FBLoginRequestData = fbLoginRequestData;
            EventMGR.SendNotify(s_event);
        }
    }
    /// <summary>
    /// Outcome of that login request. Its data defaults to null when a caller passes only the type.
    /// </summary>
    public struct FBLoginResponseEvent
    {
        public FBLoginResponseEventType                                           Type;
        public FBLoginResponseData                                                FBLoginResponseData;
        static private  FBLoginResponseEvent                                                      s_event;
        static public void Trigger(FBLoginResponseEventType type, FBLoginResponseData fbLoginResponseData = null)
        {
            s_event.Type     = type;
            s_event.FBLoginResponseData = fbLoginResponseData;
            EventMGR.SendNotify(s_event);
        }
    }
    /// <summary>
    /// Carries only a Type and no payload, so Trigger takes no data argument.
    /// </summary>
    public struct GameVersionRequestEvent
    {
        public GameVersionRequestEventType                                           Type;
        static private  GameVersionRequestEvent                                                      s_event;
        static public void Trigger(GameVersionRequestEventType type)
        {
            s_event.Type     = type;
            EventMGR.SendNotify(s_event);
        }
    }
    /// <summary>
    /// Version response. GameVersionResponseData is null whenever a caller passes only the type.
    /// </summary>
    public struct GameVersionResponseEvent
    {
        public GameVersionResponseEventType                                           Type;
        public GameVersionResponseData                                                GameVersionResponseData;
        static private  GameVersionResponseEvent                                                      s_event;
        static public void Trigger(GameVersionResponseEventType type, GameVersionResponseData gameVersionResponseData = null)
        {
            s_event.Type     = type;
            s_event.GameVersionResponseData = gameVersionResponseData;
            EventMGR.SendNotify(s_event);
        }
    }
    /// <summary>
    /// Google login request, triggered and dispatched like the other login requests.
    /// </summary>
    public struct GoogleLoginRequestEvent
    {
        public GoogleLoginRequestEventType                                           Type;
        public GoogleLoginRequestData                                                GoogleLoginRequestData;
        static private  GoogleLoginRequestEvent                                                      s_event;
        static public void Trigger(GoogleLoginRequestEventType type, GoogleLoginRequestData googleLoginRequestData = null)
        {
            s_event.Type     = type;
            s_event.GoogleLoginRequestData = googleLoginRequestData;
            EventMGR.SendNotify(s_event);
        }
    }
    /// <summary>
    /// Google login outcome. Its data field is overwritten on every Trigger, null included.
    /// </summary>
    public struct GoogleLoginResponseEvent
    {
        public GoogleLoginResponseEventType                                           Type;
        public GoogleLoginResponseData                                                GoogleLoginResponseData;
        static private  GoogleLoginResponseEvent                                                      s_event;
        static public void Trigger(GoogleLoginResponseEventType type, GoogleLoginResponseData googleLoginResponseData = null)
        {
            s_event.Type     = type;
            s_event.GoogleLoginResponseData = googleLoginResponseData;
            EventMGR.SendNotify(s_event);
        }
    }
    /// <summary>
    /// Log request. Its struct name lacks "Request", but its fields are LogEventType and
    /// LogRequestData, and it pairs with LogResponseEvent.
    /// </summary>
    public struct LogEvent
    {
        public LogEventType                                           Type;
        public LogRequestData                                         LogRequestData;
        static private  LogEvent                                           s_event;
        static public void Trigger(LogEventType type, LogRequestData logRequestData = null)
        {
            s_event.Type     = type;
            s_event.LogRequestData = logRequestData;
            EventMGR.SendNotify(s_event);
        }
    }
    /// <summary>
    /// Log response. Trigger resets LogResponseData to null when it is not given.
    /// </summary>
    public struct LogResponseEvent
    {
        public LogResponseEventType                                           Type;
        public LogResponseData                                         LogResponseData;
        static private  LogResponseEvent                                           s_event;
        static public void Trigger(LogResponseEventType type, LogResponseData logResponseData = null)
        {
            s_event.Type     = type;
            s_event.LogResponseData = logResponseData;
            EventMGR.SendNotify(s_event);
        }
    }
    /// <summary>
    /// Quick login request, following the same single-instance Trigger pattern.
    /// </summary>
    public struct QuicklyLoginRequestEvent
    {
        public QuicklyLoginRequestEventType                                           Type;
        public QuicklyLoginRequestData                                                QuicklyLoginRequestData;
        static private  QuicklyLoginRequestEvent                                                      s_event;
        static public void Trigger(QuicklyLoginRequestEventType type, QuicklyLoginRequestData quicklyLoginRequestData = null)
        {
            s_event.Type     = type;
            s_event.QuicklyLoginRequestData = quicklyLoginRequestData;
            EventMGR.SendNotify(s_event);
        }
    }
    /// <summary>
    /// Quick login outcome. Both fields are overwritten on each Trigger.
    /// </summary>
    public struct QuicklyLoginResponseEvent
    {
        public QuicklyLoginResponseEventType                                          Type;
        public QuicklyLoginResponseData                                               QuicklyLoginResponseData;
        static private  QuicklyLoginResponseEvent                                     s_event;
        static public void Trigger(QuicklyLoginResponseEventType type, QuicklyLoginResponseData quicklyLoginResponseData = null)
        {
            s_event.Type                     = type;
            s_event.QuicklyLoginResponseData = quicklyLoginResponseData;
            EventMGR.SendNotify(s_event);
        }
    }
    /// <summary>
    /// Type-only event built on SpecListRequestEventType. Trigger sends no payload.
    /// </summary>
    public struct SpecListEvent
    {
        public                               SpecListRequestEventType          Type;
        static private  SpecListEvent                                          s_event;
        static public void Trigger(SpecListRequestEventType type)
        {
            s_event.Type                     = type;
            EventMGR.SendNotify(s_event);
        }
    }
    /// <summary>
    /// Spec list response. SpecListResponseData is null unless the caller supplies it.
    /// </summary>
    public struct SpecListResponseEvent
    {
        public                               SpecListResponseEventType         Type;
        public                               SpecListResponseData         SpecListResponseData;
        static private  SpecListResponseEvent                              s_event;
        static public void Trigger(SpecListResponseEventType type, SpecListResponseData specListResponseData = null)
        {
            s_event.Type                     = type;
            s_event.SpecListResponseData     = specListResponseData;
            EventMGR.SendNotify(s_event);
        }
    }
    /// <summary>
    /// Type-only system info request, so Trigger assigns just the type.
    /// </summary>
    public struct SystemInfoRequestEvent
    {
        public                               SystemInfoRequestEventType          Type;
        static private  SystemInfoRequestEvent                                   s_event;
        static public void Trigger(SystemInfoRequestEventType type)
        {
            s_event.Type                     = type;
            EventMGR.SendNotify(s_event);
        }
    }
    /// <summary>
    /// System info response. Its data field is replaced on every Trigger, null included.
    /// </summary>
    public struct SystemInfoResponseEvent
    {
        public                               SystemInfoResponseEventType         Type;
        public                               SystemInfoResponseData         SystemInfoResponseData;
        static private  SystemInfoResponseEvent                                  s_event;
        static public void Trigger(SystemInfoResponseEventType type, SystemInfoResponseData systemInfoResponseData = null)
        {
            s_event.Type                     = type;
            s_event.SystemInfoResponseData   = systemInfoResponseData;
            EventMGR.SendNotify(s_event);
        }
    }
    /// <summary>
    /// Posts Apple sign-in requests. On SendLogin it first raises a canvas event and caches the
    /// identity token, then posts. The result comes back as AppleLoginResponseEvent.
    /// </summary>
    public class AppleLoginAPI : APIBase<AppleLoginConfig, InitializeArgs, AppleLoginResponseData>, IWebRequestPost<AppleLoginRequestData>, IDestroyable, Utility.Event.IEventListener<AppleLoginRequestEvent>
    {
        #region API

        /// <summary>
        /// base.Initialize runs first, so whatever the base sets up from args is done before this
        /// object can receive a request event.
        /// </summary>
        public override void Initialize(InitializeArgs args)
        {
            base.Initialize(args);
            EventMGR.Subscribe<AppleLoginRequestEvent>(this);
        }

        /// <summary>
        /// Undoes the subscription made in Initialize. Call both, because without this the object
        /// stays registered with EventMGR for AppleLoginRequestEvent.
        /// </summary>
        public void OnDestroyEvent()
        {
            EventMGR.UnSubscribe<AppleLoginRequestEvent>(this);
        }

        /// <summary>
        /// Posts the request data to Config.URL through the base CallRequest. The three flag values
        /// are identical in every API class here.
        /// </summary>
        public void CallAPI(AppleLoginRequestData requestData)
        {
            CallRequest(Config.URL, requestData, true, false, true);
        }

        #endregion

        #region EventListener

        public void OnEventTrigger(AppleLoginRequestEvent events)
        {
            // Any type other than SendLogin falls through the switch and does nothing.
            switch (events.Type)
            {
                case AppleLoginRequestEventType.SendLogin:
                    // The canvas event is raised before the token is cached and before the post
                    // starts, with Agree passed for both LoginEventType arguments.
                    CanvasLoginEvent.Trigger(CanvasLoginEventType.DoAppleLogin, LoginEventType.Agree, LoginEventType.Agree);
                    // Reads IdentityToken from the request data, so a SendLogin event triggered
                    // without data throws here before any post is made. The token stays in
                    // CacheData after this method returns.
                    CacheData.Inst.PendingModeToken = events.AppleLoginRequestData.IdentityToken;
                    CallAPI(events.AppleLoginRequestData);
                    break;
            }
        }

        #endregion

        #region Action

        /// <summary>
        /// Response is assigned before the event is sent, and Reset runs only after Trigger
        /// returns. Listeners reached during the Trigger call can therefore still read Response;
        /// what Reset clears is defined in the base class.
        /// </summary>
        protected override void OnComplete(AppleLoginResponseData data)
        {
            base.OnComplete(data);
            
            Response = data;
            AppleLoginResponseEvent.Trigger(AppleLoginResponseEventType.OnAppleLoginComplete, data);
            Reset();
        }

        /// <summary>
        /// Request-level failure: the event carries null, so listeners get no response detail from
        /// it. Reset still runs afterward.
        /// </summary>
        protected override void OnFailure()
        {
            base.OnFailure();
            AppleLoginResponseEvent.Trigger(AppleLoginResponseEventType.OnAppleLoginFailed, null);
            Reset();
        }

        #endregion
    }
    /// <summary>
    /// Posts Cbt login requests. Unlike AppleLoginAPI, it goes straight from the event to CallAPI
    /// with no canvas event or token caching.
    /// </summary>
    public class CbtLoginAPI : APIBase<CbtLoginConfig, InitializeArgs, CbtLoginResponseData>, IWebRequestPost<CbtLoginRequestData>, IDestroyable, Utility.Event.IEventListener<CbtLoginRequestEvent>
    {
        #region API

        /// <summary>
        /// Base setup runs before the subscription, so the object is ready before its first event.
        /// </summary>
        public override void Initialize(InitializeArgs args)
        {
            base.Initialize(args);
            EventMGR.Subscribe<CbtLoginRequestEvent>(this);
        }

        /// <summary>
        /// Pairs with Initialize and removes this object from CbtLoginRequestEvent dispatch.
        /// </summary>
        public void OnDestroyEvent()
        {
            EventMGR.UnSubscribe<CbtLoginRequestEvent>(this);
        }

        public void CallAPI(CbtLoginRequestData requestData)
        {
            CallRequest(Config.URL, requestData, true, false, true);
        }

        #endregion

        #region EventListener

        /// <summary>
        /// Only SendLogin leads to a post. The request data goes to CallAPI without checks.
        /// </summary>
        public void OnEventTrigger(CbtLoginRequestEvent events)
        {
            switch (events.Type)
            {
                case CbtLoginRequestEventType.SendLogin:
                    CallAPI(events.CbtLoginRequestData);
                    break;
            }
        }

        #endregion

        #region Action

        /// <summary>
        /// Stores the response, reports OnCbtLoginComplete with it, then calls Reset, in that
        /// order.
        /// </summary>
        protected override void OnComplete(CbtLoginResponseData data)
        {
            base.OnComplete(data);
            
            Response = data;
            CbtLoginResponseEvent.Trigger(CbtLoginResponseEventType.OnCbtLoginComplete, data);
            Reset();
        }

        /// <summary>
        /// Reports OnCbtLoginFailed with null, then calls Reset.
        /// </summary>
        protected override void OnFailure()
        {
            base.OnFailure();
            CbtLoginResponseEvent.Trigger(CbtLoginResponseEventType.OnCbtLoginFailed, null);
            Reset();
        }

        #endregion
    }
    /// <summary>
    /// Posts device login requests, with the same subscribe, post, report and Reset cycle as
    /// CbtLoginAPI.
    /// </summary>
    public class DeviceLoginAPI : APIBase<DeviceLoginConfig, InitializeArgs, DeviceLoginResponseData>, IWebRequestPost<DeviceLoginRequestData>, IDestroyable, Utility.Event.IEventListener<DeviceLoginRequestEvent>
    {
        #region API

        public override void Initialize(InitializeArgs args)
        {
            base.Initialize(args);
            EventMGR.Subscribe<DeviceLoginRequestEvent>(this);
        }

        public void OnDestroyEvent()
        {
            EventMGR.UnSubscribe<DeviceLoginRequestEvent>(this);
        }

        public void CallAPI(DeviceLoginRequestData requestData)
        {
            CallRequest(Config.URL, requestData, true, false, true);
        }

        #endregion

        #region EventListener

        /// <summary>
        /// SendLogin is the only handled type. Other values leave the object idle.
        /// </summary>
        public void OnEventTrigger(DeviceLoginRequestEvent events)
        {
            switch (events.Type)
            {
                case DeviceLoginRequestEventType.SendLogin:
                    CallAPI(events.DeviceLoginRequestData);
                    break;
            }
        }

        #endregion

        #region Action

        /// <summary>
        /// Response is set before the event goes out, and Reset follows only after Trigger returns.
        /// </summary>
        protected override void OnComplete(DeviceLoginResponseData data)
        {
            base.OnComplete(data);
            
            Response = data;
            DeviceLoginResponseEvent.Trigger(DeviceLoginResponseEventType.OnDeviceLoginComplete, data);
            Reset();
        }

        /// <summary>
        /// Failure gives listeners a null payload together with OnDeviceLoginFailed.
        /// </summary>
        protected override void OnFailure()
        {
            base.OnFailure();
            DeviceLoginResponseEvent.Trigger(DeviceLoginResponseEventType.OnDeviceLoginFailed, null);
            Reset();
        }

        #endregion
    }
    /// <summary>
    /// Posts Discord login requests, following the same cycle as the other login classes.
    /// </summary>
    public class DiscordLoginAPI : APIBase<DiscordLoginConfig, InitializeArgs, DiscordLoginResponseData>, IWebRequestPost<DiscordLoginRequestData>, IDestroyable, Utility.Event.IEventListener<DiscordLoginRequestEvent>
    {
        #region API

        public override void Initialize(InitializeArgs args)
        {
            base.Initialize(args);
            EventMGR.Subscribe<DiscordLoginRequestEvent>(this);
        }

        public void OnDestroyEvent()
        {
            EventMGR.UnSubscribe<DiscordLoginRequestEvent>(this);
        }

        public void CallAPI(DiscordLoginRequestData requestData)
        {
            CallRequest(Config.URL, requestData, true, false, true);
        }

        #endregion

        #region EventListener

        /// <summary>
        /// SendLogin triggers CallAPI with the data as given.
        /// </summary>
        public void OnEventTrigger(DiscordLoginRequestEvent events)
        {
            switch (events.Type)
            {
                case DiscordLoginRequestEventType.SendLogin:
                    CallAPI(events.DiscordLoginRequestData);
                    break;
            }
        }

        #endregion

        #region Action

        /// <summary>
        /// Completion stores the data, forwards it in OnDiscordLoginComplete, then resets.
        /// </summary>
        protected override void OnComplete(DiscordLoginResponseData data)
        {
            base.OnComplete(data);
            
            Response = data;
            DiscordLoginResponseEvent.Trigger(DiscordLoginResponseEventType.OnDiscordLoginComplete, data);
            Reset();
        }

        /// <summary>
        /// Failure sends OnDiscordLoginFailed with null and resets.
        /// </summary>
        protected override void OnFailure()
        {
            base.OnFailure();
            DiscordLoginResponseEvent.Trigger(DiscordLoginResponseEventType.OnDiscordLoginFailed, null);
            Reset();
        }

        #endregion
    }
    /// <summary>
    /// Posts Discord state requests. It reacts to SendState and reports through
    /// DiscordStateResponseEvent.
    /// </summary>
    public class DiscordStateAPI : APIBase<DiscordStateConfig, InitializeArgs, DiscordStateResponseData>, IWebRequestPost<DiscordStateRequestData>, IDestroyable, Utility.Event.IEventListener<DiscordStateRequestEvent>
    {
        #region API

        public override void Initialize(InitializeArgs args)
        {
            base.Initialize(args);
            EventMGR.Subscribe<DiscordStateRequestEvent>(this);
        }

        public void OnDestroyEvent()
        {
            EventMGR.UnSubscribe<DiscordStateRequestEvent>(this);
        }

        public void CallAPI(DiscordStateRequestData requestData)
        {
            CallRequest(Config.URL, requestData, true, false, true);
        }

        #endregion

        #region EventListener

        /// <summary>
        /// The switch matches SendState, the one type this class handles.
        /// </summary>
        public void OnEventTrigger(DiscordStateRequestEvent events)
        {
            switch (events.Type)
            {
                case DiscordStateRequestEventType.SendState:
                    CallAPI(events.DiscordStateRequestData);
                    break;
            }
        }

        #endregion

        #region Action

        /// <summary>
        /// Stores the response and raises OnDiscordStateComplete before calling Reset.
        /// </summary>
        protected override void OnComplete(DiscordStateResponseData data)
        {
            base.OnComplete(data);
            
            Response = data;
            DiscordStateResponseEvent.Trigger(DiscordStateResponseEventType.OnDiscordStateComplete, data);
            Reset();
        }

        /// <summary>
        /// Sends OnDiscordStateFailed with null, then resets.
        /// </summary>
        protected override void OnFailure()
        {
            base.OnFailure();
            DiscordStateResponseEvent.Trigger(DiscordStateResponseEventType.OnDiscordStateFailed, null);
            Reset();
        }

        #endregion
    }
    /// <summary>
    /// Posts email account creation requests. It is the one class here that turns away a request
    /// while another is in flight, and it routes each result back to the requester's Sender.
    /// </summary>
    public class EmailCreateAPI : APIBase<EmailCreateConfig, InitializeArgs, EmailCreateResponseData>, IWebRequestPost<EmailCreateRequestData>, IDestroyable, Utility.Event.IEventListener<EmailCreateRequestEvent>
    {
        #region Variables

        /// <summary>
        /// Sender of the request currently in flight. It is set just before a post starts and
        /// cleared by TakeSender when the result is reported.
        /// </summary>
        private object                                                               _sender;

        #endregion

        #region API

        public void CallAPI(EmailCreateRequestData requestData)
        {
            CallRequest(Config.URL, requestData, true, false, true);
        }

        #endregion

        #region EventListener

        public void OnEventTrigger(EmailCreateRequestEvent events)
        {
            switch (events.Type)
            {
                case EmailCreateRequestEventType.SendEmail:
                    // IsSending true means a post is still pending. The new request is answered at
                    // once with OnEmailCreateRejected and its own Sender, while the pending
                    // request's _sender stays untouched.
                    if (IsSending)
                    {
                        EmailCreateResponseEvent.Trigger(EmailCreateResponseEventType.OnEmailCreateRejected,                    null, null, events.Sender);
                        return;
                    }
                    
                    // Stored before CallAPI, so the sender is already in place whenever the base
                    // reports completion or failure.
                    _sender = events.Sender;
                    CallAPI(events.EmailCreateRequestData);
                    break;
            }
        }

        /// <summary>
        /// Subscribes after base setup. Until this runs, EmailCreateRequestEvent never reaches this
        /// object.
        /// </summary>
        public override void Initialize(InitializeArgs args)
        {
            base.Initialize(args);
            EventMGR.Subscribe<EmailCreateRequestEvent>(this);
        }

        public void OnDestroyEvent()
        {
            EventMGR.UnSubscribe<EmailCreateRequestEvent>(this);
        }

        #endregion

        #region Action

        /// <summary>
        /// Both outcomes of a finished post go through here, and the server's code e decides which
        /// event type is sent.
        /// </summary>
        protected override void OnComplete(EmailCreateResponseData data)
        {
            base.OnComplete(data);
            
            Response = data;

            // The sender is taken once per result, so it reaches exactly one response event and
            // cannot carry over into the next request.
            var sender               = TakeSender();
            // e is the server's result code. A value of 0 sends OnEmailCreateComplete, and any
            // other value, for example 3, sends OnEmailCreateFailed. Both carry the data so
            // listeners can inspect it.
            switch (data.e)
            {
                case 0:
                    EmailCreateResponseEvent.Trigger(EmailCreateResponseEventType.OnEmailCreateComplete, data, null, sender);
                    break;
                default:
                    EmailCreateResponseEvent.Trigger(EmailCreateResponseEventType.OnEmailCreateFailed, data, null, sender);
                    break;
            }
            
            Reset();
        }

        protected override void OnFailure()
        {
            base.OnFailure();
            
            // A request-level failure sends null data but still returns the stored sender, so the
            // requester learns its attempt ended.
            EmailCreateResponseEvent.Trigger(EmailCreateResponseEventType.OnEmailCreateFailed, null, null, TakeSender());
            
            Reset();
        }

        /// <summary>
        /// Returns the stored sender and clears the field in one step. A second call before a new
        /// request returns null.
        /// </summary>
        private object TakeSender()
        {
            var s = _sender;
            _sender = null;
            return s;
        }

        #endregion
    }

    /// <summary>
    /// Posts forgot-password requests and reports through EmailForgotPasswordResponseEvent,
    /// splitting results on the server code e.
    /// </summary>
    public class EmailForgotPasswordAPI : APIBase<EmailForgotPasswordConfig, InitializeArgs, EmailForgotPasswordResponseData>, IWebRequestPost<EmailForgotPasswordRequestData>, IDestroyable, Utility.Event.IEventListener<EmailForgotPasswordEvent>
    {
        #region API

        public override void Initialize(InitializeArgs args)
        {
            base.Initialize(args);
            EventMGR.Subscribe<EmailForgotPasswordEvent>(this);
        }

        public void OnDestroyEvent()
        {
            EventMGR.UnSubscribe<EmailForgotPasswordEvent>(this);
        }

        public void CallAPI(EmailForgotPasswordRequestData requestData)
        {
            CallRequest(Config.URL, requestData, true, false, true);
        }

        #endregion

        #region EventListener

        /// <summary>
        /// Only SendEmail starts a post. There is no IsSending check before CallAPI in this class.
        /// </summary>
        public void OnEventTrigger(EmailForgotPasswordEvent events)
        {
            switch (events.Type)
            {
                case EmailForgotPasswordEventType.SendEmail:
                    CallAPI(events.EmailForgotPasswordRequestData);
                    break;
            }
        }

        #endregion

        #region Action

        /// <summary>
        /// Response is stored before the switch, so it is set whichever event type is sent.
        /// </summary>
        protected override void OnComplete(EmailForgotPasswordResponseData data)
        {
            base.OnComplete(data);
            
            Response = data;
            // e equal to 0 sends Complete. Any nonzero code sends Failed together with the data,
            // unlike a request failure, which sends null.
            switch (data.e)
            {
                case 0:
                    EmailForgotPasswordResponseEvent.Trigger(EmailForgotPasswordResponseEventType.OnEmailForgotPasswordComplete, data);
                    break;
                default:
                    EmailForgotPasswordResponseEvent.Trigger(EmailForgotPasswordResponseEventType.OnEmailForgotPasswordFailed, data);
                    break;
            }
            
            Reset();
        }

        /// <summary>
        /// Failure with no response sends OnEmailForgotPasswordFailed with null, then resets.
        /// </summary>
        protected override void OnFailure()
        {
            base.OnFailure();
            
            EmailForgotPasswordResponseEvent.Trigger(EmailForgotPasswordResponseEventType.OnEmailForgotPasswordFailed, null);
            
            Reset();
        }

        #endregion
    }
    /// <summary>
    /// Posts forgot-password verification requests, with the same e-based reporting as
    /// EmailForgotPasswordAPI.
    /// </summary>
    public class EmailForgotPasswordVerifyAPI : APIBase<EmailForgotPasswordVerifyConfig, InitializeArgs, EmailForgotPasswordVerifyResponseData>, IWebRequestPost<EmailForgotPasswordVerifyRequestData>, IDestroyable, Utility.Event.IEventListener<EmailForgotPasswordVerifyRequestEvent>
    {
        #region API

        public override void Initialize(InitializeArgs args)
        {
            base.Initialize(args);
            EventMGR.Subscribe<EmailForgotPasswordVerifyRequestEvent>(this);
        }

        public void OnDestroyEvent()
        {
            EventMGR.UnSubscribe<EmailForgotPasswordVerifyRequestEvent>(this);
        }

        public void CallAPI(EmailForgotPasswordVerifyRequestData requestData)
        {
            CallRequest(Config.URL, requestData, true, false, true);
        }

        #endregion

        #region EventListener

        /// <summary>
        /// SendVerify is the only type that starts a post.
        /// </summary>
        public void OnEventTrigger(EmailForgotPasswordVerifyRequestEvent events)
        {
            switch (events.Type)
            {
                case EmailForgotPasswordVerifyRequestEventType.SendVerify:
                    CallAPI(events.EmailForgotPasswordVerifyRequestData);
                    break;
            }
        }

        #endregion

        #region Action

        /// <summary>
        /// Stores the response first, then picks the event type from e, then resets.
        /// </summary>
        protected override void OnComplete(EmailForgotPasswordVerifyResponseData data)
        {
            base.OnComplete(data);
            
            Response = data;
            // A value of 0 sends OnEmailForgotPasswordVerifyComplete, and any other code, such as
            // 1, sends OnEmailForgotPasswordVerifyFailed with the data attached.
            switch (data.e)
            {
                case 0:
                    EmailForgotPasswordVerifyResponseEvent.Trigger(EmailForgotPasswordVerifyResponseEventType.OnEmailForgotPasswordVerifyComplete, data);
                    break;
                default:
                    EmailForgotPasswordVerifyResponseEvent.Trigger(EmailForgotPasswordVerifyResponseEventType.OnEmailForgotPasswordVerifyFailed, data);
                    break;
            }
            
            Reset();
        }

        /// <summary>
        /// A request-level failure reports the failed type with null data before calling Reset.
        /// </summary>
        protected override void OnFailure()
        {
            base.OnFailure();
            
            EmailForgotPasswordVerifyResponseEvent.Trigger(EmailForgotPasswordVerifyResponseEventType.OnEmailForgotPasswordVerifyFailed, null);
            
            Reset();
        }

        #endregion
    }
}
