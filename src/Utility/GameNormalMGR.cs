using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 一般對戰模組管理器：對戰的服務、封包處理器與畫面登記到 GameNormalServiceLocator。
    /// </summary>
    public class GameNormalMGR : MonoBehaviour, IGameService
    {
    }
}
