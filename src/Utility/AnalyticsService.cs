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
                sb.Append(' ').Append(key).Append('=').Append(value);
            }
            var line = sb.ToString();
            _events.Add(line);
            Debug.Log("[Analytics] " + line);
        }
    }
}
