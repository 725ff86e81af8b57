// Stand-in for the UniTask package (Cysharp.Threading.Tasks): UniTask, UniTask<T>, UniTaskVoid and their
// async method builders, kept over System.Threading.Tasks.Task. `await` captures the engine's
// EngineHost.MainThreadContext, so continuations run on the player loop's thread.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks.CompilerServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum UniTaskStatus { Pending, Succeeded, Faulted, Canceled }

    public enum PlayerLoopTiming
    {
        Initialization, LastInitialization, EarlyUpdate, LastEarlyUpdate, FixedUpdate, LastFixedUpdate,
        PreUpdate, LastPreUpdate, Update, LastUpdate, PreLateUpdate, LastPreLateUpdate,
        PostLateUpdate, LastPostLateUpdate, TimeUpdate, LastTimeUpdate
    }

    public enum DelayType { DeltaTime, UnscaledDeltaTime, Realtime }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly partial struct UniTask
    {
        internal readonly Task task;

        public UniTask(Task task) { this.task = task; }

        public UniTaskStatus Status => ToStatus(task);

        /// <summary>
        /// Because this UniTask wraps a Task, it can be awaited any number of times here, while a
        /// real UniTask may be awaited only once and a second await can throw.
        /// </summary>
        public Awaiter GetAwaiter() => new Awaiter(task ?? Task.CompletedTask);

        public Task AsTask() => task ?? Task.CompletedTask;

        /// <summary>true 表示被取消（不拋 OperationCanceledException）。</summary>
        public UniTask<bool> SuppressCancellationThrow()
        {
            return new UniTask<bool>(AsTask().ContinueWith(t =>
            {
                if (t.IsCanceled) return true;
                t.GetAwaiter().GetResult();
                return false;
            }, TaskContinuationOptions.ExecuteSynchronously));
        }

        public UniTask AttachExternalCancellation(CancellationToken cancellationToken)
        {
            if (!cancellationToken.CanBeCanceled) return this;
            return new UniTask(AsTask().WaitAsync(cancellationToken));
        }

        public void Forget() => UniTaskExtensions.Forget(this);

        internal static UniTaskStatus ToStatus(Task t)
        {
            if (t == null || t.IsCompletedSuccessfully) return UniTaskStatus.Succeeded;
            if (t.IsCanceled) return UniTaskStatus.Canceled;
            return t.IsFaulted ? UniTaskStatus.Faulted : UniTaskStatus.Pending;
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly TaskAwaiter awaiter;
            public Awaiter(Task task) { awaiter = task.GetAwaiter(); }
            public bool IsCompleted => awaiter.IsCompleted;
            public void GetResult() => awaiter.GetResult();
            public void OnCompleted(Action continuation) => awaiter.OnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => awaiter.UnsafeOnCompleted(continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        internal readonly Task<T> task;

        public UniTask(Task<T> task) { this.task = task; }
        public UniTask(T result) { task = Task.FromResult(result); }

        public UniTaskStatus Status => UniTask.ToStatus(task);

        public Awaiter GetAwaiter() => new Awaiter(AsTask());

        public Task<T> AsTask() => task ?? Task.FromResult(default(T));

        public UniTask<(bool IsCanceled, T Result)> SuppressCancellationThrow()
        {
            return new UniTask<(bool, T)>(AsTask().ContinueWith(t =>
                t.IsCanceled ? (true, default(T)) : (false, t.GetAwaiter().GetResult()),
                TaskContinuationOptions.ExecuteSynchronously));
        }

        public UniTask<T> AttachExternalCancellation(CancellationToken cancellationToken)
        {
            if (!cancellationToken.CanBeCanceled) return this;
            return new UniTask<T>(AsTask().WaitAsync(cancellationToken));
        }

        public void Forget() => UniTaskExtensions.Forget(new UniTask(AsTask()));

        public static implicit operator UniTask(UniTask<T> self) => new UniTask(self.AsTask());

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly TaskAwaiter<T> awaiter;
            public Awaiter(Task<T> task) { awaiter = task.GetAwaiter(); }
            public bool IsCompleted => awaiter.IsCompleted;
            public T GetResult() => awaiter.GetResult();
            public void OnCompleted(Action continuation) => awaiter.OnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => awaiter.UnsafeOnCompleted(continuation);
        }
    }

    /// <summary>fire-and-forget 的回傳型別；例外以 Debug.LogException 記錄。</summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget() { }
    }
}

namespace Cysharp.Threading.Tasks.CompilerServices
{
    public struct AsyncUniTaskMethodBuilder
    {
        AsyncTaskMethodBuilder builder;
        public static AsyncUniTaskMethodBuilder Create() => new AsyncUniTaskMethodBuilder { builder = AsyncTaskMethodBuilder.Create() };
        public UniTask Task => new UniTask(builder.Task);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => builder.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => builder.SetStateMachine(stateMachine);
        public void SetResult() => builder.SetResult();
        public void SetException(Exception exception) => builder.SetException(exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => builder.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        AsyncTaskMethodBuilder<T> builder;
        public static AsyncUniTaskMethodBuilder<T> Create() => new AsyncUniTaskMethodBuilder<T> { builder = AsyncTaskMethodBuilder<T>.Create() };
        public UniTask<T> Task => new UniTask<T>(builder.Task);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => builder.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => builder.SetStateMachine(stateMachine);
        public void SetResult(T result) => builder.SetResult(result);
        public void SetException(Exception exception) => builder.SetException(exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => builder.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct AsyncUniTaskVoidMethodBuilder
    {
        AsyncTaskMethodBuilder builder;
        public static AsyncUniTaskVoidMethodBuilder Create() => new AsyncUniTaskVoidMethodBuilder { builder = AsyncTaskMethodBuilder.Create() };
        public UniTaskVoid Task => default;
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => builder.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => builder.SetStateMachine(stateMachine);
        public void SetResult() { }
        // 與 UniTask 相同：取消不記錄，其他例外交給 Debug.LogException。
        public void SetException(Exception exception)
        {
            if (!(exception is OperationCanceledException)) Debug.LogException(exception);
        }
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => builder.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }
}
