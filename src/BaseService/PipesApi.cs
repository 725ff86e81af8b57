/*
 * Fetches pipe information with a GET to protocol + domain + /api/pipes and turns the JSON body
 * into PipesInfo. Empty domain, cancellation, exceptions while waiting, a non-success result and
 * unreadable JSON all return null. The request is polled once per Update frame so the cancellation
 * token can end the wait.
 */
using System;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Cysharp.Threading.Tasks;
using Utility;

namespace BaseService
{
    /// <summary>
    /// 取管道即時資訊(GET /api/pipes)。呼叫端組好 (protocol, domain) 即可。
    /// 逾時/失敗 → 回 null,由呼叫端降級。
    /// </summary>
    public static class PipesApi
    {
        const string PipesPath = "/api/pipes";

        public static async UniTask<PipesInfo> FetchAsync(string protocol, string domain, int timeoutSec, CancellationToken ct = default)
        {
            if (string.IsNullOrEmpty(domain)) return null;
            // Plain concatenation, so protocol must carry its own scheme separator.
            string url = protocol + domain + PipesPath;
            using (UnityWebRequest req = UnityWebRequest.Get(url))
            {
                // Clamped so zero or negative input becomes 1 second; UnityWebRequest treats 0 as
                // no timeout.
                req.timeout = Math.Max(1, timeoutSec);
                try
                {
                    var op = req.SendWebRequest();
                    while (!op.isDone)
                        await UniTask.Yield(PlayerLoopTiming.Update, ct);
                }
                catch (OperationCanceledException)
                {
                    // Stops the transfer on cancellation before the using block disposes the
                    // request.
                    if (!req.isDone) req.Abort();
                    return null;
                }
                catch (Exception e)
                {
                    Debug.LogWarning("[PipesApi] 取 pipes 例外 " + url + ": " + e.Message);
                    return null;
                }

                if (req.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogWarning($"[PipesApi] 取 pipes 失敗 {url} ({req.result}, code:{req.responseCode})");
                    return null;
                }
                try
                {
                    var info = JsonConvert.DeserializeObject<PipesInfo>(req.downloadHandler.text);
                    // A body of JSON null deserializes to null, which is logged and returned like
                    // any other failure.
                    if (info == null)
                        Debug.LogWarning("[PipesApi] pipes 解析為空 " + url);
                    return info;
                }
                catch (Exception e)
                {
                    Debug.LogWarning("[PipesApi] pipes JSON 解析失敗 " + url + ": " + e.Message);
                    return null;
                }
            }
        }
    }
}
