/*
 * Records analytics events as text lines in memory and writes each one to the Unity log; nothing
 * is sent over the network. Initialize logs "app_open" at once when StaticData.Inst.Domain is set;
 * otherwise it marks the event pending, and a later ApplyServerEnv logs it. Account flags are kept
 * locally and mirrored into SetUserProperty, which stores nothing.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 分析事件：記錄並寫 log（不送網路）。
    /// "app_open" 需要線路就緒才送；Initialize 時 Domain 為空就延到 ApplyServerEnv 補送。
    /// </summary>
    public class AnalyticsService : IGameService, IInitializable
    {
        private readonly List<string> _events = new List<string>();
        private bool _appOpenPending;

        /// <summary>
        /// 已記錄的事件（"名稱 k=v ..."）
        /// </summary>
        public IReadOnlyList<string> Events => _events;

        public Environment ServerEnvironment { get; private set; }
        public bool IsDemoBuild { get; private set; }

        /// <summary>
        /// 帳號旗標
        /// </summary>
        public bool IsInternalAccount { get; private set; }
        private bool _isBotAccount;

        /// <summary>
        /// 線路就緒前的事件留在佇列
        /// </summary>
        public bool IsReady => !_appOpenPending;
        /// <summary>
        /// Only the deferred app_open can be waiting, so this is always 0 or 1.
        /// </summary>
        public int PendingEventCount => _appOpenPending ? 1 : 0;
        /// <summary>
        /// Counts every logged line, so it equals the zero-based index the next event will get.
        /// </summary>
        public int SessionSeq => _events.Count;
        public string CurrentUserId => CacheData.Inst.Account;
        public string CurrentLoginMethod { get; set; }

        public bool IsBotAccount() => _isBotAccount;

        public void SetAccountFlags(bool isBot, bool isInternal)
        {
            _isBotAccount = isBot;
            IsInternalAccount = isInternal;
            SetUserProperty("is_bot", isBot ? "1" : "0");
            SetUserProperty("is_internal", isInternal ? "1" : "0");
        }

        /// <summary>
        /// 後端同步回來的帳號屬性
        /// </summary>
        public void SetBackendAccountProps(bool isInternal, string testBatch, string firstAppVersion)
        {
            // The current bot flag is passed back in unchanged, so only the internal flag and the
            // two extra properties change.
            SetAccountFlags(_isBotAccount, isInternal);
            SetUserProperty("test_batch", testBatch);
            SetUserProperty("first_app_version", firstAppVersion);
        }

        /// <summary>使用者屬性（null 值 = 清除）：不送網路，也沒有讀回的地方，故不保存</summary>
        public void SetUserProperty(string key, string value)
        {
        }

        /// <summary>
        /// 分析用的伺服器環境名：demo 包另計
        /// </summary>
        public static string GetServerEnv(Environment environment, bool isDemoBuild)
        {
            // The enum name is lowercased with invariant culture; a demo build reports "demo"
            // whatever the environment is.
            return isDemoBuild ? "demo" : environment.ToString().ToLowerInvariant();
        }

        public void Initialize(InitializeArgs args)
        {
            if (string.IsNullOrEmpty(StaticData.Inst.Domain))
            {
                _appOpenPending = true;
            }
            else
            {
                Log("app_open");
            }
        }

        /// <summary>
        /// 套用伺服器環境；之前延後的 "app_open" 在此補送
        /// </summary>
        public void ApplyServerEnv(Environment environment, bool isDemoBuild)
        {
            ServerEnvironment = environment;
            IsDemoBuild = isDemoBuild;
            // The flag is cleared before logging, so a second ApplyServerEnv call does not log
            // app_open again.
            if (_appOpenPending)
            {
                _appOpenPending = false;
                Log("app_open");
            }
        }

        public void Log(string eventName, params (string key, object value)[] parameters)
        {
            var sb = new StringBuilder(eventName);
            foreach (var (key, value) in parameters)
            {
                // Example: Log("win", ("score", 3)) records "win score=3"; a null value appends
                // nothing after '=', which gives "win score=".
                sb.Append(' ').Append(key).Append('=').Append(value);
            }
            var line = sb.ToString();
            _events.Add(line);
            Debug.Log("[Analytics] " + line);
        }
    }
}
