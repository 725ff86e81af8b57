using Utility;
using Utility.Singleton;

namespace Addressable
{
    /// <summary>
    /// Addressables 遠端資源位址：內部 id 以 "/" + BasePath + "/" 開頭者，載入時前綴 BaseURL（見 BaseServiceInitializer）。
    /// </summary>
    public class AddressableConfig : Singleton<AddressableConfig>
    {
        /// <summary>
        /// 遠端資源根網址（如 "https://" + Domain）；空字串時不改寫 id
        /// </summary>
        public static string BaseURL { get; private set; } = string.Empty;

        /// <summary>
        /// 遠端資源路徑（依環境分開）
        /// </summary>
        public static string BasePath { get; private set; } = "Bundles/" + Environment.Dev;

        public void SetEnvironment(Environment environment)
        {
            BasePath = "Bundles/" + environment;
        }

        public void SetBaseURL(string url)
        {
            BaseURL = url ?? string.Empty;
        }
    }
}
