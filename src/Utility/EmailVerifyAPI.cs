/*
 * Links the event bus to a web POST. Initialize subscribes to verify request events, each
 * DoEmailVerifyAPI request posts the code data to Config.URL, and the outcome goes out as a
 * response event. Both completion and failure end with Reset, and OnDestroyEvent has to run to
 * remove the subscription.
 */
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// Listens for EmailVerifyRequestEvent, posts the code to Config.URL and reports the result as
    /// EmailVerifyResponseEvent. Success needs e equal to 0; failures carry the server data or null.
    /// </summary>
    public class EmailVerifyAPI : APIBase<EmailVerifyConfig, InitializeArgs, EmailVerifyResponseData>, IWebRequestPost<EmailVerifyRequestData>, IDestroyable, IEventListener<EmailVerifyRequestEvent>
    {
        public override void Initialize(InitializeArgs args)
        {
            base.Initialize(args);
            EventMGR.Subscribe<EmailVerifyRequestEvent>(this);
        }

        public void OnDestroyEvent()
        {
            // Without this call, EventMGR keeps a reference to this instance and keeps delivering
            // requests to it.
            EventMGR.UnSubscribe<EmailVerifyRequestEvent>(this);
        }

        public void CallAPI(EmailVerifyRequestData requestData)
        {
            CallRequest(Config.URL, requestData, true, false, true);
        }

        public void OnEventTrigger(EmailVerifyRequestEvent events)
        {
            // Request events of any other type are ignored.
            if (events.Type == EmailVerifyRequestEventType.DoEmailVerifyAPI)
            {
                CallAPI(events.EmailVerifyRequestData);
            }
        }

        protected override void OnComplete(EmailVerifyResponseData data)
        {
            base.OnComplete(data);
            // Response keeps the latest data even when e is nonzero.
            Response = data;
            // An e of 0 means complete, and any other value is reported as failed while still
            // carrying the server data.
            EmailVerifyResponseEvent.Trigger(data.e == 0 ? EmailVerifyResponseEventType.OnEmailVerifyComplete : EmailVerifyResponseEventType.OnEmailVerifyFailed, data);
            Reset();
        }

        protected override void OnFailure()
        {
            base.OnFailure();
            // Transport failures send null data, so listeners must check for null before reading
            // fields.
            EmailVerifyResponseEvent.Trigger(EmailVerifyResponseEventType.OnEmailVerifyFailed, null);
            Reset();
        }
    }
}
