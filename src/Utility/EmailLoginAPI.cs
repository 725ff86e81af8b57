/*
 * Links the event bus to a web POST. Initialize subscribes to login request events, each
 * DoEmailLoginAPI request posts its data to Config.URL, and the outcome goes out as a response
 * event. Both completion and failure end with Reset, and OnDestroyEvent has to run to remove the
 * subscription.
 */
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// Listens for EmailLoginRequestEvent, posts the account and password to Config.URL and reports
    /// the result as EmailLoginResponseEvent. Success needs e equal to 0; failures carry the server
    /// data or null.
    /// </summary>
    public class EmailLoginAPI : APIBase<EmailLoginConfig, InitializeArgs, EmailLoginResponseData>, IWebRequestPost<EmailLoginRequestData>, IDestroyable, IEventListener<EmailLoginRequestEvent>
    {
        public override void Initialize(InitializeArgs args)
        {
            base.Initialize(args);
            EventMGR.Subscribe<EmailLoginRequestEvent>(this);
        }

        public void OnDestroyEvent()
        {
            // Without this call, EventMGR keeps a reference to this instance and keeps delivering
            // requests to it.
            EventMGR.UnSubscribe<EmailLoginRequestEvent>(this);
        }

        public void CallAPI(EmailLoginRequestData requestData)
        {
            CallRequest(Config.URL, requestData, true, false, true);
        }

        public void OnEventTrigger(EmailLoginRequestEvent events)
        {
            // Request events of any other type are ignored.
            if (events.Type == EmailLoginRequestEventType.DoEmailLoginAPI)
            {
                CallAPI(events.EmailLoginRequestData);
            }
        }

        protected override void OnComplete(EmailLoginResponseData data)
        {
            base.OnComplete(data);
            // Response keeps the latest data even when e is nonzero.
            Response = data;
            // An e of 0 means success, and any other value is reported as a failure that still
            // carries the server data.
            EmailLoginResponseEvent.Trigger(data.e == 0 ? EmailLoginResponseEventType.OnEmailLoginSuccess : EmailLoginResponseEventType.OnEmailLoginFailed, data);
            Reset();
        }

        protected override void OnFailure()
        {
            base.OnFailure();
            // Transport failures send null data, so listeners must check for null before reading
            // fields.
            EmailLoginResponseEvent.Trigger(EmailLoginResponseEventType.OnEmailLoginFailed, null);
            Reset();
        }
    }
}
