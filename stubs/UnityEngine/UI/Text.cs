// Stand-in for UnityEngine.UI.Text and the text types of UnityEngine (TextAnchor, FontStyle, wrap modes,
// TextGenerator). Sizes follow a plain rule: a narrow (Latin) character is half the font size wide, any
// other character the full size; a line is fontSize * lineSpacing high.
using System.Text.RegularExpressions;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// Reproduces Unity's text layout with fixed per-character metrics: Text packs its fields into
    /// TextGenerationSettings, Measure turns a string into a size and line and character counts,
    /// and OnPopulateMesh draws one quad per visible character.
    /// </summary>
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public struct TextGenerationSettings
    {
        public Font font;
        public Color color;
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public FontStyle fontStyle;
        public TextAnchor textAnchor;
        public bool alignByGeometry;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize;
        public int resizeTextMaxSize;
        public bool updateBounds;
        public VerticalWrapMode verticalOverflow;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
    }

    public class TextGenerator
    {
        private static readonly Regex RichTag = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>");

        public TextGenerator() { }
        public TextGenerator(int initialCapacity) { }
        public int lineCount { get; private set; }
        public int characterCount { get; private set; }

        /// <summary>
        /// This stub ignores font, font style, best fit and vertical truncation when measuring,
        /// unlike Unity, which measures the font's glyphs and applies those settings.
        /// </summary>
        public float GetPreferredWidth(string str, TextGenerationSettings settings) => Measure(str, settings, 0f).x;
        public float GetPreferredHeight(string str, TextGenerationSettings settings)
            => Measure(str, settings, settings.horizontalOverflow == HorizontalWrapMode.Wrap ? settings.generationExtents.x : 0f).y;

        // 簡單量測：窄字元半個字寬，其餘一個字寬；wrapWidth > 0 時依寬度折行
        internal Vector2 Measure(string s, TextGenerationSettings st, float wrapWidth)
        {
            lineCount = characterCount = 0;
            if (string.IsNullOrEmpty(s)) return Vector2.zero;
            if (st.richText) s = RichTag.Replace(s, "");
            float size = st.fontSize > 0 ? st.fontSize : 14, width = 0f;
            foreach (var line in s.Split('\n'))
            {
                float w = 0f;
                lineCount++;
                foreach (var c in line)
                {
                    float cw = (c < 0x2E80 ? 0.5f : 1f) * size;
                    if (wrapWidth > 0f && w > 0f && w + cw > wrapWidth) { width = Mathf.Max(width, w); w = 0f; lineCount++; }
                    w += cw;
                    characterCount++;
                }
                width = Mathf.Max(width, w);
            }
            return new Vector2(width, lineCount * size * (st.lineSpacing > 0f ? st.lineSpacing : 1f));
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] protected string m_Text = "";
        [SerializeField] private Font m_Font;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private FontStyle m_FontStyle;
        [SerializeField] private TextAnchor m_Alignment;
        [SerializeField] private bool m_RichText = true;
        [SerializeField] private HorizontalWrapMode m_HorizontalOverflow;
        [SerializeField] private VerticalWrapMode m_VerticalOverflow;
        [SerializeField] private float m_LineSpacing = 1f;
        [SerializeField] private bool m_BestFit;
        [SerializeField] private int m_MinSize = 10;
        [SerializeField] private int m_MaxSize = 40;
        [SerializeField] private bool m_AlignByGeometry;
        private TextGenerator _generator;

        public virtual string text { get => m_Text; set { value ??= ""; if (m_Text == value) return; m_Text = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public Font font { get => m_Font; set { m_Font = value; SetAllDirty(); } }
        public int fontSize { get => m_FontSize; set { m_FontSize = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public FontStyle fontStyle { get => m_FontStyle; set { m_FontStyle = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public TextAnchor alignment { get => m_Alignment; set { m_Alignment = value; SetVerticesDirty(); } }
        public bool supportRichText { get => m_RichText; set { m_RichText = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public HorizontalWrapMode horizontalOverflow { get => m_HorizontalOverflow; set { m_HorizontalOverflow = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public VerticalWrapMode verticalOverflow { get => m_VerticalOverflow; set { m_VerticalOverflow = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public float lineSpacing { get => m_LineSpacing; set { m_LineSpacing = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public bool resizeTextForBestFit { get => m_BestFit; set { m_BestFit = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public int resizeTextMinSize { get => m_MinSize; set { m_MinSize = value; SetVerticesDirty(); } }
        public int resizeTextMaxSize { get => m_MaxSize; set { m_MaxSize = value; SetVerticesDirty(); } }
        public bool alignByGeometry { get => m_AlignByGeometry; set { m_AlignByGeometry = value; SetVerticesDirty(); } }
        /// <summary>
        /// Fixed at 1 in this stub, while Unity derives it from the canvas scale factor and the
        /// font.
        /// </summary>
        public float pixelsPerUnit => 1f;
        public TextGenerator cachedTextGenerator => _generator ??= new TextGenerator();

        public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new TextGenerationSettings
        {
            font = font, color = color, fontSize = fontSize, lineSpacing = lineSpacing, richText = supportRichText,
            scaleFactor = 1f, fontStyle = fontStyle, textAnchor = alignment, alignByGeometry = alignByGeometry,
            resizeTextForBestFit = resizeTextForBestFit, resizeTextMinSize = resizeTextMinSize, resizeTextMaxSize = resizeTextMaxSize,
            updateBounds = true, verticalOverflow = verticalOverflow, horizontalOverflow = horizontalOverflow,
            generationExtents = extents, pivot = rectTransform != null ? rectTransform.pivot : new Vector2(0.5f, 0.5f),
        };

        public virtual float minWidth => 0f;
        public virtual float preferredWidth => cachedTextGenerator.GetPreferredWidth(m_Text, GetGenerationSettings(Vector2.zero));
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float preferredHeight
            => cachedTextGenerator.GetPreferredHeight(m_Text, GetGenerationSettings(new Vector2(rectTransform != null ? rectTransform.rect.width : 0f, 0f)));
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }

        // 每個可見字元一個四邊形，由矩形左上角逐字排列
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            // This stub draws even without a font and ignores alignment, wrapping, rich-text tags
            // and best fit, unlike Unity, which draws nothing with no font and lays out glyphs
            // through its TextGenerator.
            if (string.IsNullOrEmpty(m_Text)) return;
            var r = rectTransform != null ? rectTransform.rect : default;
            float size = fontSize, x = r.xMin, y = r.yMax;
            foreach (var c in m_Text)
            {
                if (c == '\n') { x = r.xMin; y -= size * lineSpacing; continue; }
                float w = (c < 0x2E80 ? 0.5f : 1f) * size;
                if (!char.IsWhiteSpace(c)) AddQuad(vh, new Rect(x, y - size, w, size), color);
                x += w;
            }
        }
    }
}
