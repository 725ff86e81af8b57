/*
 * Drives the login/connection loading bar and its percentage text entirely through events.
 * AuthLoadingEvent shows or hides the canvas and can update the fill and the label separately.
 * CavLoadingEvent only tops up a visible bar to 100%. InitializeUI must run before any event
 * arrives, because every handler writes through the cached image and text references.
 * InitializeData then leaves the bar empty and the canvas hidden.
 */
using UnityEngine.UI;
using Utility.Event;
using Utility.Localization;
using Utility.Other;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 登入/連線載入畫面：進度條與百分比文字（LoadingService 逐幀更新），LoadingFinish 時補滿 100%。
    /// </summary>
    public class CanvasAuthLoading : BaseUIController, IEventListener<AuthLoadingEvent>, IEventListener<CavLoadingEvent>
    {
        private Image _imgValue;
        private Text _txtValue;
        private Text _txtTip;

        /// <summary>
        /// Each event type touches only its own piece: SetProgressbar changes just the fill and
        /// SetLoadingSize just the label, so a sender may update them independently. ShowCanvas
        /// sets both plus a localized tip.
        /// </summary>
        public void OnEventTrigger(AuthLoadingEvent events)
        {
            switch (events.Type)
            {
                case AuthLoadingEventType.ShowCanvas:
                    ShowCanvas();
                    _txtTip.text = MonoSingleton<LocalizationMGR>.Inst.GetLocalizedString("330");
                    SetProgressbar(events.DownloadPercentage);
                    // The 0–1 fraction is scaled to a percentage with two decimals in the
                    // invariant culture. For example, 0.5 becomes "50.00" with a dot separator
                    // whatever the device locale, and the label then reads "50.00%".
                    SetLoadingSize((events.DownloadPercentage * 100f).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
                    if (events.IsPlayingAudio)
                        SoundEvent.Trigger(SoundEventType.OnPlayBGM, SceneType.Loading, SoundStateType.None);
                    break;
                case AuthLoadingEventType.HideCanvas:
                    HideCanvas();
                    break;
                case AuthLoadingEventType.SetProgressbar:
                    SetProgressbar(events.DownloadPercentage);
                    break;
                case AuthLoadingEventType.SetLoadingSize:
                    SetLoadingSize(events.DownloadSize);
                    break;
            }
        }

        public void OnEventTrigger(CavLoadingEvent events)
        {
            // 進度跑完：補滿 100%（畫面由登入流程關閉）
            if (events.Type != CavLoadingEventType.LoadingFinish || !IsShow) return;
            SetProgressbar(1f);
            SetLoadingSize("100.00");
        }

        /// <summary>
        /// 設置進度（0.0-1.0）
        /// </summary>
        public void SetProgressbar(float val)
        {
            _imgValue.fillAmount = val;
        }

        /// <summary>
        /// 設置進度文字，例如 ("50.00", "%") → "50.00%"
        /// </summary>
        public void SetLoadingSize(string size, string type = "%")
        {
            _txtValue.text = $"{size}{type}";
        }

        protected override void InitializeUI()
        {
            base.InitializeUI();
            _imgValue = Utilities.Select(RootTransformCache, transform, "img_value").GetComponent<Image>();
            _txtValue = Utilities.Select(RootTransformCache, transform, "txt_value").GetComponent<Text>();
            _txtTip = Utilities.Select(RootTransformCache, transform, "txt_Tip").GetComponent<Text>();
        }

        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            EventMGR.Subscribe<AuthLoadingEvent>(this);
            EventMGR.Subscribe<CavLoadingEvent>(this);
        }

        protected override void UnregisterEvent()
        {
            base.UnregisterEvent();
            EventMGR.UnSubscribe<AuthLoadingEvent>(this);
            EventMGR.UnSubscribe<CavLoadingEvent>(this);
        }

        protected override void InitializeData()
        {
            base.InitializeData();
            // The bar starts empty; the next ShowCanvas event overwrites it with the percentage it
            // carries.
            _imgValue.fillAmount = 0f;
            HideCanvas();
        }
    }
}
