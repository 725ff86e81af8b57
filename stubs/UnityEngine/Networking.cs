// Stands in for Unity's engine API: UnityEngine.Networking.UnityWebRequest doing real HTTP with HttpClient on the thread pool.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        /// <summary>
        /// In this stub progress stays at 0.5 for the whole time the request is in flight and jumps
        /// to 1 on completion, whereas Unity reports the request's actual progress between 0 and 1.
        /// </summary>
        public override float progress => isDone ? 1f : 0.5f;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }
        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";
        static readonly HttpClient s_Client = new HttpClient(new SocketsHttpHandler { UseCookies = false }) { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        CancellationTokenSource m_Cts;
        UnityWebRequestAsyncOperation m_Op;
        volatile bool m_Done;

        public UnityWebRequest() { method = kHttpVerbGET; }
        public UnityWebRequest(string url) : this() { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        { this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }
        public UnityWebRequest(Uri uri) : this(uri.ToString()) { }

        public string url { get; set; }
        public Uri uri { get => new Uri(url); set => url = value.ToString(); }
        public string method { get; set; }
        public int timeout { get; set; }           // seconds, 0 = no limit
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public bool isDone => m_Done;

        public void SetRequestHeader(string name, string value) => m_Headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Op != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be changed");
            m_Op = new UnityWebRequestAsyncOperation { webRequest = this };
            m_Cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            var token = m_Cts.Token;
            Task.Run(() => Run(token));
            return m_Op;
        }

        async Task Run(CancellationToken token)
        {
            try
            {
                using var msg = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), url);
                if (uploadHandler != null)
                {
                    msg.Content = new ByteArrayContent(uploadHandler.data ?? Array.Empty<byte>());
                    if (!string.IsNullOrEmpty(uploadHandler.contentType)) msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                }
                foreach (var h in m_Headers)
                {
                    if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) && msg.Content != null)
                    { msg.Content.Headers.Remove("Content-Type"); msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value); }
                    else if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value)) msg.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                using var resp = await s_Client.SendAsync(msg, token).ConfigureAwait(false);
                var body = await resp.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                responseCode = (long)resp.StatusCode;
                downloadHandler?.Receive(body);
                if (resp.IsSuccessStatusCode) result = Result.Success;
                else { result = Result.ProtocolError; error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase; }
            }
            catch (OperationCanceledException)
            {
                result = Result.ConnectionError;
                error = m_Aborted ? "Request aborted" : "Request timeout";
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e is HttpRequestException h && h.InnerException != null ? h.InnerException.Message : e.Message;
                if (string.IsNullOrEmpty(error)) error = "Cannot connect to destination host";
            }
            m_Done = true;
            m_Op.Complete();
        }

        bool m_Aborted;
        public void Abort()
        {
            if (m_Done || m_Cts == null) return;
            m_Aborted = true;
            m_Cts.Cancel();
        }

        public void Dispose()
        {
            if (!m_Done) Abort();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
        public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData) { contentType = "application/octet-stream" });
        // body sent as a form (url-encoded), like Unity's Post(uri, string)
        public static UnityWebRequest Post(string uri, string postData) =>
            new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(Uri.EscapeDataString(postData ?? ""))) { contentType = "application/x-www-form-urlencoded" });
        public static UnityWebRequest Post(string uri, string postData, string contentType) =>
            new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")) { contentType = contentType });
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var body = string.Join("&", System.Linq.Enumerable.Select(formFields ?? new Dictionary<string, string>(), kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value ?? "")));
            return Post(uri, body, "application/x-www-form-urlencoded");
        }
    }

    public abstract class DownloadHandler : IDisposable
    {
        protected byte[] m_Data;
        public bool isDone { get; private set; }
        public virtual byte[] data => m_Data;
        public virtual string text => m_Data == null ? null : Encoding.UTF8.GetString(m_Data);
        public string error => null;
        internal virtual void Receive(byte[] body) { m_Data = body; isDone = true; }
        public virtual void Dispose() { }
    }
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) => www.downloadHandler?.text;
    }
    public abstract class UploadHandler : IDisposable
    {
        protected byte[] m_Data;
        public byte[] data => m_Data;
        public string contentType { get; set; }
        public virtual void Dispose() { }
    }
    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data; }
    }
}
