/*
 * Fits text on one line. Set first lowers the font size one step at a time, then calls Ellipsize
 * to cut the text if it still does not fit. Both measure with the Text component itself,
 * temporarily assigning candidate strings to it.
 */
using UnityEngine.UI;

namespace Utility
{
    /// <summary>
    /// 單行文字：先由最大字級往下縮到放得下（不小於最小字級），仍放不下就以「…」截斷
    /// </summary>
    public static class LegacyTextSingleLine
    {
        private const string Ellipsis = "…";

        /// <summary>
        /// width defaults to the rect's width; minFontSize defaults to maxFontSize.
        /// </summary>
        public static void Set(Text text, string value, int maxFontSize, int minFontSize = 0, float width = 0f)
        {
            if (text == null) return;
            value ??= string.Empty;
            if (width <= 0f) width = text.rectTransform.rect.width;
            // Example: min 0 or min 40 with max 30 both become 30, so the text does not shrink and
            // only ellipsis applies.
            if (minFontSize <= 0 || minFontSize > maxFontSize) minFontSize = maxFontSize;
            // Best fit is turned off so that preferredWidth reflects the fontSize set here.
            text.resizeTextForBestFit = false;
            text.text = value;
            text.fontSize = maxFontSize;
            // With no usable width, the full text stays at the maximum size.
            if (width <= 0f) return;
            while (text.fontSize > minFontSize && text.preferredWidth > width)
            {
                text.fontSize--;
            }
            // At this point the size is the first one that fits, or the minimum. Ellipsize returns
            // the value unchanged when it fits.
            text.text = Ellipsize(text, value, width);
        }

        /// <summary>
        /// 以 text 目前的字型字級量寬，超過 width 時截斷並加「…」
        /// </summary>
        public static string Ellipsize(Text text, string value, float width)
        {
            // A null value returns an empty string; empty text, a null Text or a width of zero or
            // less returns the value as it is.
            if (text == null || string.IsNullOrEmpty(value) || width <= 0f) return value ?? string.Empty;
            // The current text is saved because measuring writes candidates into the component; it
            // is restored on every return after this point.
            var old = text.text;
            text.text = value;
            if (text.preferredWidth <= width)
            {
                text.text = old;
                return value;
            }
            // Example: "ABCDE" tries "ABCD…", "ABC…" and so on down to "…"; the first candidate
            // that fits wins.
            int length = value.Length;
            // If no candidate fits, not even the bare ellipsis at length 0, the result stays "…".
            string result = Ellipsis;
            while (length > 0)
            {
                length--;
                text.text = value.Substring(0, length) + Ellipsis;
                if (text.preferredWidth <= width)
                {
                    result = text.text;
                    break;
                }
            }
            text.text = old;
            return result;
        }
    }
}
