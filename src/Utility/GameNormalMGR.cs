using BaseService;
using UnityEngine;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 一般對戰模組管理器：對戰的服務、封包處理器與畫面登記到 GameNormalServiceLocator。
    /// </summary>
    public class GameNormalMGR : MonoBehaviour, IGameService
    {
        private void Start()
        {
            MonoSingleton<BaseServiceLocator>.Inst.GetService<BaseServicePacketHandler>().Register("table|result", new QUAMEDOR.TableResultComment());
            MonoSingleton<GameNormalServiceLocator>.Inst.RegisterMono<GameNormal.CanvasUserCardPool>(null);
        }
    }
}
