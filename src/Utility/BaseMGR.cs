/*
 * Sets up the base module at startup. Awake registers screen adaptation and the tutorial loading
 * canvas, and hides the canvas at once. Start initializes sound, subscribes to launch-loading
 * events, registers the store bridge, and registers the two pending-purchase packet handlers. On a
 * DownloadTip launch event it starts a catalog update without awaiting it, and OnDestroy
 * unsubscribes.
 */
using BaseService;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Utility.Event;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// BaseService 模組管理器：基礎服務由 BaseServiceInitializer 登記，啟動後載入音效清單與音效設定；啟動下載資源時先更新 catalog。
    /// </summary>
    public class BaseMGR : MonoBehaviour, IGameService, IEventListener<LaunchLoadingEvent>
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
            // This subscription is paired with UnSubscribe in OnDestroy; if either were missing,
            // EventMGR would keep a reference to this listener after it is destroyed.
            EventMGR.Subscribe<LaunchLoadingEvent>(this);
            SoundEvent.Trigger(SoundEventType.InitAudio);
            // 原生商店與 pending 補單封包
            var locator = MonoSingleton<BaseServiceLocator>.Inst;
            locator.Register<IapStoreBridge>(null);
            var packets = locator.GetService<BaseServicePacketHandler>();
            packets.Register(StorePendingListComment.Target, new StorePendingListComment());
            packets.Register(StorePendingCheckoutComment.Target, new StorePendingCheckoutComment());
        }

        private void OnDestroy()
        {
            EventMGR.UnSubscribe<LaunchLoadingEvent>(this);
        }

        /// <summary>
        /// 啟動載入開始下載資源（DownloadTip）時先更新 Addressables catalog
        /// </summary>
        public void OnEventTrigger(LaunchLoadingEvent events)
        {
            if (events.Type == LaunchLoadingEventType.DownloadTip)
            {
                // Forget starts the update without blocking event dispatch, so its result is not
                // observed here.
                AddressablesManager.UpdateCatalogsAsync().Forget();
            }
        }
    }
}
