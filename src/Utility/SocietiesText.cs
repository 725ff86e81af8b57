/*
 * Looks up a localized string by key through the localization singleton and falls back to the
 * built-in text when the lookup gives null or empty. Format fills arguments into that text, and if
 * the localized format throws FormatException it retries with the built-in one.
 */
using System;
using Utility.Localization;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 一則在地化文案：以 Key 查字串檔，查無則用內建文字。
    /// </summary>
    public sealed class SocietiesText
    {
        public readonly string Key;
        public readonly string Fallback;

        public SocietiesText(string key, string fallback)
        {
            Key = key;
            Fallback = fallback;
        }

        public string Get()
        {
            string text = MonoSingleton<LocalizationMGR>.Inst.GetLocalizedString(Key);
            return string.IsNullOrEmpty(text) ? Fallback : text;
        }

        /// <summary>在地化格式壞掉時改用內建格式</summary>
        public string Format(params object[] args)
        {
            try { return string.Format(Get(), args); }
            catch (FormatException) { return string.Format(Fallback, args); }
        }
    }
}
