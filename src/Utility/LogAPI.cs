/*
 * Listens for SendLog events and posts their request data to the log endpoint through the APIBase
 * request helper. A reply with e equal to 0 is reported as OnLogComplete, and any other reply as
 * OnLogFailed. A request failure is reported as OnLogFailed with null data. Reset runs after each
 * outcome.
 */
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 記錄上傳 API（LogEvent 的接收者）：SendLog 送出一筆紀錄，結果以 LogResponseEvent 回報。
    /// </summary>
    public class LogAPI : APIBase<LogConfig, InitializeArgs, LogResponseData>, IWebRequestPost<LogRequestData>, IDestroyable, IEventListener<LogEvent>
    {
        public override void Initialize(InitializeArgs args)
        {
            base.Initialize(args);
            // Pairs with the unsubscribe in OnDestroyEvent.
            EventMGR.Subscribe<LogEvent>(this);
        }

        public void OnDestroyEvent()
        {
            EventMGR.UnSubscribe<LogEvent>(this);
        }

        public void CallAPI(LogRequestData requestData)
        {
            CallRequest(Config.URL, requestData, true, true, true);
        }

        public void OnEventTrigger(LogEvent events)
        {
            if (events.Type == LogEventType.SendLog)
            {
                CallAPI(events.LogRequestData);
            }
        }

        protected override void OnComplete(LogResponseData data)
        {
            base.OnComplete(data);
            Response = data;
            LogResponseEvent.Trigger(data.e == 0 ? LogResponseEventType.OnLogComplete : LogResponseEventType.OnLogFailed, data);
            Reset();
        }

        protected override void OnFailure()
        {
            base.OnFailure();
            LogResponseEvent.Trigger(LogResponseEventType.OnLogFailed, null);
            Reset();
        }
    }
}
