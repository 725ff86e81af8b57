/*
 * Returns the localized string for the key when there is one, and otherwise picks one of three
 * hard-coded strings by the current locale code.
 */
using Utility.Localization;

namespace Utility
{
    /// <summary>
    /// 本地化表沒有該鍵（或為空）時，依目前語系回傳寫死的備援文字。
    /// </summary>
    public static class FallbackText
    {
        public static string Get(string key, string zhTW, string zhCN, string en)
        {
            var mgr = LocalizationMGR.Inst;
            var text = string.IsNullOrEmpty(key) ? null : mgr.GetLocalizedString(key);
            if (!string.IsNullOrEmpty(text))
            {
                return text;
            }
            var code = mgr.CurrentLocaleCode ?? string.Empty;
            // For example, zh-CN or zh-Hans picks zhCN, zh-TW picks zhTW, and any code not
            // starting with zh, including an empty one, picks en.
            if (code.StartsWith("zh"))
            {
                return code.Contains("CN") || code.Contains("Hans") ? zhCN : zhTW;
            }
            return en;
        }
    }
}
