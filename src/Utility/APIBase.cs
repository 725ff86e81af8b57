/*
 * Base class for HTTP calls. A subclass calls CallRequest, which sets IsSending and starts Send
 * without awaiting it. Send builds the URL from StaticData, checks once per frame until the
 * request finishes, then deserializes the body. It calls OnComplete on success and OnFailure on
 * any failure. IsSending and Response are cleared only by Reset, which the subclass has to call
 * itself.
 */
using System;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Utility
{
    /// <summary>
    /// 以 POST 送出請求資料的 API
    /// </summary>
    public interface IWebRequestPost<T>
    {
        void CallAPI(T requestData);
    }

    /// <summary>
    /// HTTP API 基底：把請求資料以 JSON POST 到 StaticData.HttpsProtocol + StaticData.Domain + url，
    /// 回覆解析為 TResponse 後呼叫 OnComplete；連線失敗、HTTP 錯誤或無法解析時呼叫 OnFailure。
    /// </summary>
    public abstract class APIBase<TConfig, TArgs, TResponse> : IGameService, IInitializable
        where TConfig : new()
        where TArgs : InitializeArgs
        where TResponse : class
    {
        private const int TimeoutSeconds = 10;

        protected TConfig Config = new TConfig();

        /// <summary>
        /// 請求送出後到 Reset 之前為 true
        /// </summary>
        public bool IsSending { get; private set; }

        /// <summary>
        /// 最近一次的回覆；Reset 清除
        /// </summary>
        public TResponse Response { get; protected set; }

        void IInitializable.Initialize(InitializeArgs args)
        {
            // The cast fails with InvalidCastException if the args object is some other
            // InitializeArgs type.
            Initialize((TArgs)args);
        }

        public virtual void Initialize(TArgs args)
        {
        }

        /// <summary>
        /// isPost：POST JSON（否則 GET）；isAuth：帶上登入憑證；isLogError：失敗時記錄警告
        /// </summary>
        protected void CallRequest(string url, object data, bool isPost, bool isAuth, bool isLogError)
        {
            IsSending = true;
            // Forget lets CallRequest return at once; the result arrives later through OnComplete
            // or OnFailure.
            Send(url, data, isPost, isAuth, isLogError).Forget();
        }

        private async UniTaskVoid Send(string url, object data, bool isPost, bool isAuth, bool isLogError)
        {
            string fullUrl = StaticData.Inst.HttpsProtocol + StaticData.Inst.Domain + url;
            TResponse response = null;
            // When isPost is false, data is ignored and a GET is sent. The using block disposes
            // the request once the body has been read.
            using (var req = isPost ? UnityWebRequest.Post(fullUrl, JsonConvert.SerializeObject(data), "application/json") : UnityWebRequest.Get(fullUrl))
            {
                // If the 10-second timeout expires, the result is not Success, so the request ends
                // in OnFailure.
                req.timeout = TimeoutSeconds;
                // The Authorization header is added only when isAuth is set and a token exists;
                // otherwise the request goes out without it.
                if (isAuth && !string.IsNullOrEmpty(CacheData.Inst.LoginToken))
                {
                    req.SetRequestHeader("Authorization", "Bearer " + CacheData.Inst.LoginToken);
                }
                var op = req.SendWebRequest();
                // This loop yields one frame at a time until the operation reports isDone.
                while (!op.isDone)
                {
                    await UniTask.Yield();
                }
                if (req.result == UnityWebRequest.Result.Success)
                {
                    try
                    {
                        // A body that deserializes to null, such as empty text or a literal null,
                        // also ends in OnFailure.
                        response = JsonConvert.DeserializeObject<TResponse>(req.downloadHandler.text);
                    }
                    catch (Exception e)
                    {
                        if (isLogError) Debug.LogWarning($"[{GetType().Name}] 回覆解析失敗: {e.Message}");
                    }
                }
                else if (isLogError)
                {
                    Debug.LogWarning($"[{GetType().Name}] {url} 失敗 ({req.result}, code:{req.responseCode})");
                }
            }
            // Both callbacks run after the request has been disposed. Exactly one of them runs per
            // request.
            if (response != null) OnComplete(response);
            else OnFailure();
        }

        protected virtual void OnComplete(TResponse data)
        {
            // The default implementation only logs the reply and does not store it in Response.
            Debug.Log($"[{GetType().Name}] {JsonConvert.SerializeObject(data)}");
        }

        protected virtual void OnFailure()
        {
        }

        protected void Reset()
        {
            IsSending = false;
            Response = null;
        }
    }
}
