/*
 * Keeps one listener list per event type in a shared dictionary. Subscribe and UnSubscribe edit
 * that list, and SendNotify walks it. Matching uses typeof(T) exactly, so a listener for one event
 * type never receives another, even a related one.
 */
using System;
using System.Collections.Generic;

namespace Utility.Event
{
    /// <summary>
    /// 事件中心：依事件型別分發給訂閱者，按訂閱順序送達。
    /// 送出期間新增的訂閱者從下一次才收到；送出期間取消訂閱的不再收到。
    /// </summary>
    public static class EventMGR
    {
        /// <summary>
        /// Lists stay in the dictionary after they become empty, and SendNotify treats an empty
        /// list as having no listeners.
        /// </summary>
        private static readonly Dictionary<Type, List<object>> _listeners = new Dictionary<Type, List<object>>();

        public static void Subscribe<T>(IEventListener<T> listener)
        {
            // Null listeners are ignored, and the list for a type is created on its first
            // subscription.
            if (listener == null) return;
            if (!_listeners.TryGetValue(typeof(T), out var list))
            {
                list = new List<object>();
                _listeners.Add(typeof(T), list);
            }
            // 同一監聽者只登記一次
            if (!list.Contains(listener))
            {
                list.Add(listener);
            }
        }

        public static void UnSubscribe<T>(IEventListener<T> listener)
        {
            // Removing a null listener, or one that is not subscribed, does nothing.
            if (listener != null && _listeners.TryGetValue(typeof(T), out var list))
            {
                list.Remove(listener);
            }
        }

        public static void SendNotify<T>(T events)
        {
            // Returns early when nothing is subscribed, which avoids allocating the snapshot.
            if (!_listeners.TryGetValue(typeof(T), out var list) || list.Count == 0) return;
            // 以快照送出，送出期間的（取消）訂閱不影響本輪迭代
            var snapshot = list.ToArray();
            foreach (var item in snapshot)
            {
                // Skips listeners that an earlier handler removed during this same dispatch, at
                // the cost of a linear search for each item.
                if (!list.Contains(item)) continue;
                try
                {
                    ((IEventListener<T>)item).OnEventTrigger(events);
                }
                catch (Exception e)
                {
                    // 一個監聽者出錯不擋其他監聽者
                    UnityEngine.Debug.LogException(e);
                }
            }
        }
    }
}
