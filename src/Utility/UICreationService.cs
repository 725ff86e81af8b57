using System;
using Utility.Singleton;

namespace Utility
{
    /// <summary>大廳各頁的建立入口：建好後呼叫 onOpened</summary>
    public class UICreationService : Singleton<UICreationService>
    {
        public void OpenMainStory(Action onOpened) { onOpened?.Invoke(); }

        public void OpenStore() { WaitingEvent.Trigger(WaitingEventType.EndWaiting); }

        public void OpenCharacter(Action onOpened) { onOpened?.Invoke(); }

        public void OpenGacha(Action onOpened) { onOpened?.Invoke(); }
    }
}
