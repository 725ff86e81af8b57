using UnityEngine;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 啟動期決定、執行期間不變的資料：環境、線路、版本與商店網址。
    /// </summary>
    public class StaticData : Singleton<StaticData>
    {
        public Environment Environment;

        /// <summary>
        /// 目前線路（host[:port]，不含協定）
        /// </summary>
        public string Domain;

        /// <summary>
        /// 協定字首（含 "://"）；environment.json 的 protocol 覆蓋預設值
        /// </summary>
        public string HttpsProtocol = "https://";

        /// <summary>
        /// /api/pipes 取得的管道資訊；取不到為 null
        /// </summary>
        public PipesInfo PipesInfo;

        public bool IsDemoBuild;
        public bool NeedForceUpdate;
        public string GooglePlayerURL = string.Empty;
        public string AppleStoreURL = string.Empty;

        /// <summary>
        /// App 版本
        /// </summary>
        public string Version => Application.version;

        /// <summary>
        /// 載入畫面上的版本字樣；非正式環境附上環境名
        /// </summary>
        public string VersionLabelText => Environment == Environment.Prd ? $"v{Version}" : $"v{Version} {Environment}";

        /// <summary>
        /// 線路已確定（測速與 /pipes 完成）
        /// </summary>
        public bool DomainReady { get; private set; }

        public void SetDomainReady()
        {
            DomainReady = true;
        }

        /// <summary>
        /// 以螢幕長寬比判斷平板（短邊/長邊 大於 0.65，手機約 0.46~0.56）
        /// </summary>
        public bool IsTablet()
        {
            float w = Screen.width;
            float h = Screen.height;
            if (w <= 0 || h <= 0) return false;
            return Mathf.Min(w, h) / Mathf.Max(w, h) > 0.65f;
        }

        /// <summary>
        /// 裝置型號（登入時回報）
        /// </summary>
        public string OsDevice()
        {
            return SystemInfo.deviceModel;
        }

        /// <summary>
        /// 作業系統版本（登入時回報）
        /// </summary>
        public string OsVersion()
        {
            return SystemInfo.operatingSystem;
        }
    }
}
