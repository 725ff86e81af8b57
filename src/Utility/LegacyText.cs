using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Utility.Localization;

namespace Utility
{
    /// <summary>
    /// 舊版 Text 的單行排版：字級在 [min, max] 內取最大能放進寬度的值；放不下時截斷加「…」。
    /// </summary>
    public static class LegacyTextSingleLine
    {
        public const string Ellipsis = "…";

        /// <summary>從目前字級往下縮到 minSize</summary>
        public static void Set(Text text, string value, int minSize)
        {
            if (text == null) return;
            Set(text, value, text.fontSize, minSize);
        }

        /// <summary>width 小於 0 時用 Text 自己的寬度</summary>
        public static void Set(Text text, string value, int maxSize, int minSize, float width = -1f)
        {
            if (text == null) return;
            if (width < 0f) width = text.rectTransform.rect.width;
            text.horizontalOverflow = HorizontalWrapMode.Overflow;
            text.resizeTextForBestFit = false;
            text.text = value ?? string.Empty;
            var size = Mathf.Max(1, maxSize);
            text.fontSize = size;
            while (size > minSize && text.preferredWidth > width)
            {
                text.fontSize = --size;
            }
        }

        /// <summary>以目前字級截斷到 width 內</summary>
        public static string Ellipsize(Text text, string value, float width)
        {
            value = value ?? string.Empty;
            if (text == null) return value;
            var keep = text.text;
            text.text = value;
            var fits = text.preferredWidth <= width;
            var result = value;
            for (var n = value.Length - 1; !fits && n >= 0; n--)
            {
                result = value.Substring(0, n) + Ellipsis;
                text.text = result;
                fits = text.preferredWidth <= width;
            }
            text.text = keep;
            return result;
        }
    }

    /// <summary>
    /// 舊版 Text 的換行：中日韓文字沒有空白可斷，依寬度逐字插入換行。
    /// </summary>
    public static class LegacyTextWrap
    {
        /// <summary>依 Text 的寬度與字級把內容切成多行</summary>
        public static string WrapLines(Text text, string value)
        {
            value = value ?? string.Empty;
            if (text == null) return value;
            var width = text.rectTransform.rect.width;
            var keep = text.text;
            var sb = new StringBuilder();
            foreach (var paragraph in value.Split('\n'))
            {
                if (sb.Length > 0) sb.Append('\n');
                var line = new StringBuilder();
                foreach (var c in paragraph)
                {
                    text.text = line.ToString() + c;
                    if (line.Length > 0 && width > 0f && text.preferredWidth > width)
                    {
                        sb.Append(line).Append('\n');
                        line.Clear();
                    }
                    line.Append(c);
                }
                sb.Append(line);
            }
            text.text = keep;
            return sb.ToString();
        }

        /// <summary>設定文字並換行；fontSize 大於 0 時先套用字級</summary>
        public static void SetText(Text text, string value, int fontSize = 0)
        {
            if (text == null) return;
            if (fontSize > 0) text.fontSize = fontSize;
            text.text = LegacyTextAutoWrap.IsExcluded(text) || !LegacyTextAutoWrap.IsCjk() ? value ?? string.Empty : WrapLines(text, value);
        }
    }

    /// <summary>
    /// 自動換行的語系判定與排除名單（自行排版的 Text 不自動換行）。
    /// </summary>
    public static class LegacyTextAutoWrap
    {
        private static readonly HashSet<Text> Excluded = new HashSet<Text>();

        public static void Exclude(Text text)
        {
            if (text != null) Excluded.Add(text);
        }

        public static bool IsExcluded(Text text)
        {
            return Excluded.Contains(text);
        }

        /// <summary>目前語系是否為中日韓（沒有空白斷詞）</summary>
        public static bool IsCjk()
        {
            var code = LocalizationMGR.Inst.CurrentLocaleCode ?? string.Empty;
            return code.StartsWith("zh") || code.StartsWith("ja") || code.StartsWith("ko");
        }
    }
}
