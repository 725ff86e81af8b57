using Utility.Localization;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 多語系文字：msgId 查得到用多語系，否則依語言設定用內建的繁中／簡中／英文。
    /// </summary>
    public static class FallbackText
    {
        public static string Get(string msgId, string zhTW, string zhCN, string en)
        {
            if (!string.IsNullOrEmpty(msgId))
            {
                string text = MonoSingleton<LocalizationMGR>.Inst.GetLocalizedString(msgId);
                if (!string.IsNullOrEmpty(text))
                    return text;
            }
            switch (Singleton<LocalConfig>.Inst.GetData()?.Language ?? 0)
            {
                case 1: return zhCN;
                case 2: return en;
                default: return zhTW;
            }
        }
    }
}
