/*
 * Controls the looping loading canvas, which CavLoadingEvent shows and hides, and swaps its local
 * visuals for remote Addressables content when that content is cached. For the background,
 * TryApplyRemoteBackground instantiates the remote prefab at most once, deactivates the Spine idle
 * background and makes the local Image transparent. It records their prior state so
 * ReleaseRemoteBackground can restore it. For the logo, a cached remote sprite wins over the
 * localized serialized sprite, and a LaunchEvent of type LoadBGMFinish starts an async remote
 * load. Before an Addressables catalog update, both remote assets are released and the local
 * visuals return.
 */
using System;
using Cysharp.Threading.Tasks;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Utility.Event;
using Utility.Singleton;
using Object = UnityEngine.Object;

namespace Utility
{
    public class CanvasLoopLoading : BaseUIController, IEventListener<CavLoadingEvent>, IEventListener<LaunchEvent>
    {
        /// <summary>
        /// Reference width for the tablet scale. The scale is Screen.width / 1080, with 1 as the
        /// floor.
        /// </summary>
        private const float DesignWidth = 1080f;
        [SerializeField] private RectTransform _rectLogo;
        [SerializeField] private Image _imgBackGround;
        /// <summary>
        /// Alpha of the local background captured just before it is made transparent.
        /// ReleaseRemoteBackground restores it.
        /// </summary>
        [NonSerialized] float _localBackgroundAlpha = 1f;
        [SerializeField] private Sprite _logoDefault;
        [SerializeField] private Sprite _logoEn;

        private Image _imgLogo;

        private GameObject _remoteBackground;
        private const string RemoteBackgroundKey = "LoadingBackground";
        /// <summary>
        /// Whether the Spine background was active when the remote background replaced it. Release
        /// reactivates the Spine only in that case.
        /// </summary>
        [NonSerialized] private bool _spineWasActive;
        
        public void OnEventTrigger(CavLoadingEvent events)
        {
            switch (events.Type)
            {
                case CavLoadingEventType.ShowLoop:
                {
                    ShowCanvas();
                    break;
                }
                case CavLoadingEventType.HideLoop:
                {
                    HideCanvas();
                    break;
                }
            }
        }
        

        public void OnEventTrigger(LaunchEvent events)
        {
            // Only LoadBGMFinish is handled. The remote background is retried at that point and an
            // async remote logo load begins.
            if (events.Type != LaunchEventType.LoadBGMFinish) return;
            TryApplyRemoteBackground();
            ApplyRemoteLogoAsync().Forget();
        }

        public override void ShowCanvas()
        {
            // The remote background is applied before base.ShowCanvas, so it is already in place
            // when the canvas becomes visible.
            TryApplyRemoteBackground();
            base.ShowCanvas();
            ApplyLocalizedLogo();
            
        }
       
        #region 初始化

        protected override void InitializeUI()
        {
            base.InitializeUI();
            if (_rectLogo != null)
                _imgLogo = _rectLogo.GetComponent<Image>();
            // The tablet scale is applied once, at initialization.
            ApplyTabletSpineScale(); // 平板等比放大 Idle 動態背景
        }

        private void ApplyLocalizedLogo()
        {
            if (_imgLogo == null) return;

            var loc = MonoSingleton<Utility.Localization.LocalizationMGR>.Inst;
            // Without a LocalizationMGR instance, the language is treated as not English.
            bool isEnglish = loc != null && loc.CurrentImageSuffix == "_en";

            Sprite logo = RemoteLogo.GetCached(isEnglish);
            // The serialized fallback is chosen only when a LocalizationMGR exists. If neither a
            // remote nor a local logo is found, the Image keeps its current sprite.
            if (logo == null && loc != null)
                logo = isEnglish ? _logoEn : _logoDefault;

            if (logo != null)
                _imgLogo.sprite = logo;
        }

        private async UniTaskVoid ApplyRemoteLogoAsync()
        {
            try
            {
                var loc = MonoSingleton<Utility.Localization.LocalizationMGR>.Inst;
                bool isEnglish = loc != null && loc.CurrentImageSuffix == "_en";

                // LoadAsync yields null when the asset is not cached on the device, which leaves
                // the current sprite in place.
                var sprite = await RemoteLogo.LoadAsync(isEnglish);
                // this == null relies on Unity's overloaded equality to notice that the component
                // was destroyed during the await.
                if (sprite == null || this == null || _imgLogo == null) return;
                _imgLogo.sprite = sprite;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        #endregion

        #region 事件管理

        /// <summary>
        /// 註冊事件監聽器
        /// 負責註冊載入界面所需的事件監聽器
        /// </summary>
        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            EventMGR.Subscribe<CavLoadingEvent>(this);
            EventMGR.Subscribe<LaunchEvent>(this);
            // Removing before adding leaves exactly one handler, even if RegisterEvent runs more
            // than once.
            AddressablesManager.BeforeCatalogUpdate -= OnBeforeCatalogUpdate;
            AddressablesManager.BeforeCatalogUpdate += OnBeforeCatalogUpdate;
        }

        /// <summary>
        /// 取消註冊事件監聽器
        /// 負責取消註冊載入界面所需的事件監聽器
        /// </summary>
        protected override void UnregisterEvent()
        {
            base.UnregisterEvent();
            EventMGR.UnSubscribe<CavLoadingEvent>(this);
            EventMGR.UnSubscribe<LaunchEvent>(this);
            AddressablesManager.BeforeCatalogUpdate -= OnBeforeCatalogUpdate;
        }

        private void OnBeforeCatalogUpdate()
        {
            // The logo is switched back to the local sprite before the remote sprites are
            // released, so the Image does not keep referencing a released asset.
            ReleaseRemoteBackground();
            if (_imgLogo != null)
            {
                var loc = MonoSingleton<Utility.Localization.LocalizationMGR>.Inst;
                var local = loc != null && loc.CurrentImageSuffix == "_en" ? _logoEn : _logoDefault;
                if (local != null) _imgLogo.sprite = local;
            }
            RemoteLogo.ReleaseCached();
        }

        private void ReleaseRemoteBackground()
        {
            if (_remoteBackground == null) return;

            // Releases the instance under the same key it was instantiated from, then clears the
            // field so TryApplyRemoteBackground can apply again.
            AddressablesManager.ReleaseInstance(RemoteBackgroundKey, _remoteBackground);
            _remoteBackground = null;

            if (_imgBackGround != null)
            {
                var c = _imgBackGround.color;
                // Restores the alpha captured when the remote background was applied.
                c.a = _localBackgroundAlpha;
                _imgBackGround.color = c;
            }

            if (_spineWasActive)
            {
                SetDefaultBackgroundActive(true);
            }
        }

        
        private void TryApplyRemoteBackground()
        {
            // Returns early if the remote background is already applied, so repeated shows do not
            // stack copies.
            if (_remoteBackground != null) return;

            // Null means the remote prefab is not available synchronously. The local visuals are
            // then left untouched.
            var instance = AddressablesManager.InstantiateCachedSync(RemoteBackgroundKey, transform);
            if (instance == null) return;

            _remoteBackground = instance;
            if (_rectLogo != null)
                instance.transform.SetSiblingIndex(_rectLogo.GetSiblingIndex());

            SkeletonGraphic spine = GetComponentInChildren<SkeletonGraphic>(true);
            // Records the Spine state before the Spine is deactivated below.
            _spineWasActive = spine != null && spine.gameObject.activeSelf;

            if (_imgBackGround != null) _localBackgroundAlpha = _imgBackGround.color.a;
            SetDefaultBackgroundActive(false);
            HideLocalBackground();
        }

        private void HideLocalBackground()
        {
            if (_imgBackGround == null) return;
            var c = _imgBackGround.color;
            c.a = 0f;
            _imgBackGround.color = c;
        }

        private void SetDefaultBackgroundActive(bool active)
        {
            SkeletonGraphic spine = GetComponentInChildren<SkeletonGraphic>(true);
            if (spine != null)
                spine.gameObject.SetActive(active);
        }

        /// <summary>
        /// 平板（含高 DPI Android 平板）用「寬度比例」等比例放大 Idle 動態背景。只放大、不縮小。
        /// 例：1280 寬平板 → 1280/1080 ≈ 1.185；1080 寬手機 = 1.0（不變）。
        /// 放大後高度也等比例放大，不會被渲染區域裁切。
        /// </summary>
        private void ApplyTabletSpineScale()
        {
            if (!ScreenMetrics.UseTabletLayoutPath) return;    // iPhone 維持 1.0
            if (ScreenMetrics.IsAbnormalWindow) return;        // 小視窗/試玩 save↔restore 迴圈，跳過
            if (!Singleton<StaticData>.Inst.IsTablet()) return; // 非平板維持不變

            var spineGfx = GetComponentInChildren<SkeletonGraphic>(true);
            if (spineGfx == null) return;

            // Worked examples: a 1280-wide screen gives 1280/1080 ≈ 1.185, and a 900-wide screen
            // gives max(1, 0.833) = 1. The Spine and the logo get the same factor.
            float scale = Mathf.Max(1f, Screen.width / DesignWidth);              // 等比放大倍率（由 1080 設計寬度換算）
            spineGfx.transform.localScale = new Vector3(scale, scale, 1f);
            if (_rectLogo != null)
                _rectLogo.localScale = new Vector3(scale, scale, 1f);
        }
        #endregion
    }
}
