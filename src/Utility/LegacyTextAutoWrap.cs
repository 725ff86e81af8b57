using System.Collections.Generic;
using UnityEngine.UI;
using Utility.Localization;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 舊版 Text 的自動折行：中日韓語系依寬度手動折行；Exclude 的 Text 由呼叫端自行處理。
    /// </summary>
    public static class LegacyTextAutoWrap
    {
        private static readonly HashSet<Text> Excluded = new HashSet<Text>();

        public static void Exclude(Text text)
        {
            if (text != null) Excluded.Add(text);
        }

        /// <summary>目前語系是否為中日韓（非英文）</summary>
        public static bool IsCjk()
        {
            string code = MonoSingleton<LocalizationMGR>.Inst.CurrentLocaleCode;
            return string.IsNullOrEmpty(code) || code.StartsWith("zh") || code.StartsWith("ja") || code.StartsWith("ko");
        }
    }
}
