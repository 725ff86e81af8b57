// Stand-in for the UniTask package (Cysharp.Threading.Tasks): the UniTask factory (Delay, Yield, NextFrame,
// DelayFrame, WaitUntil, SwitchToMainThread, WhenAll ...) counting frames and game time on the engine's
// player loop (EngineHost.Update), and the shared per-frame runner the other package stand-ins use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public readonly partial struct UniTask
    {
        public static readonly UniTask CompletedTask = default;

        public static UniTask<T> FromResult<T>(T value) => new UniTask<T>(value);
        public static UniTask FromException(Exception ex) => new UniTask(Task.FromException(ex));
        public static UniTask FromCanceled(CancellationToken ct = default) => new UniTask(Task.FromCanceled(ct.IsCancellationRequested ? ct : new CancellationToken(true)));
        public static UniTask Create(Func<UniTask> factory) => factory();
        public static UniTask<T> Create<T>(Func<UniTask<T>> factory) => factory();
        public static UniTask Never(CancellationToken ct) => WaitUntil(() => false, PlayerLoopTiming.Update, ct);
        public static UniTask<T> Never<T>(CancellationToken ct) => new UniTask<T>(Never(ct).AsTask().ContinueWith(_ => default(T), ct));

        public static UniTask Yield(PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => DelayFrame(1, timing, cancellationToken);
        public static UniTask Yield(CancellationToken cancellationToken) => DelayFrame(1, PlayerLoopTiming.Update, cancellationToken);
        public static UniTask NextFrame(PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => DelayFrame(1, timing, cancellationToken);
        public static UniTask NextFrame(CancellationToken cancellationToken) => DelayFrame(1, PlayerLoopTiming.Update, cancellationToken);

        /// <summary>在之後第 n 個 frame 繼續（n 小於 1 視為 1）。</summary>
        public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            // Negative counts are clamped here; UniTask throws ArgumentOutOfRangeException for
            // them. The timing argument is ignored throughout this stub: every wait is checked on
            // EngineHost.Update.
            int target = Time.frameCount + Math.Max(1, delayFrameCount);
            return Run(cancellationToken, () => Time.frameCount >= target);
        }

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default, bool cancelImmediately = false)
            => Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale ? DelayType.UnscaledDeltaTime : DelayType.DeltaTime, delayTiming, cancellationToken);
        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default, bool cancelImmediately = false)
            => Delay(delayTimeSpan, ignoreTimeScale ? DelayType.UnscaledDeltaTime : DelayType.DeltaTime, delayTiming, cancellationToken);
        public static UniTask Delay(int millisecondsDelay, DelayType delayType, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default, bool cancelImmediately = false)
            => Delay(TimeSpan.FromMilliseconds(millisecondsDelay), delayType, delayTiming, cancellationToken);

        /// <summary>以遊戲時間計時：DeltaTime 受 timeScale 影響，UnscaledDeltaTime 不受，Realtime 看 realtimeSinceStartup。</summary>
        public static UniTask Delay(TimeSpan delayTimeSpan, DelayType delayType, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default, bool cancelImmediately = false)
        {
            // A negative delay completes after one frame here; UniTask throws
            // ArgumentOutOfRangeException for it.
            float delay = (float)delayTimeSpan.TotalSeconds, elapsed = 0f;
            int startFrame = Time.frameCount;
            float startReal = Time.realtimeSinceStartup;
            return Run(cancellationToken, () =>
            {
                // 與 UniTask 相同：登記的那個 frame 不計時。
                if (Time.frameCount == startFrame) return false;
                if (delayType == DelayType.Realtime) return Time.realtimeSinceStartup - startReal >= delay;
                elapsed += delayType == DelayType.DeltaTime ? Time.deltaTime : Time.unscaledDeltaTime;
                return elapsed >= delay;
            });
        }

        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default, bool cancelImmediately = false)
        {
            if (predicate()) return CompletedTask;
            return Run(cancellationToken, predicate);
        }

        public static UniTask WaitWhile(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default, bool cancelImmediately = false)
            => WaitUntil(() => !predicate(), timing, cancellationToken);

        public static SwitchToMainThreadAwaitable SwitchToMainThread(CancellationToken cancellationToken = default) => default;
        public static SwitchToMainThreadAwaitable SwitchToMainThread(PlayerLoopTiming timing, CancellationToken cancellationToken = default) => default;

        public static UniTask WhenAll(params UniTask[] tasks) => new UniTask(Task.WhenAll(tasks.Select(t => t.AsTask())));
        public static UniTask WhenAll(IEnumerable<UniTask> tasks) => new UniTask(Task.WhenAll(tasks.Select(t => t.AsTask())));
        public static UniTask<T[]> WhenAll<T>(params UniTask<T>[] tasks) => new UniTask<T[]>(Task.WhenAll(tasks.Select(t => t.AsTask())));
        public static UniTask<T[]> WhenAll<T>(IEnumerable<UniTask<T>> tasks) => new UniTask<T[]>(Task.WhenAll(tasks.Select(t => t.AsTask())));

        public static UniTask<int> WhenAny(params UniTask[] tasks)
        {
            var all = tasks.Select(t => t.AsTask()).ToArray();
            return new UniTask<int>(Task.WhenAny(all).ContinueWith(t => { t.Result.GetAwaiter().GetResult(); return Array.IndexOf(all, t.Result); },
                TaskContinuationOptions.ExecuteSynchronously));
        }

        /// <summary>每個 frame 在 EngineHost.Update 上檢查 done，成立時完成；取消時以取消結束。</summary>
        static UniTask Run(CancellationToken ct, Func<bool> done)
        {
            if (ct.IsCancellationRequested) return FromCanceled(ct);
            var tcs = new TaskCompletionSource<bool>();
            PlayerLoopRunner.Add(() =>
            {
                if (tcs.Task.IsCompleted) return true;
                // Cancellation is noticed only at the next frame's check, even when
                // cancelImmediately is passed, because that argument is ignored.
                if (ct.IsCancellationRequested) return tcs.TrySetCanceled(ct) || true;
                if (!done()) return false;
                tcs.TrySetResult(true);
                return true;
            });
            // Because it is backed by a Task, this can be awaited more than once; a real UniTask
            // may be awaited only once.
            return new UniTask(tcs.Task);
        }
    }

    /// <summary>已在主執行緒時立即繼續，否則送到 EngineHost.MainThreadContext。</summary>
    public readonly struct SwitchToMainThreadAwaitable : ICriticalNotifyCompletion
    {
        public SwitchToMainThreadAwaitable GetAwaiter() => this;
        public bool IsCompleted => EngineHost.IsMainThread;
        public void GetResult() { }
        public void OnCompleted(Action continuation) => EngineHost.MainThreadContext.Post(_ => continuation(), null);
        public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
    }

    /// <summary>
    /// 每個 frame 由 EngineHost.Update 呼叫一次登記的工作，回傳 true 的工作移除。
    /// UniTask、DOTween、Spine、Addressables 的替身共用。
    /// </summary>
    internal static class PlayerLoopRunner
    {
        static readonly List<Func<bool>> items = new List<Func<bool>>();
        static bool hooked;

        public static void Add(Func<bool> step)
        {
            lock (items)
            {
                if (!hooked)
                {
                    hooked = true;
                    EngineHost.Update += Run;
                }
                items.Add(step);
            }
        }

        static void Run()
        {
            Func<bool>[] now;
            lock (items) now = items.ToArray();
            HashSet<Func<bool>> done = null;
            foreach (var step in now)
            {
                bool finished;
                try { finished = step(); }
                catch (Exception e) { Debug.LogException(e); finished = true; }
                if (finished) (done ??= new HashSet<Func<bool>>()).Add(step);
            }
            if (done != null) lock (items) items.RemoveAll(done.Contains);
        }
    }
}
