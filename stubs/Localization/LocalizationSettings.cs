// Stand-in for Unity Localization (UnityEngine.Localization, .Settings): the locales zh-TW and en, the selected
// locale (zh-TW until set).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.Localization
{
    [Serializable]
    public struct LocaleIdentifier : IEquatable<LocaleIdentifier>
    {
        [SerializeField] string m_Code;

        public LocaleIdentifier(string code) { m_Code = code ?? ""; }

        public string Code => m_Code ?? "";
        public CultureInfo CultureInfo
        {
            get
            {
                try { return CultureInfo.GetCultureInfo(Code); }
                catch (CultureNotFoundException) { return null; }
            }
        }

        public static implicit operator LocaleIdentifier(string code) => new LocaleIdentifier(code);
        public bool Equals(LocaleIdentifier other) => string.Equals(Code, other.Code, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is LocaleIdentifier other && Equals(other);
        public override int GetHashCode() => Code.ToLowerInvariant().GetHashCode();
        public static bool operator ==(LocaleIdentifier a, LocaleIdentifier b) => a.Equals(b);
        public static bool operator !=(LocaleIdentifier a, LocaleIdentifier b) => !a.Equals(b);
        public override string ToString() => Code;
    }

    public class Locale : ScriptableObject
    {
        [SerializeField] LocaleIdentifier m_Identifier;
        [SerializeField] string m_LocaleName;

        public LocaleIdentifier Identifier { get => m_Identifier; set => m_Identifier = value; }
        public string LocaleName { get => m_LocaleName; set => m_LocaleName = value; }

        public static Locale CreateLocale(LocaleIdentifier identifier)
        {
            var locale = CreateInstance<Locale>();
            locale.m_Identifier = identifier;
            locale.m_LocaleName = identifier.CultureInfo?.EnglishName ?? identifier.Code;
            locale.name = locale.m_LocaleName;
            return locale;
        }

        public override string ToString() => string.IsNullOrEmpty(LocaleName) ? Identifier.Code : LocaleName;
    }
}

namespace UnityEngine.Localization.Settings
{
    public class LocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();

        public Locale GetLocale(LocaleIdentifier id) => Locales.Find(l => l.Identifier == id);
        public Locale GetLocale(string code) => GetLocale(new LocaleIdentifier(code));
        public void AddLocale(Locale locale) { if (!Locales.Contains(locale)) Locales.Add(locale); }
    }

    public class LocalizationSettings : ScriptableObject
    {
        static Locale selected;
        static LocalesProvider available;

        public static LocalesProvider AvailableLocales
        {
            get
            {
                // The locales here are only the fixed pair zh-TW and en, built on first read; in
                // Unity they come from the project's localization settings instead.
                if (available != null) return available;
                available = new LocalesProvider();
                available.AddLocale(Locale.CreateLocale("zh-TW"));
                available.AddLocale(Locale.CreateLocale("en"));
                return available;
            }
        }

        /// <summary>預設 zh-TW。</summary>
        public static Locale SelectedLocale
        {
            // Until something is set, this stub always gives zh-TW; Unity instead picks the
            // starting locale through its startup selectors.
            get => selected ??= AvailableLocales.GetLocale("zh-TW");
            set => selected = value;
        }
    }
}
