namespace Utility.Event
{
    /// <summary>
    /// 事件監聽者：經 EventMGR.Subscribe 訂閱後，每次 SendNotify&lt;T&gt; 收到事件。
    /// </summary>
    public interface IEventListener<T>
    {
        void OnEventTrigger(T events);
    }
}
