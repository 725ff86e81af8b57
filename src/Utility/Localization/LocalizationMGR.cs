/*
 * Serves localized strings and locale-specific assets. On the first string lookup it loads one
 * Addressables text asset synchronously and parses it into tables of locale code to key to string,
 * which it keeps for the life of the object. Lookups read the table for the current locale code.
 * ApplySavedLocaleEarly sets that code from the saved language value and also selects it in Unity
 * Localization when that locale exists. Asset loads try the key with the locale's image suffix
 * first, then the bare key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization.Settings;
using Utility.Singleton;

namespace Utility.Localization
{
    /// <summary>
    /// 多語系字串：Addressables 的 "Localization"（JSON：語系代碼 → { key → 字串 }）。
    /// LocalConfig.Language：0 = 繁體（zh-TW），2 = 英文（en）。找不到的 key 回傳空字串。
    /// </summary>
    public class LocalizationMGR : MonoSingleton<LocalizationMGR>
    {
        private const string StringsKey = "Localization";
        private const string LocaleTraditionalChinese = "zh-TW";
        private const string LocaleEnglish = "en";
        private const int LanguageEnglish = 2;

        private Dictionary<string, Dictionary<string, string>> _tables;
        private string _localeCode = LocaleTraditionalChinese;

        /// <summary>
        /// 目前語系的圖片字尾：英文 "_en"，繁體 ""
        /// </summary>
        public string CurrentImageSuffix => _localeCode == LocaleEnglish ? "_en" : string.Empty;

        /// <summary>
        /// 目前語系代碼
        /// </summary>
        public string CurrentLocaleCode => _localeCode;

        /// <summary>
        /// 目前語系是否為中日韓文
        /// </summary>
        public static bool IsCjkLocale
        {
            get
            {
                // This class only ever sets zh-TW or en, so of its own codes only zh-TW counts as
                // CJK.
                string code = Inst.CurrentLocaleCode ?? "";
                return code.StartsWith("zh") || code.StartsWith("ja") || code.StartsWith("ko");
            }
        }

        /// <summary>
        /// 啟動時（其他畫面建立前）依已存的語言設定選擇語系
        /// </summary>
        public void ApplySavedLocaleEarly(int language)
        {
            // Every value other than 2 maps to zh-TW, including -1 for unset. For example, 0 gives
            // zh-TW and 2 gives en.
            _localeCode = language == LanguageEnglish ? LocaleEnglish : LocaleTraditionalChinese;
            var locale = LocalizationSettings.AvailableLocales.GetLocale(_localeCode);
            // If Unity Localization lacks the locale, the string tables still switch, because
            // _localeCode is already set.
            if (locale != null)
            {
                LocalizationSettings.SelectedLocale = locale;
            }
        }

        public string GetLocalizedString(string key)
        {
            if (string.IsNullOrEmpty(key)) return string.Empty;
            // Tables load lazily, on the first lookup with a non-empty key.
            LoadTables();
            // A missing locale table or key yields an empty string, not the key itself.
            if (_tables.TryGetValue(_localeCode, out var table) && table.TryGetValue(key, out var value))
            {
                return value ?? string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// 依目前語系載入資源（key 加上語系圖片後綴找不到時用原 key），失敗回傳 null
        /// </summary>
        public async void GetLocalizedAssetAsync<T>(string key, System.Action<T> onLoaded) where T : UnityEngine.Object
        {
            // For example, key "banner" with English selected first tries "banner_en".
            var result = await AddressablesManager.LoadAssetAsync<T>(key + CurrentImageSuffix);
            // The fallback runs only when a suffix was added, because in Chinese the first load
            // already used the bare key.
            if (!result.Succeeded && CurrentImageSuffix.Length > 0)
            {
                result = await AddressablesManager.LoadAssetAsync<T>(key);
            }
            // Being async void, this cannot be awaited; the asset, or null, arrives only through
            // onLoaded.
            onLoaded?.Invoke(result.Succeeded ? result.Value : null);
        }

        private void LoadTables()
        {
            if (_tables != null) return;
            // Assigned before loading, so a failed load leaves an empty table that later lookups
            // reuse instead of reloading.
            _tables = new Dictionary<string, Dictionary<string, string>>();
            var handle = Addressables.LoadAssetAsync<TextAsset>(StringsKey);
            // Blocks until the asset finishes loading.
            var textAsset = handle.WaitForCompletion();
            if (textAsset != null)
            {
                // A JSON null keeps the empty dictionary created above.
                _tables = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(textAsset.text) ?? _tables;
            }
            else
            {
                Debug.LogWarning("[LocalizationMGR] 找不到字串檔 " + StringsKey);
            }
            // The text is already parsed by this point, so the handle is released right away.
            if (handle.IsValid()) Addressables.Release(handle);
        }
    }
}
