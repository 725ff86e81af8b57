/*
 * Starts one GET per non-empty domain at the same time, then polls them every Update frame. Within
 * a frame, finished requests are checked in list order, and the first successful one wins. When
 * every request has finished without success, or when ct is cancelled, the result is null. The
 * finally block aborts requests that have not finished and disposes all of them, including the
 * winner.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Game.AOT
{
    /// <summary>
    /// 線路測速：同時對所有候選線路 GET protocol + domain + probePath，回傳最先成功回應的線路；
    /// 全部逾時/失敗（或取消）回傳 null。
    /// </summary>
    public static class DomainSelector
    {
        public static async UniTask<string> PickFastestAsync(string[] domains, string protocol, string probePath, int probeTimeoutMs, CancellationToken ct)
        {
            if (domains == null || domains.Length == 0) return null;

            var requests = new List<KeyValuePair<string, UnityWebRequest>>();
            try
            {
                foreach (var domain in domains)
                {
                    if (string.IsNullOrEmpty(domain)) continue;
                    var req = UnityWebRequest.Get(protocol + domain + probePath);
                    // UnityWebRequest 的 timeout 以秒計，0 代表不限，故至少 1 秒
                    req.timeout = Math.Max(1, (probeTimeoutMs + 999) / 1000);
                    req.SendWebRequest();
                    requests.Add(new KeyValuePair<string, UnityWebRequest>(domain, req));
                }

                // If every domain was empty, the list is empty, this loop is skipped and the
                // method returns null.
                while (requests.Count > 0)
                {
                    bool allDone = true;
                    foreach (var pair in requests)
                    {
                        if (!pair.Value.isDone)
                        {
                            allDone = false;
                        }
                        else if (pair.Value.result == UnityWebRequest.Result.Success)
                        {
                            Debug.Log($"[DomainSelector] 選用線路：{pair.Key}");
                            return pair.Key;
                        }
                    }
                    // Every request has finished and none succeeded.
                    if (allDone) break;
                    // Cancelling ct makes this await throw OperationCanceledException, which the
                    // catch turns into null.
                    await UniTask.Yield(PlayerLoopTiming.Update, ct);
                }
            }
            catch (OperationCanceledException)
            {
                return null;
            }
            finally
            {
                // Runs on every exit path, so no request is left running or undisposed.
                foreach (var pair in requests)
                {
                    if (!pair.Value.isDone) pair.Value.Abort();
                    pair.Value.Dispose();
                }
            }
            return null;
        }
    }
}
