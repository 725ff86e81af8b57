/*
 * Drives the launch loading canvas from LaunchLoadingEvent notifications. Once RegisterEvent has
 * subscribed it, OnEventTrigger routes each event type to one of several actions: showing the
 * canvas, revealing the download tip, updating the fill bar or size text, or starting a delayed
 * hide. InitializeUI must run first, because it resolves every named child node into the fields
 * the handlers use. Showing and hiding share _hideGen: Hide captures a new generation, waits
 * TransitionDelayMs, and hides only if no show bumped the counter in the meantime. Showing also
 * raises CavLoadingEvent.ShowLoop, so the looping loading canvas appears alongside this one.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Utility.Event;
using Utility.Localization;
using Utility.Other;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 啟動載入畫面 Canvas
    /// 負責處理遊戲啟動時的載入畫面，包括進度條、提示文字和版本號顯示
    /// </summary>
    public class CanvasLaunchLoading : BaseUIController, IEventListener<LaunchLoadingEvent>
    {
        #region 常數
        /// <summary>進度條節點名稱</summary>
        private const string NodeImgValue = "img_value";
        /// <summary>進度文字節點名稱</summary>
        private const string NodeTxtValue = "txt_value";
        /// <summary>載入圖標節點名稱</summary>
        private const string NodeImgBar = "img_back";
        /// <summary>提示文字節點名稱</summary>
        private const string NodeTxtTip = "txt_Tip";
        /// <summary>版本號節點名稱</summary>
        private const string NodeTxtVersion = "txt_Version";
        /// <summary>版本號背景節點名稱</summary>
        private const string NodeTxtVersionBack = "txt_Version_back";
        /// <summary>載入結束 → 隱藏 Canvas 的延遲時間（毫秒）</summary>
        private const int TransitionDelayMs = 500;
        #endregion

        #region 私有欄位
        /// <summary>Canvas 元件</summary>
        private Canvas _canvas;
        /// <summary>載入進度條 Image 元件</summary>
        private Image _imgLoadingProgressBar;
        /// <summary>進度百分比文字</summary>
        private Text _txtValue;
        /// <summary>載入圖標對象</summary>
        private GameObject _imgBar;
        /// <summary>提示文字元件</summary>
        private Text _txtTip;
        /// <summary>版本號文字元件</summary>
        private Text _txtVersion;
        /// <summary>版本號背景文字元件</summary>
        private Text _txtVersionBack;
        /// <summary>延遲隱藏的世代號：再次顯示時遞增，讓尚在等待的隱藏失效</summary>
        private int _hideGen;
        #endregion

        #region 事件處理
        /// <summary>
        /// 載入事件觸發時的回調函數
        /// </summary>
        /// <param name="events">啟動載入事件參數</param>
        public void OnEventTrigger(LaunchLoadingEvent events)
        {
            switch (events.Type)
            {
                case LaunchLoadingEventType.ShowCanvas:
                    ShowCanvasLoading();
                    // The loading bar object stays hidden after a show until a DownloadTip or
                    // SetProgressbar event turns it back on.
                    _imgBar.SetActive(false);
                    if (events.IsPlayingAudio)
                        SoundEvent.Trigger(SoundEventType.OnPlayBGM, SceneType.Loading, SoundStateType.None);
                    break;

                case LaunchLoadingEventType.DownloadTip:
                    _imgBar.SetActive(true);
                    // Replaces the default tip that ShowCanvasLoading set. The tip object itself
                    // is switched on here because Hide switches it off.
                    SetTipText(TipDownload);
                    _txtTip.gameObject.SetActive(true);
                    break;

                case LaunchLoadingEventType.HideCanvas:
                    // Fire-and-forget. The canvas actually hides TransitionDelayMs later, unless a
                    // ShowCanvas event arrives first and supersedes this hide.
                    Hide().Forget();
                    break;

                case LaunchLoadingEventType.SetProgressbar:
                    // DownloadPercentage is passed on unchanged and used as the Image fill amount.
                    SetProgressbar(events.DownloadPercentage);
                    break;

                case LaunchLoadingEventType.SetLoadingSize:
                    SetLoadingSize(events.DownloadSize);
                    break;
            }
        }
        #endregion

        #region Canvas 載入控制方法

        /// <summary>
        /// 隱藏畫面
        /// </summary>
        public override void HideCanvas()
        {
            base.HideCanvas();
        }
        #endregion

        #region 進度條控制方法

        /// <summary>
        /// 設置載入進度條的進度
        /// </summary>
        /// <param name="progress">進度值（0.0-1.0）</param>
        /// <returns>void</returns>
        public void SetProgressbar(float progress)
        {
            // Every progress update re-shows the bar object in case a ShowCanvas hid it, and
            // rechecks the version label in case it changed since the show.
            _imgBar.SetActive(true);
            _imgLoadingProgressBar.fillAmount = progress;
            RefreshVersionText();
        }

        /// <summary>
        /// 設置下載大小顯示文字
        /// </summary>
        /// <param name="size">下載大小字串</param>
        /// <param name="type">單位類型（預設為"%"）</param>
        /// <returns>void</returns>
        public void SetLoadingSize(string size, string type = "%")
        {
            // Parses with the invariant culture so a dot decimal reads the same in every locale.
            // Values above 100 are capped for display, e.g. "101.3" becomes "100.00%". Unparsable
            // text passes through as is, and null yields just "%".
            if (float.TryParse(size, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float percent) && percent > 100f)
            {
                size = "100.00";
            }
            _txtValue.text = $"{size}{type}";
        }
        #endregion

        #region 生命週期方法

        /// <summary>
        /// 初始化 UI 元素和設定
        /// 負責初始化所有 UI 元素並設定預設狀態
        /// </summary>
        /// <returns>void</returns>
        protected override void InitializeUI()
        {
            base.InitializeUI();
            _canvas = GetComponent<Canvas>();
            // Every named node must exist under this canvas, because the chained GetComponent
            // calls use the lookup result directly.
            _imgLoadingProgressBar = Utilities.Select(RootTransformCache, transform, NodeImgValue).GetComponent<Image>();
            _txtValue = Utilities.Select(RootTransformCache, transform, NodeTxtValue).GetComponent<Text>();

            _imgBar = Utilities.Select(RootTransformCache, transform, NodeImgBar);
            _txtTip = Utilities.Select(RootTransformCache, transform, NodeTxtTip).GetComponent<Text>();
            _txtVersion = Utilities.Select(RootTransformCache, transform, NodeTxtVersion).GetComponent<Text>();
            _txtVersionBack = Utilities.Select(RootTransformCache, transform, NodeTxtVersionBack).GetComponent<Text>();

            // 使用主攝影機作為世界攝影機
            _canvas.worldCamera = Camera.main;

            // Starts from an empty bar, so a show before any progress event displays 0.
            _imgLoadingProgressBar.fillAmount = 0;


        }

        /// <summary>
        /// 註冊事件監聽
        /// </summary>
        /// <returns>void</returns>
        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            // Pairs with UnregisterEvent. Without this subscription OnEventTrigger never runs.
            EventMGR.Subscribe<LaunchLoadingEvent>(this);
        }

        /// <summary>
        /// 取消註冊事件監聽
        /// </summary>
        /// <returns>void</returns>
        protected override void UnregisterEvent()
        {
            base.UnregisterEvent();
            EventMGR.UnSubscribe<LaunchLoadingEvent>(this);
        }
        #endregion

        #region 私有輔助方法
        /// <summary>
        /// 設置提示文字和字體大小
        /// </summary>
        private void SetTipText(string content)
        {
            if (_txtTip == null) return;
            _txtTip.text = content;
            // The English image suffix gets the smaller 22 font size; every other language gets
            // 30.
            _txtTip.fontSize = MonoSingleton<LocalizationMGR>.Inst.CurrentImageSuffix == "_en" ? 22 : 30;
        }

        /// <summary>
        /// Both tip strings are looked up on each access, so they follow the current language.
        /// </summary>
        private static string TipDownload => MonoSingleton<LocalizationMGR>.Inst.GetLocalizedString("7054");
        private static string TipDefault => MonoSingleton<LocalizationMGR>.Inst.GetLocalizedString("330");

        private void ShowCanvasLoading()
        {
            // Incrementing before showing invalidates any Hide whose delay is still running.
            _hideGen++;
            ShowCanvas();
            SetTipText(TipDefault);
            RefreshVersionText();
            // Also brings up the looping loading canvas through CavLoadingEvent.
            CavLoadingEvent.Trigger(CavLoadingEventType.ShowLoop);
        }

        private void RefreshVersionText()
        {
            string versionText = Singleton<StaticData>.Inst.VersionLabelText;
            // Skips the write when the text is unchanged. The label and its back copy are always
            // set together, so they stay identical.
            if (_txtVersion.text == versionText)
            {
                return;
            }
            _txtVersion.text = versionText;
            _txtVersionBack.text = versionText;
        }

        /// <summary>
        /// 延遲後非同步隱藏畫面
        /// </summary>
        /// <returns>非同步任務</returns>
        private async UniTaskVoid Hide()
        {
            // The pre-increment makes this hide the newest generation. For example, Hide takes 5;
            // a ShowCanvasLoading during the delay raises the counter to 6; 5 != 6, so this hide
            // is dropped.
            var gen = ++_hideGen;
            try
            {
                // Cancellation of this token ends the wait and lands in the
                // OperationCanceledException branch, which ignores it.
                await UniTask.Delay(TransitionDelayMs, cancellationToken: SafeGetDestroyToken());
                // A ShowCanvas during the delay keeps the canvas shown.
                if (gen != _hideGen) return;

                HideCanvas();
                // Turning the tip off here is why DownloadTip has to switch it on again.
                _txtTip.gameObject.SetActive(false);
            }
            catch (OperationCanceledException)
            {
                // 預期中的取消
            }
            catch (Exception ex)
            {
                // Other failures are logged rather than rethrown, since a UniTaskVoid has no
                // caller awaiting it.
                Debug.LogException(ex);
            }
        }
        #endregion
    }
}
