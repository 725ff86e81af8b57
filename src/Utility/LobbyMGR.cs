using UnityEngine;
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 大廳模組管理器：大廳的服務與畫面登記到 LobbyServiceLocator。
    /// 進大廳時同步主題賽季資訊。
    /// </summary>
    public class LobbyMGR : MonoBehaviour, IGameService, IEventListener<LobbyEvent>
    {
        private void Awake()
        {
            EventMGR.Subscribe<LobbyEvent>(this);
        }

        private void OnDestroy()
        {
            EventMGR.UnSubscribe<LobbyEvent>(this);
        }

        public void OnEventTrigger(LobbyEvent events)
        {
            if (events.Type == LobbyEventType.In)
                ThemeSeasonNet.RequestOnLobbyEnter();
        }
    }
}
