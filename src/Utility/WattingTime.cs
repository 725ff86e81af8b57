/*
 * Shows a waiting overlay in response to WaitingEvent notifications, which arrive only while
 * subscribed through RegisterEvent. A start event shows the canvas and, unless IsCloseDelay is
 * set, starts a 15-second timer. If that timer runs out, a timeout message box appears and the
 * overlay hides. An end event cancels the timer and hides the overlay after 200 ms. The shared
 * token source keeps at most one timeout pending, and the _closeGen counter lets a later start or
 * end void an earlier pending close.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using Utility.Event;
using Utility.Localization;

namespace Utility
{
    /// <summary>
    /// 準備等待UI
    /// </summary>
    public class CanvasWatting : BaseUIController,
        IEventListener<WaitingEvent>
    {
        private CancellationTokenSource _cts;
        /// <summary>
        /// Bumped by each start and each close request. A pending close hides the canvas only if
        /// the counter has not changed while it waited.
        /// </summary>
        private int _closeGen;
        private const int TimeoutDelayMs = 15000;
        private const int CloseTimeDelayMs = 200;
        private const string LocalizationKeyTimeout = "772";


        /// <summary>
        /// 等待事件
        /// </summary>
        public void OnEventTrigger(WaitingEvent events)
        {
            switch (events.Type)
            {
                case WaitingEventType.StartWaiting:
                    // Example: an end at t=0 schedules a close holding gen 1, and a start at 100
                    // ms raises the counter to 2. The close at 200 ms then sees a mismatch, so the
                    // overlay stays visible.
                    _closeGen++;
                    ShowCanvas();
                    // When IsCloseDelay is set, no new timer starts, and a timer left over from an
                    // earlier start keeps running.
                    if (!events.IsCloseDelay)
                    {
                        DelayTime().Forget();
                    }
                    break;

                case WaitingEventType.EndWaiting:
                    DelayClose().Forget();
                    break;
            }
        }

        /// <summary>
        /// 初始化UI
        /// </summary>
        protected override void InitializeUI()
        {
            base.InitializeUI();
        }

        /// <summary>
        /// 註冊事件
        /// </summary>
        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            EventMGR.Subscribe<WaitingEvent>(this);
        }

        /// <summary>
        /// 取消註冊事件
        /// </summary>
        protected override void UnregisterEvent()
        {
            base.UnregisterEvent();
            EventMGR.UnSubscribe<WaitingEvent>(this);
        }

        /// <summary>
        /// 初始化資料
        /// </summary>
        protected override void InitializeData()
        {
            base.InitializeData();
            HideCanvas();
        }

        /// <summary>
        /// 15秒後跳一個窗告訴玩家沒有連上遊戲請檢查網路狀況
        /// </summary>
        private async UniTaskVoid DelayTime()
        {
            // Restarting cancels any earlier timer, so repeated starts measure 15 seconds from the
            // latest one.
            if (_cts != null)
            {
                _cts.Cancel();
                _cts.Dispose();
                _cts = null;
            }
            _cts = new CancellationTokenSource();
            try
            {
                await UniTask.Delay(TimeoutDelayMs, false, PlayerLoopTiming.Update, _cts.Token);
                // The message box is not awaited, so the overlay hides immediately while the box
                // is on screen.
                WattingTimeOut().Forget();
                HideCanvas();
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// 延遲關閉預準備介面
        /// </summary>
        private async UniTaskVoid DelayClose()
        {
            // Ending cancels the pending timeout, so no timeout box appears after a normal finish.
            if (_cts != null)
            {
                _cts.Cancel();
                _cts.Dispose();
                _cts = null;
            }
            var gen = ++_closeGen;
            try
            {
                // This delay takes no token. Stale closes are filtered out by the generation check
                // instead.
                await UniTask.Delay(CloseTimeDelayMs, false, PlayerLoopTiming.Update);
                if (gen != _closeGen)
                {
                    return;
                }
                HideCanvas();
            }
            catch (OperationCanceledException)
            {
            }
        }


        /// <summary>
        /// 跳一個確認視窗告訴玩家
        /// </summary>
        private async UniTask WattingTimeOut()
        {
            var msg = Singleton.MonoSingleton<LocalizationMGR>.Inst.GetLocalizedString(LocalizationKeyTimeout);
            // The box's result is awaited but not used.
            await Singleton.MonoSingleton<BaseServiceLocator>.Inst
                .GetService<CanvasMessageBox>()
                .ShowOKWindowResult("", msg, false);
        }
    }

    /// <summary>
    /// 等待事件 (出現到消失)
    /// </summary>
    public struct WaitingEvent
    {
        public WaitingEventType Type;
        public bool IsCloseDelay;

        /// <summary>
        /// One static instance is reused for every trigger. Its fields are overwritten on each call
        /// before it is sent.
        /// </summary>
        private static WaitingEvent _event;

        public static void Trigger(WaitingEventType type, bool isCloseDelay = false)
        {
            _event.Type = type;
            _event.IsCloseDelay = isCloseDelay;

            EventMGR.SendNotify(_event);
        }
    }
}
