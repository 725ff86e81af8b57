// Stand-in for the UniTask package (Cysharp.Threading.Tasks): extensions (Forget, AsUniTask/ToUniTask on Task,
// awaiting Addressables handles, GetCancellationTokenOnDestroy on Component/GameObject) and the destroy trigger.
using System;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks.Triggers;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskExtensions
    {
        /// <summary>不等待；例外（取消除外）以 Debug.LogException 記錄。</summary>
        public static void Forget(this UniTask task)
        {
            var t = task.AsTask();
            if (t.IsCompleted) { Report(t); return; }
            t.ContinueWith(Report, TaskContinuationOptions.ExecuteSynchronously);
        }

        static void Report(Task t)
        {
            if (t.IsFaulted) foreach (var e in t.Exception.InnerExceptions) if (!(e is OperationCanceledException)) Debug.LogException(e);
        }

        /// <summary>
        /// The useCurrentSynchronizationContext argument is ignored in this stub; in UniTask it
        /// chooses whether the continuation is posted to the captured SynchronizationContext.
        /// </summary>
        public static UniTask AsUniTask(this Task task, bool useCurrentSynchronizationContext = true) => new UniTask(task);
        public static UniTask<T> AsUniTask<T>(this Task<T> task, bool useCurrentSynchronizationContext = true) => new UniTask<T>(task);
        public static UniTask AsUniTask<T>(this UniTask<T> task) => task;
        public static Task AsTask(this UniTask task) => task.AsTask();

        /// <summary>Addressables 的 handle：完成時回傳 Result，失敗時拋出 OperationException。</summary>
        public static UniTask<T> ToUniTask<T>(this AsyncOperationHandle<T> handle, IProgress<float> progress = null, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            // In all the ToUniTask overloads here, progress and timing are ignored: nothing is
            // reported to progress and no player loop timing is used, while UniTask reports
            // progress and polls at the given PlayerLoopTiming.
            return new UniTask<T>(handle.Task.ContinueWith(t =>
            {
                if (handle.Status == AsyncOperationStatus.Failed) throw handle.OperationException ?? new Exception("Addressables operation failed");
                return t.Result;
            }, TaskContinuationOptions.ExecuteSynchronously)).AttachExternalCancellation(cancellationToken);
        }

        public static UniTask ToUniTask(this AsyncOperationHandle handle, IProgress<float> progress = null, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            return new UniTask(handle.Task.ContinueWith(t =>
            {
                if (handle.Status == AsyncOperationStatus.Failed) throw handle.OperationException ?? new Exception("Addressables operation failed");
            }, TaskContinuationOptions.ExecuteSynchronously)).AttachExternalCancellation(cancellationToken);
        }

        public static UniTask ToUniTask(this AsyncOperation asyncOperation, IProgress<float> progress = null, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            var tcs = new TaskCompletionSource<bool>();
            asyncOperation.completed += _ => tcs.TrySetResult(true);
            return new UniTask(tcs.Task).AttachExternalCancellation(cancellationToken);
        }

        /// <summary>與 UniTask 相同：連線、協定或資料處理錯誤時拋出 UnityWebRequestException。</summary>
        public static UniTask<UnityWebRequest> ToUniTask(this UnityWebRequestAsyncOperation asyncOperation, IProgress<float> progress = null, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            var tcs = new TaskCompletionSource<UnityWebRequest>();
            asyncOperation.completed += _ =>
            {
                var req = asyncOperation.webRequest;
                if (req.result == UnityWebRequest.Result.ConnectionError || req.result == UnityWebRequest.Result.ProtocolError
                    || req.result == UnityWebRequest.Result.DataProcessingError) tcs.TrySetException(new UnityWebRequestException(req));
                else tcs.TrySetResult(req);
            };
            return new UniTask<UnityWebRequest>(tcs.Task).AttachExternalCancellation(cancellationToken);
        }

        public static UniTask.Awaiter GetAwaiter(this AsyncOperation asyncOperation) => asyncOperation.ToUniTask().GetAwaiter();
        public static UniTask<UnityWebRequest>.Awaiter GetAwaiter(this UnityWebRequestAsyncOperation asyncOperation) => asyncOperation.ToUniTask().GetAwaiter();
        public static UniTask<UnityWebRequest> WithCancellation(this UnityWebRequestAsyncOperation asyncOperation, CancellationToken cancellationToken) => asyncOperation.ToUniTask(cancellationToken: cancellationToken);

        public static UniTask<T>.Awaiter GetAwaiter<T>(this AsyncOperationHandle<T> handle) => handle.ToUniTask().GetAwaiter();
        public static UniTask.Awaiter GetAwaiter(this AsyncOperationHandle handle) => handle.ToUniTask().GetAwaiter();
        public static UniTask<T> WithCancellation<T>(this AsyncOperationHandle<T> handle, CancellationToken cancellationToken) => handle.ToUniTask(cancellationToken: cancellationToken);
    }

    public class UnityWebRequestException : Exception
    {
        public UnityWebRequestException(UnityWebRequest unityWebRequest)
            : base(unityWebRequest.error + (unityWebRequest.downloadHandler != null ? Environment.NewLine + unityWebRequest.downloadHandler.text : ""))
        {
            UnityWebRequest = unityWebRequest;
            Result = unityWebRequest.result;
            Error = unityWebRequest.error;
            ResponseCode = unityWebRequest.responseCode;
            Text = unityWebRequest.downloadHandler?.text;
        }

        public UnityWebRequest UnityWebRequest { get; }
        public UnityWebRequest.Result Result { get; }
        public string Error { get; }
        public string Text { get; }
        public long ResponseCode { get; }
    }

    public static class UniTaskCancellationExtensions
    {
        /// <summary>MonoBehaviour 取引擎的 destroyCancellationToken；其他元件掛一個 AsyncDestroyTrigger 取它的。</summary>
        public static CancellationToken GetCancellationTokenOnDestroy(this Component component)
        {
            if (component is MonoBehaviour behaviour) return behaviour.destroyCancellationToken;
            return component.gameObject.GetCancellationTokenOnDestroy();
        }

        public static CancellationToken GetCancellationTokenOnDestroy(this GameObject gameObject)
        {
            // This stub's AsyncDestroyTrigger declares no members of its own, so the token comes
            // from the added MonoBehaviour's destroyCancellationToken; UniTask's real trigger
            // keeps its own token and cancels it in OnDestroy.
            var trigger = gameObject.GetComponent<AsyncDestroyTrigger>();
            if (trigger == null) trigger = gameObject.AddComponent<AsyncDestroyTrigger>();
            return trigger.destroyCancellationToken;
        }
    }
}

namespace Cysharp.Threading.Tasks.Triggers
{
    /// <summary>提供 GameObject 的銷毀取消權杖。</summary>
    public sealed class AsyncDestroyTrigger : MonoBehaviour
    {
    }
}
