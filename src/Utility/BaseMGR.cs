using BaseService;
using UnityEngine;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// BaseService 模組管理器：基礎服務由 BaseServiceInitializer 登記，啟動後載入音效清單與音效設定。
    /// </summary>
    public class BaseMGR : MonoBehaviour, IGameService
    {
        private void Awake()
        {
            // 主攝影機（異常視窗加黑邊）要先於各畫面建立，畫面才取得到 Camera.main
            var locator = MonoSingleton<BaseServiceLocator>.Inst;
            locator.RegisterMono<ScreenAdapterService>(null);
            locator.RegisterMono<CanvasTutorialLoading>(null);
            locator.GetService<CanvasTutorialLoading>().HideCanvas();
        }

        private void Start()
        {
            MonoSingleton<BaseServiceLocator>.Inst.GetService<CanvasSound>().InitializeAddressable();
            SoundEvent.Trigger(SoundEventType.InitAudio);
            // 原生商店與 pending 補單封包
            var locator = MonoSingleton<BaseServiceLocator>.Inst;
            locator.Register<IapStoreBridge>(null);
            var packets = locator.GetService<BaseServicePacketHandler>();
            packets.Register(StorePendingListComment.Target, new StorePendingListComment());
            packets.Register(StorePendingCheckoutComment.Target, new StorePendingCheckoutComment());
        }
    }
}
