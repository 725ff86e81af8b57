/*
 * Inserts manual line breaks by measuring each growing line with a TextGenerator that uses the
 * Text's own settings. This lets text break between any two characters, which CJK text with no
 * spaces needs. SetText applies this only when the Text wraps horizontally.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Utility
{
    /// <summary>
    /// 舊版 Text 的手動折行：依 Text 寬度逐字量測，超寬處插入換行（中日韓字無空白可斷）。
    /// </summary>
    public static class LegacyTextWrap
    {
        public static string WrapLines(Text text, string value)
        {
            if (text == null || string.IsNullOrEmpty(value)) return value ?? string.Empty;
            // Measured against the rect's current width; a width of zero or less skips wrapping.
            float width = text.rectTransform.rect.width;
            if (width <= 0f) return value;
            // A zero extent is passed so that width is measured without any fitting to the rect.
            var settings = text.GetGenerationSettings(Vector2.zero);
            var generator = new TextGenerator();
            var result = new StringBuilder();
            var line = new StringBuilder();
            foreach (char c in value)
            {
                // Existing line breaks are kept, and the width count restarts after each one.
                if (c == '\n')
                {
                    result.Append(line).Append('\n');
                    line.Clear();
                    continue;
                }
                line.Append(c);
                // A line always keeps at least one character, so a single glyph wider than the
                // rect stays on its own line.
                if (line.Length > 1 && generator.GetPreferredWidth(line.ToString(), settings) > width)
                {
                    // Example: width 100, "AB" measures 90 and "ABC" 110, so "AB" is output and
                    // "C" starts the next line.
                    line.Length--;
                    result.Append(line).Append('\n');
                    line.Clear().Append(c);
                }
            }
            return result.Append(line).ToString();
        }

        /// <summary>設字級（fontSize &gt; 0）後寫入折行後的文字。</summary>
        public static void SetText(Text text, string value, int fontSize = 0)
        {
            if (text == null) return;
            if (fontSize > 0) text.fontSize = fontSize;
            // Non-wrapping Text gets the raw value, with null turned into an empty string.
            text.text = text.horizontalOverflow == HorizontalWrapMode.Wrap ? WrapLines(text, value) : value ?? string.Empty;
        }
    }
}
