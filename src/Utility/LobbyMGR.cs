using UnityEngine;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 大廳模組管理器：大廳的服務與畫面登記到 LobbyServiceLocator。
    /// </summary>
    public class LobbyMGR : MonoBehaviour, IGameService
    {
        private void Start()
        {
            var locator = MonoSingleton<LobbyServiceLocator>.Inst;
            // 大廳背景：進大廳（LobbyEvent GoTo Lobby）才顯示
            locator.RegisterMono<CanvasBackground>(null);
            locator.GetService<CanvasBackground>().HideCanvas();
        }
    }
}
