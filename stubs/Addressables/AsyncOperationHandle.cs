// Stand-in for Unity Addressables' resource manager types (UnityEngine.ResourceManagement.*): AsyncOperationHandle,
// AsyncOperationHandle<T>, AsyncOperationStatus, IResourceLocation and ResourceManager. An operation completes on a
// later frame of the player loop (EngineHost.Update), or at once in WaitForCompletion.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    public struct DownloadStatus
    {
        public long TotalBytes, DownloadedBytes;
        public bool IsDone;
        public float Percent => TotalBytes > 0 ? (float)DownloadedBytes / TotalBytes : (IsDone ? 1f : 0f);
    }

    /// <summary>一個載入工作：建立後的下一個 frame 執行 work，或在 WaitForCompletion 時立即執行。</summary>
    internal sealed class AsyncOp
    {
        readonly Func<object> work;
        readonly TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();
        event Action<AsyncOp> completed;
        public readonly string DebugName;
        public int Version;
        public AsyncOperationStatus Status;
        public object Result;
        public Exception Exception;
        public bool IsDone;
        public bool AutoRelease;

        public AsyncOp(string debugName, Func<object> work)
        {
            DebugName = debugName;
            this.work = work;
            int frame = Time.frameCount;
            PlayerLoopRunner.Add(() =>
            {
                if (!IsDone && Time.frameCount > frame) Complete();
                return IsDone;
            });
        }

        public Task<object> Task => tcs.Task;

        public void Complete()
        {
            if (IsDone) return;
            IsDone = true;
            try
            {
                Result = work();
                Status = AsyncOperationStatus.Succeeded;
            }
            catch (Exception e)
            {
                Exception = e;
                Status = AsyncOperationStatus.Failed;
                Debug.LogError(e.GetType().FullName + ": " + e.Message);
            }
            tcs.TrySetResult(Result);
            var callbacks = completed;
            completed = null;
            Raise(callbacks);
            if (AutoRelease) Version++;
        }

        public void AddCompleted(Action<AsyncOp> callback)
        {
            if (callback == null) return;
            if (!IsDone)
            {
                completed += callback;
                return;
            }
            // 已完成：與 Addressables 相同，延到下一個 frame 呼叫
            int frame = Time.frameCount;
            PlayerLoopRunner.Add(() =>
            {
                if (Time.frameCount <= frame) return false;
                Raise(callback);
                return true;
            });
        }

        void Raise(Action<AsyncOp> callbacks)
        {
            if (callbacks == null) return;
            foreach (Action<AsyncOp> cb in callbacks.GetInvocationList())
            {
                try { cb(this); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public struct AsyncOperationHandle : IEnumerator, IEquatable<AsyncOperationHandle>
    {
        internal readonly AsyncOp op;
        internal readonly int version;

        internal AsyncOperationHandle(AsyncOp op) : this(op, op.Version) { }

        internal AsyncOperationHandle(AsyncOp op, int version)
        {
            this.op = op;
            this.version = version;
        }

        AsyncOp Op => IsValid() ? op : throw new Exception("Attempting to use an invalid operation handle");

        public bool IsValid() => op != null && op.Version == version;
        public bool IsDone => IsValid() && op.IsDone;
        public AsyncOperationStatus Status => Op.Status;
        public object Result => Op.Result;
        public Exception OperationException => Op.Exception;
        /// <summary>
        /// Gives only 0 or 1 here. The public Addressables handle reports fractional progress while
        /// an operation is still loading.
        /// </summary>
        public float PercentComplete => Op.IsDone ? 1f : 0f;
        public string DebugName => IsValid() ? op.DebugName : "InvalidHandle";
        public Task<object> Task => Op.Task;
        /// <summary>
        /// The byte counts are always zero in this stub, so Percent is 0 until done and 1 after.
        /// Addressables fills in the real download sizes.
        /// </summary>
        public DownloadStatus GetDownloadStatus() => new DownloadStatus { IsDone = IsDone };

        public event Action<AsyncOperationHandle> Completed
        {
            add { var v = value; Op.AddCompleted(o => v(new AsyncOperationHandle(o))); }
            // Removing a handler does nothing here, so a subscribed callback still fires. In
            // Addressables, -= takes the callback off the operation.
            remove { }
        }

        public object WaitForCompletion()
        {
            Op.Complete();
            return op.Result;
        }

        public AsyncOperationHandle<T> Convert<T>() => new AsyncOperationHandle<T>(Op);

        public bool Equals(AsyncOperationHandle other) => op == other.op && version == other.version;
        public override bool Equals(object obj) => obj is AsyncOperationHandle h && Equals(h);
        public override int GetHashCode() => (op?.GetHashCode() ?? 0) * 17 + version;
        public static bool operator ==(AsyncOperationHandle a, AsyncOperationHandle b) => a.Equals(b);
        public static bool operator !=(AsyncOperationHandle a, AsyncOperationHandle b) => !a.Equals(b);

        object IEnumerator.Current => Result;
        bool IEnumerator.MoveNext() => !IsDone && IsValid();
        void IEnumerator.Reset() { }
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator, IEquatable<AsyncOperationHandle<TObject>>
    {
        internal readonly AsyncOp op;
        internal readonly int version;

        internal AsyncOperationHandle(AsyncOp op)
        {
            this.op = op;
            version = op.Version;
        }

        AsyncOp Op => IsValid() ? op : throw new Exception("Attempting to use an invalid operation handle");

        public bool IsValid() => op != null && op.Version == version;
        public bool IsDone => IsValid() && op.IsDone;
        public AsyncOperationStatus Status => Op.Status;
        public TObject Result => Op.Result is TObject r ? r : default;
        public Exception OperationException => Op.Exception;
        public float PercentComplete => Op.IsDone ? 1f : 0f;
        public string DebugName => IsValid() ? op.DebugName : "InvalidHandle";
        public DownloadStatus GetDownloadStatus() => new DownloadStatus { IsDone = IsDone };

        public Task<TObject> Task
        {
            get
            {
                var self = this;
                return Op.Task.ContinueWith(_ => self.Result, TaskContinuationOptions.ExecuteSynchronously);
            }
        }

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { var v = value; Op.AddCompleted(o => v(new AsyncOperationHandle<TObject>(o))); }
            remove { }
        }

        public TObject WaitForCompletion()
        {
            Op.Complete();
            return Result;
        }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> h) => h.op == null ? default : new AsyncOperationHandle(h.op, h.version);

        public bool Equals(AsyncOperationHandle<TObject> other) => op == other.op && version == other.version;
        public override bool Equals(object obj) => obj is AsyncOperationHandle<TObject> h && Equals(h);
        public override int GetHashCode() => (op?.GetHashCode() ?? 0) * 17 + version;
        public static bool operator ==(AsyncOperationHandle<TObject> a, AsyncOperationHandle<TObject> b) => a.Equals(b);
        public static bool operator !=(AsyncOperationHandle<TObject> a, AsyncOperationHandle<TObject> b) => !a.Equals(b);

        object IEnumerator.Current => Result;
        bool IEnumerator.MoveNext() => !IsDone && IsValid();
        void IEnumerator.Reset() { }

        /// <summary>已完成的 handle（供 Localization 等替身使用）。</summary>
        internal static AsyncOperationHandle<TObject> Done(string debugName, TObject result)
        {
            var op = new AsyncOp(debugName, () => result);
            op.Complete();
            return new AsyncOperationHandle<TObject>(op);
        }
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string InternalId { get; }
        string ProviderId { get; }
        IList<IResourceLocation> Dependencies { get; }
        int DependencyHashCode { get; }
        bool HasDependencies { get; }
        object Data { get; }
        string PrimaryKey { get; }
        Type ResourceType { get; }
        int Hash(Type resultType);
    }

    public class ResourceLocationBase : IResourceLocation
    {
        public ResourceLocationBase(string name, string id, string providerId, Type resourceType, params IResourceLocation[] dependencies)
        {
            PrimaryKey = name;
            InternalId = id;
            ProviderId = providerId;
            ResourceType = resourceType;
            Dependencies = new List<IResourceLocation>(dependencies ?? new IResourceLocation[0]);
        }

        public string InternalId { get; }
        public string ProviderId { get; }
        public IList<IResourceLocation> Dependencies { get; }
        /// <summary>
        /// Always 0 in this stub. The Addressables ResourceLocationBase derives this value from the
        /// hashes of its dependencies.
        /// </summary>
        public int DependencyHashCode => 0;
        public bool HasDependencies => Dependencies.Count > 0;
        public object Data { get; set; }
        public string PrimaryKey { get; set; }
        public Type ResourceType { get; }
        public int Hash(Type resultType) => (InternalId?.GetHashCode() ?? 0) * 31 + (resultType?.GetHashCode() ?? 0);
        public override string ToString() => InternalId;
    }
}

namespace UnityEngine.ResourceManagement
{
    public class ResourceManager
    {
        /// <summary>遠端位址改寫；本機資源不經過它，但 TransformInternalId 照樣套用。</summary>
        public Func<IResourceLocation, string> InternalIdTransformFunc { get; set; }

        public string TransformInternalId(IResourceLocation location)
            => InternalIdTransformFunc == null ? location.InternalId : InternalIdTransformFunc(location);
    }
}
