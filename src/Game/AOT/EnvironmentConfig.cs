/*
 * Builds the startup environment settings from a JSON file in StreamingAssets. Each field keeps
 * its default unless the file supplies a usable value. The chosen protocol is always copied into
 * StaticData, whether or not the file could be read.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Utility;

namespace Game.AOT
{
    /// <summary>
    /// StreamingAssets/environment.json：environment、candidateDomains、probePath、probeTimeoutMs、protocol。
    /// </summary>
    public class EnvironmentConfig
    {
        private const string FileName = "environment.json";

        public Utility.Environment Environment = Utility.Environment.Dev;
        public string[] CandidateDomains = new string[0];
        public string ProbePath = "/api/ping";
        public int ProbeTimeoutMs = 3000;

        /// <summary>
        /// 協定字首（含 "://"）
        /// </summary>
        public string Protocol = "https://";

        /// <summary>
        /// 讀取設定檔；缺檔或欄位時用預設值。protocol 同時寫入 StaticData.HttpsProtocol。
        /// </summary>
        public static EnvironmentConfig Load()
        {
            var config = new EnvironmentConfig();
            var path = Path.Combine(Application.streamingAssetsPath, FileName);
            try
            {
                var json = JObject.Parse(File.ReadAllText(path));
                // Parsing ignores case; a missing or unknown value leaves Dev.
                if (Enum.TryParse((string)json["environment"], true, out Utility.Environment environment))
                {
                    config.Environment = environment;
                }
                // A missing key leaves the default; the null-conditional and ?? handle that case.
                config.CandidateDomains = json["candidateDomains"]?.ToObject<string[]>() ?? config.CandidateDomains;
                config.ProbePath = (string)json["probePath"] ?? config.ProbePath;
                // A missing key casts to a null int?, so the default is kept.
                config.ProbeTimeoutMs = (int?)json["probeTimeoutMs"] ?? config.ProbeTimeoutMs;
                var protocol = (string)json["protocol"];
                // An empty string would produce URLs with no scheme, so only a non-empty value
                // replaces the default.
                if (!string.IsNullOrEmpty(protocol))
                {
                    config.Protocol = protocol;
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[EnvironmentConfig] 讀取 {path} 失敗，使用預設值：{e.Message}");
            }
            StaticData.Inst.HttpsProtocol = config.Protocol;
            return config;
        }
    }
}
