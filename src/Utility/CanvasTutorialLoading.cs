/*
 * Runs the tutorial loading canvas from TutorialLoadingEvent notifications. A flag set by
 * SetLoadingTransition gates the nickname transition. The other event types show the game loading
 * spine, play the long tutorial transition, or start a delayed hide. ShowCanvas re-enables the tip
 * and bumps _hideGen, and Hide proceeds only if its captured generation is still current after its
 * delay, so any show in between cancels a pending hide. The long transition ends by starting
 * tutorial step 2, unless the login serial changed or the user logged out while it played. Showing
 * with the loop option and hiding also drive the looping loading canvas through CavLoadingEvent.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Utility.Event;
using Utility.Localization;
using Utility.Other;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 教學載入畫面 Canvas
    /// 負責處理教學模式的載入過渡動畫和背景遮罩效果
    /// </summary>
    public class CanvasTutorialLoading : BaseUIController, IEventListener<TutorialLoadingEvent>
    {
        #region 常數
        /// <summary>遊戲載入動畫節點名稱</summary>
        private const string NodeSpineLoadingGame = "spine_loadingGame";
        /// <summary>載入動畫節點名稱</summary>
        private const string NodeSpineLoading = "spine_loading";
        /// <summary>背景遮罩節點名稱</summary>
        private const string NodeImgBackGroundBlock = "img_backGroundBlock";
        /// <summary>背景節點名稱</summary>
        private const string NodeImgBackGround = "img_backGround";
        /// <summary>進度條節點名稱</summary>
        private const string NodeImgBar = "img_back";
        /// <summary>提示文字節點名稱</summary>
        private const string NodeTxtTip = "txt_Tip";
        /// <summary>昵稱背景開始動畫節點名稱</summary>
        private const string NodeSpineNickNameBgStart = "spine_NickNameBG_Start";
        /// <summary>昵稱背景結束動畫節點名稱</summary>
        private const string NodeSpineNickNameBgEnd = "spine_NickNameBG_End";
        /// <summary>教學載入動畫節點名稱</summary>
        private const string NodeSpineTutorialLoading = "spine_TutorialLoading";
        /// <summary>教學背景 A 節點名稱</summary>
        private const string NodeImgTutorialBgA = "Img_TutorialBgA";
        /// <summary>教學背景 B 節點名稱</summary>
        private const string NodeImgTutorialBgB = "Img_TutorialBgB";
        /// <summary>長時間提示節點名稱</summary>
        private const string NodeTxtLongTitle = "txt_LongTitle";
        /// <summary>載入畫面動畫名稱 - 開場</summary>
        private const string AnimLoadingScreen = "loading_screen";
        /// <summary>載入畫面動畫名稱 - 長時間</summary>
        private const string AnimLoadingScreenLongTime = "loading_screen_long_time";
        /// <summary>載入畫面動畫名稱 - 循環</summary>
        private const string AnimLoadingScreenLoop = "loading_screen_loop";
        /// <summary>長提示本地化 key</summary>
        private const string LocKeyLongTitle = "6063";
        /// <summary>提示本地化 key</summary>
        private const string LocKeyTip = "330";
        /// <summary>提示文字延遲顯示時間（秒）</summary>
        private const float LongTipDelay = 0.3f;
        /// <summary>長提示顯示時間（秒）</summary>
        private const float LongTipDuration = 3f;
        /// <summary>轉場動畫 → Spine 換圖的延遲時間（毫秒）</summary>
        private const int TransitionDelayMs = 500;
        /// <summary>昵稱背景結束動畫 → 轉場動畫載入的延遲時間（毫秒）</summary>
        private const int NickNameTransitionDelayMs = 300;
        /// <summary>長轉場動畫播完後，延遲再切成循環背景 Spine 的時間（毫秒）</summary>
        private const int DelayTutorialBgSwitchMs = 400;
        /// <summary>教學 Step2（梯子入場動態 Prop）的單步值</summary>
        private const int TutorialStep2 = 2;
        #endregion

        #region 私有欄位
        /// <summary>Canvas 元件</summary>
        private Canvas _canvas;
        /// <summary>載入動畫 Spine 元件</summary>
        private SkeletonGraphic _spineLoading;
        /// <summary>遊戲載入動畫 Spine 元件</summary>
        private SkeletonGraphic _spineLoadingGame;
        /// <summary>教學載入動畫 Spine 元件</summary>
        private SkeletonGraphic _spineTutorialLoading;
        /// <summary>是否開啟載入過渡動畫</summary>
        private bool _isOpenLoadingTransition;
        /// <summary>背景遮罩元素</summary>
        private GameObject _imgBackGroundBlock;
        /// <summary>背景元素</summary>
        private GameObject _imgBar;
        /// <summary>提示文字</summary>
        private Text _txtTip;
        /// <summary>昵稱背景開始動畫元素</summary>
        private GameObject _spineNickNameBgStart;
        /// <summary>昵稱背景結束動畫元素</summary>
        private GameObject _spineNickNameBgEnd;
        /// <summary>整張背景圖</summary>
        private GameObject _imgBackGround;
        /// <summary>教學背景 A（轉場期間顯示）</summary>
        private GameObject _imgTutorialBgA;
        /// <summary>教學背景 B（長轉場播完後顯示）</summary>
        private GameObject _imgTutorialBgB;
        /// <summary>長提示文字</summary>
        private GameObject _txtLongTitle;
        /// <summary>延遲隱藏的世代號：再次顯示時遞增，讓尚在等待的隱藏失效</summary>
        private int _hideGen;
        #endregion

        #region 事件處理
        /// <summary>
        /// 載入事件觸發時的回調函數
        /// </summary>
        /// <param name="events">教學載入事件參數</param>
        public void OnEventTrigger(TutorialLoadingEvent events)
        {
            switch (events.Type)
            {
                case TutorialLoadingEventType.SetLoadingTransition:
                    // This only stores the flag. A later ShowLoadingTransitionNickName event reads
                    // it, and the nickname animation's completion handler clears it again.
                    _isOpenLoadingTransition = events.OpenLoadingTransition;
                    break;

                case TutorialLoadingEventType.ShowLoadingTransitionNickName:
                    // Ignored unless SetLoadingTransition enabled the transition beforehand.
                    if (_isOpenLoadingTransition)
                        ShowLoadingTransitionNickNameAsync().Forget();
                    break;

                case TutorialLoadingEventType.ShowTutorialGameLoading:
                    // Also shows the loop canvas, then swaps the generic loading spine for the
                    // game loading spine.
                    ShowCanvasLoading(isLoop: true);
                    _spineLoading.gameObject.SetActive(false);
                    _spineLoadingGame.gameObject.SetActive(true);
                    break;

                case TutorialLoadingEventType.ShowTutorialTransition:
                    // ShowCanvas bumps the hide generation, so a pending hide cannot cut the long
                    // transition short.
                    ShowCanvas();
                    ShowTutorialLoading().Forget();
                    break;

                case TutorialLoadingEventType.HideCanvas:
                    // Starts the delayed hide without waiting for it.
                    Hide();
                    break;
            }
        }
        #endregion

        #region Canvas 載入控制方法

        /// <summary>
        /// 覆寫顯示 Canvas，先設定提示文字
        /// </summary>
        public override void ShowCanvas()
        {
            // An empty localized string leaves the previous tip text in place.
            string tip = MonoSingleton<LocalizationMGR>.Inst.GetLocalizedString(LocKeyTip);
            if (_txtTip != null && !string.IsNullOrEmpty(tip))
                _txtTip.text = tip;
            // Hide turns the tip off, so every show turns it back on.
            if (_txtTip != null)
                _txtTip.gameObject.SetActive(true);
            // Bumping the generation here invalidates any Hide still waiting, whichever show path
            // led to this call.
            _hideGen++;
            base.ShowCanvas();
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
            // Each node is looked up by name under this canvas. The chained GetComponent calls
            // require the node to exist.
            _spineNickNameBgStart = Utilities.Select(RootTransformCache, transform, NodeSpineNickNameBgStart);
            _spineNickNameBgEnd = Utilities.Select(RootTransformCache, transform, NodeSpineNickNameBgEnd);
            _spineLoadingGame = Utilities.Select(RootTransformCache, transform, NodeSpineLoadingGame).GetComponent<SkeletonGraphic>();
            _spineLoading = Utilities.Select(RootTransformCache, transform, NodeSpineLoading).GetComponent<SkeletonGraphic>();
            _imgBackGroundBlock = Utilities.Select(RootTransformCache, transform, NodeImgBackGroundBlock);
            _imgBackGround = Utilities.Select(RootTransformCache, transform, NodeImgBackGround);
            _imgBar = Utilities.Select(RootTransformCache, transform, NodeImgBar);
            _txtTip = Utilities.Select(RootTransformCache, transform, NodeTxtTip).GetComponent<Text>();
            _spineTutorialLoading = Utilities.Select(RootTransformCache, transform, NodeSpineTutorialLoading).GetComponent<SkeletonGraphic>();
            _imgTutorialBgA = Utilities.Select(RootTransformCache, transform, NodeImgTutorialBgA);
            _imgTutorialBgB = Utilities.Select(RootTransformCache, transform, NodeImgTutorialBgB);

            // The long title is the only node checked for null; it starts hidden until
            // ShowLongTip.
            _txtLongTitle = Utilities.Select(RootTransformCache, transform, NodeTxtLongTitle);
            if (_txtLongTitle != null)
                _txtLongTitle.SetActive(false);

            // 使用主攝影機作為世界攝影機
            _canvas.worldCamera = Camera.main;
        }

        /// <summary>
        /// 註冊事件監聽
        /// </summary>
        /// <returns>void</returns>
        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            // Pairs with UnregisterEvent. Without this subscription none of the event types reach
            // OnEventTrigger.
            EventMGR.Subscribe<TutorialLoadingEvent>(this);
        }

        /// <summary>
        /// 取消註冊事件監聽
        /// </summary>
        /// <returns>void</returns>
        protected override void UnregisterEvent()
        {
            base.UnregisterEvent();
            EventMGR.UnSubscribe<TutorialLoadingEvent>(this);
        }
        #endregion

        #region 私有輔助方法
        /// <summary>
        /// 呼叫 Canvas 基底類別的顯示方法，並依需求觸發循環載入事件
        /// </summary>
        /// <param name="isLoop">是否循環載入動畫</param>
        private void ShowCanvasLoading(bool isLoop = true)
        {
            // Goes through the overridden ShowCanvas, so the tip is refreshed and the hide
            // generation is bumped.
            ShowCanvas();

            if (isLoop)
            {
                // When isLoop is true, the looping loading canvas is shown alongside this one.
                CavLoadingEvent.Trigger(CavLoadingEventType.ShowLoop);
            }
        }

        /// <summary>
        /// 播放昵稱背景開始動畫，然後切換到轉場動畫
        /// </summary>
        /// <returns>非同步任務</returns>
        private async UniTaskVoid ShowLoadingTransitionNickNameAsync()
        {
            try
            {
                // 昵稱背景開始動畫入場，此時其他背景全部隱藏
                _imgBackGround.SetActive(false);
                // Everything except the nickname start visual and the generic loading spine is
                // hidden, because that spine plays loading_screen over the nickname background.
                _imgBackGroundBlock.SetActive(false);
                _spineLoadingGame.gameObject.SetActive(false);
                _spineNickNameBgStart.SetActive(true);
                _spineLoading.gameObject.SetActive(true);
                _imgBar.SetActive(false);

                // 顯示遊戲畫面
                ShowCanvasLoading(isLoop: false);
                // Tutorial background music plus the transition sound effect. ShowTutorialLoading
                // plays the same pair.
                SoundEvent.Trigger(SoundEventType.OnPlayBGM, SceneType.Tutorial, SoundStateType.None);
                SoundEvent.Trigger(SoundEventType.OnPlaySe, SceneType.None, SoundStateType.NotifySe, "loading_transition");

                // Step 1：播 loading_screen（昵稱背景收起 + 背景 A）
                _spineLoading.Initialize(true);
                // Track 0 with looping off, so Complete fires once, when loading_screen ends.
                var nickNameEntry = _spineLoading.AnimationState.SetAnimation(0, AnimLoadingScreen, false);
                // The delegate is declared as null first so the lambda can refer to itself and
                // unsubscribe after it runs once.
                AnimationState.TrackEntryDelegate onNickNameComplete = null;
                onNickNameComplete = _ =>
                {
                    // On completion, both tutorial backgrounds and both nickname visuals are
                    // hidden and the flag is reset. The next ShowLoadingTransitionNickName
                    // therefore does nothing until SetLoadingTransition enables it again.
                    _imgTutorialBgA.SetActive(false);
                    _imgTutorialBgB.SetActive(false);

                    _isOpenLoadingTransition = false;
                    _spineNickNameBgStart.SetActive(false);
                    _spineNickNameBgEnd.SetActive(false);
                    nickNameEntry.Complete -= onNickNameComplete;
                };
                nickNameEntry.Complete += onNickNameComplete;

                // The end visual appears 300 ms after loading_screen starts, however long that
                // animation runs. Destroying the object cancels the wait, and the end visual is
                // then never shown.
                await UniTask.Delay(NickNameTransitionDelayMs, cancellationToken: this.GetCancellationTokenOnDestroy());

                // 昵稱背景結束入場
                _spineNickNameBgEnd.SetActive(true);
            }
            catch (System.OperationCanceledException)
            {
                // 預期中的取消
            }
            catch (System.Exception ex)
            {
                // Logged and swallowed, since nothing awaits this UniTaskVoid.
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Called by name through Invoke in ShowLongTip, so the method name must keep matching that
        /// string.
        /// </summary>
        private void CloseLongTip()
        {
            if (_txtLongTitle != null)
                _txtLongTitle.SetActive(false);
        }

        private void ShowLongTip()
        {
            var txtLongTitle = _txtLongTitle.GetComponent<Text>();
            if (txtLongTitle != null)
            {
                // An empty localized string keeps whatever text the node already has.
                var loc = MonoSingleton<LocalizationMGR>.Inst;
                string text = loc.GetLocalizedString(LocKeyLongTitle);
                if (!string.IsNullOrEmpty(text))
                    txtLongTitle.text = text;
            }

            _txtLongTitle.SetActive(true);
            // Scheduled by name after LongTipDuration (3 s). The long animation's Complete handler
            // may hide the tip earlier.
            Invoke("CloseLongTip", LongTipDuration);
        }

        /// <summary>
        /// 播放長時間轉場動畫
        /// </summary>
        /// <returns>非同步任務</returns>
        private async UniTaskVoid ShowTutorialLoading()
        {
            try
            {
                // 設置教學背景 A（轉場期間顯示）
                _imgBar.SetActive(false);
                // Background A shows while the transition starts. After DelayTutorialBgSwitchMs it
                // is swapped for B.
                _imgTutorialBgA.SetActive(true);
                _imgTutorialBgB.SetActive(false);

                _spineLoading.gameObject.SetActive(false);
                // The generic loading spine gives way to the dedicated tutorial transition spine.
                _spineTutorialLoading.gameObject.SetActive(true);

                SoundEvent.Trigger(SoundEventType.OnPlayBGM, SceneType.Tutorial, SoundStateType.None);
                SoundEvent.Trigger(SoundEventType.OnPlaySe, SceneType.None, SoundStateType.NotifySe, "loading_transition");

                // Reinitializes the skeleton before the long animation is set, so playback starts
                // from a fresh state.
                _spineTutorialLoading.Initialize(true);

                // The flag is set before the animation is queued, while the transition plays.
                Singleton<TutorialData>.Inst.IsShowTutorialLoading = true;

                // 長轉場文案跟著動畫同步出現
                Invoke("ShowLongTip", LongTipDelay);

                // 登入世代號：長轉場播完時若已換世代或已登出 → 不開 Step2
                int loginAttempt = Singleton<CacheData>.Inst.LoginAttemptSerial;

                // 轉場動畫播放完成後處理
                _spineTutorialLoading.AnimationState
                    .SetAnimation(0, AnimLoadingScreenLongTime, false)
                    .Complete += _ =>
                    {
                        // Runs once loading_screen_long_time finishes. It hides the long tip,
                        // clears the tracks and hides the spine before deciding on step 2.
                        if (_txtLongTitle != null)
                            _txtLongTitle.SetActive(false);
                        _spineTutorialLoading.AnimationState.ClearTracks();
                        _spineTutorialLoading.gameObject.SetActive(false);

                        // The serial captured at start is compared with the current one. For
                        // example, if it started at 7 and a relogin raised it to 8, step 2 is
                        // skipped and logged. The same happens if IsLogOut is set.
                        if (loginAttempt != Singleton<CacheData>.Inst.LoginAttemptSerial ||
                            Singleton<CacheData>.Inst.IsLogOut)
                        {
                            Singleton<EditLog>.Inst.Log($"[Tutorial] 長轉場播完時已登出（序號 {loginAttempt}→{Singleton<CacheData>.Inst.LoginAttemptSerial}）→ 不開教學 Step2");
                            return;
                        }

                        // Otherwise the tutorial is switched on at step 2, and the step-2 event
                        // starts that part.
                        Singleton<TutorialData>.Inst.IsTutorial = true; // 開始教學
                        Singleton<TutorialData>.Inst.TutorialStep = TutorialStep2;
                        TutorialPart2Event.Trigger(TutorialPart2Type.StartTutorialStep2);
                    };

                // 延遲再切成教學背景 B
                await UniTask.Delay(DelayTutorialBgSwitchMs, cancellationToken: this.GetCancellationTokenOnDestroy());

                // Runs 400 ms after the start, independent of the animation's completion.
                // Destroying the object cancels the swap.
                _imgTutorialBgB.SetActive(true);
                _imgTutorialBgA.SetActive(false);
            }
            catch (System.OperationCanceledException)
            {
                // 預期中的取消
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// 隱藏載入畫面
        /// </summary>
        /// <returns>非同步任務</returns>
        private async Task Hide()
        {
            // Same generation scheme as the launch canvas. If Hide takes 3 and a ShowCanvas during
            // the 300 ms wait makes it 4, the hide is skipped.
            var gen = ++_hideGen;
            // Waits NickNameTransitionDelayMs (300 ms). Destruction cancels the wait, so nothing
            // below runs.
            await UniTask.Delay(NickNameTransitionDelayMs, cancellationToken: this.GetCancellationTokenOnDestroy());
            // A show during the delay keeps the canvas shown.
            if (gen != _hideGen) return;
            // Hides this canvas and the loop canvas. It then hides the tip, which ShowCanvas turns
            // back on, and the game loading spine.
            this.HideCanvas();
            CavLoadingEvent.Trigger(CavLoadingEventType.HideLoop);
            _txtTip.gameObject.SetActive(false);
            _spineLoadingGame.gameObject.SetActive(false);
        }
        #endregion
    }
}
