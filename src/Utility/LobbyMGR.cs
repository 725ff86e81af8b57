using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 大廳模組管理器：大廳的服務與畫面登記到 LobbyServiceLocator。
    /// </summary>
    public class LobbyMGR : MonoBehaviour, IGameService
    {
    }
}
