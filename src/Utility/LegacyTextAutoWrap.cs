/*
 * Tells whether the current locale is Chinese, Japanese or Korean, judged by its locale code
 * prefix.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Utility.Localization;

namespace Utility
{
    /// <summary>
    /// 自動換行的語系判定與排除名單（自行排版的 Text 不自動換行）。
    /// </summary>
    public static class LegacyTextAutoWrap
    {
        /// <summary>沒有全域的自動換行會讀這份名單，故不保存</summary>
        public static void Exclude(Text text)
        {
        }

        /// <summary>目前語系是否為中日韓（沒有空白斷詞）</summary>
        public static bool IsCjk()
        {
            // A null locale code becomes empty, and an empty code matches no prefix, so the result
            // is false.
            var code = LocalizationMGR.Inst.CurrentLocaleCode ?? string.Empty;
            // Example: "zh-TW", "ja" and "ko-KR" match; "en-US" does not.
            return code.StartsWith("zh") || code.StartsWith("ja") || code.StartsWith("ko");
        }
    }
}
