/*
 * Builds at runtime, under a result screen's frame node, a summary block with a pace line, four
 * metric cells in two columns, a foot row (club rank, a valid check or cross, runs left) and
 * optional note lines. Setup must run first to capture the reward row, the text template and the
 * frame; Show then reads the cached result, and Refresh fills every node, creating the nodes on
 * first use by cloning the template. While the block is showing, parse-result events from EventMGR
 * refresh it again and raise ResultReceived. Layout sizes the block from its notes, grows the
 * frame's background and moves the reward row below the frame; Hide and the empty-result path undo
 * both moves. A static counter tracks how many instances are showing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using Lobby;
using QUAMEDOR;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using Utility.Event;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 俱乐部集团赛结算弹窗的情报块：
    ///   pace_line → 4 个指标 → 俱乐部排名 / 有效 / 剩余回合，外加备注行。
    /// 挂在 ResultFraction 的 img_OverBackground1 下，坐标以该节点为根。
    /// </summary>
    public class ClubRaceGroupResultSummary
        : MonoBehaviour, IEventListener<ClubRaceGroupResultEvent>
    {
        // 块几何
        private const float PanelWidth = 873f;
        /// <summary>
        /// Nodes are anchored at the panel's top center with a left pivot, so x is the left edge
        /// measured from center: the left column spans -441 to -31 and the right column (x 22,
        /// width 410) spans 22 to 432.
        /// </summary>
        private const float ContentLeft = -441f;
        private const float RightColumnX = 22f;
        private const float MidLineX = -4f;
        private const float MetricWidth = 410f;
        /// <summary>
        /// All vertical values in this block are distances down from the panel top; Place and
        /// SetTopLeft negate them into anchored y.
        /// </summary>
        private const float PaceLineTop = 15f;
        private const float PaceLineHeight = 68f;
        private const int PaceLineFontSize = 44;
        private const float DividerTopY = 97f;
        private const float DividerBottomY = 374f;
        /// <summary>
        /// The vertical divider between the columns runs from 117 to 351, a height of 234.
        /// </summary>
        private const float MidLineTop = 117f;
        private const float MidLineBottom = 351f;
        private const float DividerThickness = 2f;
        private const float MetricRow1Top = 115f;
        private const float MetricRow2Top = 241f;
        private const float MetricLabelHeight = 42f;
        /// <summary>
        /// Unsplit value cells start 46 below their label; for row 2 that is 241 + 46 + 64 = 351,
        /// ending on the mid line's bottom.
        /// </summary>
        private const float MetricValueOffset = 46f;
        private const float MetricValueHeight = 64f;

        // 拆行时标签、限定词与数值的位置
        private const float SplitLabelOffset = -4f;
        /// <summary>
        /// For the split cell the label moves up 4, the qualifier sits 25 down and the value 59
        /// down; with row 2 that gives label 237, qualifier 266 and value 300 to 351, the same
        /// bottom edge as an unsplit cell.
        /// </summary>
        private const float SplitQualifierOffset = 25f;
        private const float SplitLabelHeight = 30f;
        private const float SplitValueOffset = 59f;
        private const float SplitValueHeight = 51f;
        /// <summary>需要拆行的指标格序。</summary>
        private const int SplitMetricIndex = 3;

        // 标签中限定词的起始符号
        private const string QualifierMark = "(";
        /// <summary>标签字号按语种：中文 32，英文 26。</summary>
        private const int LabelFontSizeZh = 32;
        private const int LabelFontSizeEn = 26;
        /// <summary>
        /// Compared by plain string equality with the selected locale's code, so only a code of
        /// exactly "en" picks the English sizes and the split label.
        /// </summary>
        private const string EnglishLocaleCode = "en";

        private const int ValueFontSize = 44;

        // 脚部一行（俱乐部排名 / 有效 / 剩余回合）
        private const float FootColumnWidth = 282f;
        /// <summary>
        /// The foot labels occupy 396 to 438 and the foot values 440 to 500.
        /// </summary>
        private const float FootLabelTop = 396f;
        private const float FootLabelHeight = 42f;
        private const float FootValueTop = 440f;
        private const float FootValueHeight = 60f;

        // 排名脚
        private const float RankValueWidth = 182f;
        /// <summary>
        /// The rank value spans -441 to -259, leaving room for the change mark that starts at -261.
        /// </summary>
        private const int RankValueFontSize = 43;

        // ▲▼ 名次变化
        private const float RankChangeX = -261f;
        /// <summary>
        /// The change mark spans 450 to 496, inside the foot value band.
        /// </summary>
        private const float RankChangeTop = 450f;
        private const float RankChangeWidth = 95f;
        private const float RankChangeHeight = 46f;
        private const int RankChangeFontSize = 29;
        /// <summary>
        /// Each mark is followed by the absolute rank difference, e.g. "▲3".
        /// </summary>
        private const string RankUpMark = "▲";
        private const string RankDownMark = "▼";

        // 有效标记：对勾/叉图标
        private const float EntryIconX = -133f;
        /// <summary>
        /// The icon's left edge (-133) sits 8 units inside the second foot column, which starts at
        /// -141.
        /// </summary>
        private const float EntryIconTop = 443f;
        private const float EntryIconSize = 52f;

        // 备注行
        private const float NoteDividerY = 511f;
        /// <summary>
        /// Notes begin 13 below the note divider; the divider itself is shown only when there is at
        /// least one note.
        /// </summary>
        private const float NoteTop = 524f;
        private const int NoteFontSize = 26;
        /// <summary>
        /// Minimum height for each note, used when the measured preferred height is smaller.
        /// </summary>
        private const float NoteLineHeight = 31f;
        private const float NoteBottomPadding = 58f;

        /// <summary>
        /// Block height used when there are no notes; with one single-line note the height is
        /// instead 524 + 31 + 58 = 613.
        /// </summary>
        private const float BlockHeightNoNote = 517f;

        // 模式名块，盖在背景图的标题位置上
        private const float ModeLabelCenterX = 300f;
        private const float ModeLabelCenterAbove = 47f;
        private const float ModeLabelWidth = 350f;
        private const float ModeLabelHeight = 64f;
        private const int ModeLabelFontSize = 43;

        /// <summary>
        /// Vertical gap kept between the frame's bottom and the top of the reward row after it is
        /// moved.
        /// </summary>
        private const float BlockGap = 16f;

        /// <summary>无 nickname 锚点时的默认顶距。</summary>
        private const float DefaultContentTop = 190f;

        /// <summary>名次变化动画的延迟。</summary>
        private const float OvertakeDelay = 0.6f;

        /// <summary>
        /// Target ID given to the medal reward entry that AppendMedalAward adds.
        /// </summary>
        private const string MedalTargetID = "0";

        /// <summary>
        /// The inner fill uses radius 9 - 3 = 6 and is inset by 3, so the dark border stays 3 wide
        /// around the curve.
        /// </summary>
        private const float EntryFrameRadius = 9f;
        private const float EntryFrameBorder = 3f;
        private const float EntryGlyphThickness = 5f;

        private static readonly Color LabelColor = new Color32(101, 118, 130, 255);   // #657682
        private static readonly Color ValueColor = new Color32(53, 53, 53, 255);      // #353535
        private static readonly Color PositiveColor = new Color32(57, 121, 74, 255);  // #39794A
        private static readonly Color NegativeColor = new Color32(189, 75, 80, 255);  // #BD4B50
        /// <summary>
        /// Reaches only the pace line: when MatchM is 0 the metric cells use ValueColor instead.
        /// </summary>
        private static readonly Color ZeroColor = new Color32(78, 115, 148, 255); // #4E7394
        /// <summary>
        /// Used for the outcome and refund notes; the daily-floor note uses LabelColor.
        /// </summary>
        private static readonly Color HighlightColor = new Color(0.86f, 0.56f, 0.05f, 1f);
        private static readonly Color DividerColor = new Color32(212, 221, 224, 255); // #D4DDE0
        private static readonly Color EntryFrameColor = new Color32(53, 53, 53, 255);   // #353535
        private static readonly Color EntryInnerColor = new Color32(253, 253, 253, 255); // #FDFDFD
        private static readonly Color EntryValidColor = new Color32(25, 145, 49, 255);  // #199131
        private static readonly Color EntryInvalidColor = new Color32(228, 88, 88, 255); // #E45858
        /// <summary>
        /// Foot column left edges at -441, -141 and 159; each is 282 wide, so the last ends at 441.
        /// </summary>
        private static readonly float[] FootColumnX = { ContentLeft, ContentLeft + 300f, ContentLeft + 600f };

        /// <summary>
        /// Sized to the four metric cells and three foot cells that EnsurePanel creates; _notes
        /// instead grows on demand in Layout.
        /// </summary>
        private readonly Text[] _metricLabels = new Text[4];
        private readonly Text[] _metricValues = new Text[4];
        private readonly Text[] _footLabels = new Text[3];
        private readonly List<Text> _notes = new List<Text>();

        private RectTransform _panel;
        private RectTransform _resultAward;
        /// <summary>
        /// Captured once in Setup; every relayout starts from it, so offsets don't pile up across
        /// refreshes.
        /// </summary>
        private Vector2 _awardOriginPos;
        private Text _template;
        private RectTransform _frameAbove;
        /// <summary>
        /// May be null when the frame node lacks the component; every use checks for it.
        /// </summary>
        private ClubRaceGroupResultFractionModule _fraction;
        /// <summary>
        /// Keeps ShowingCount changes paired, so repeated Show or Hide calls count once.
        /// </summary>
        private bool _isShowing;
        private Tween _overtakeTween;

        private Text _paceLine;
        // 拆行时的限定词行
        private Text _metricQualifier;
        /// <summary>
        /// Filled with the final rank by Refresh, or first with the old rank while the overtake
        /// animation runs.
        /// </summary>
        private Text _rankValue;
        private Text _rankChange;
        private Text _runsLeftValue;

        // 有效标记（按 result.IsValid 显示勾或叉）
        private ResultShapeGraphic _entryCheck;
        private ResultShapeGraphic _entryCross;
        private RectTransform _noteDivider;
        /// <summary>
        /// Cloned from the template directly rather than through GetOrCreate, and centered on its
        /// own pivot.
        /// </summary>
        private Text _modeLabel;
        /// <summary>收到结算结果后触发。</summary>
        public event Action<ClubRaceGroupResult> ResultReceived;
        /// <summary>当前可见的块数量。</summary>
        public static int ShowingCount { get; private set; }

        /// <summary>
        /// Subscribed for the whole lifetime; OnEventTrigger drops events while the block is
        /// hidden.
        /// </summary>
        private void Awake()
        {
            EventMGR.Subscribe(this);
        }

        /// <summary>
        /// Kills any running rank animation and takes this instance out of ShowingCount if it is
        /// destroyed while showing.
        /// </summary>
        private void OnDestroy()
        {
            EventMGR.UnSubscribe(this);
            _overtakeTween?.Kill();
            if (_isShowing) ShowingCount--;
        }

        /// <summary>
        /// 传入结算预制体的节点引用。
        /// </summary>
        public void Setup(GameObject resultFraction, GameObject resultAward)
        {
            // resultAward must carry a RectTransform; its current position becomes the origin that
            // Hide and Layout restore.
            _resultAward = resultAward.GetComponent<RectTransform>();
            _awardOriginPos = _resultAward.anchoredPosition;
            // 以 txt_Title 作为文本模板，找不到时退回任一子文本
            Transform title = resultAward.transform.Find("obj_title/txt_Title");
            _template = title != null ? title.GetComponent<Text>() : null;
            if (_template == null)
                _template = resultAward.GetComponentInChildren<Text>(true);
            // Falls back to the fraction root when the background node is absent; the cast
            // requires whichever node is used to be a RectTransform.
            Transform over = resultFraction.transform.Find("img_OverBackground1");
            _frameAbove = (RectTransform)(over != null ? over : resultFraction.transform);
            // Supplies the nickname anchor, background base height and extra-height setter that
            // Layout and ContentTopInFrame use.
            _fraction = _frameAbove.GetComponent<ClubRaceGroupResultFractionModule>();
        }

        public void Show()
        {
            // Counts the instance only on the hidden-to-shown transition.
            if (!_isShowing) ShowingCount++;
            _isShowing = true;
            // A null cached result makes Refresh hide the panel instead of building it.
            Refresh(Singleton<CacheData>.Inst.ClubRaceGroupResult);
        }

        /// <summary>隐藏块并还原奖励排位置。</summary>
        public void Hide()
        {
            // Mirrors Show's counting, then undoes everything Layout moved: panel hidden, reward
            // row back at its origin, extra background height at zero.
            if (_isShowing) ShowingCount--;
            _isShowing = false;
            _overtakeTween?.Kill();
            if (_panel != null) _panel.gameObject.SetActive(false);
            if (_resultAward != null) _resultAward.anchoredPosition = _awardOriginPos;
            if (_fraction != null) _fraction.SetOverBackgroundExtraHeight(0);
        }

        public void OnEventTrigger(ClubRaceGroupResultEvent events)
        {
            // Only parse-result events while showing refresh the block, and ResultReceived fires
            // after the nodes already hold the new values.
            if (!_isShowing) return;
            if (events.Type != ClubRaceGroupResultEvent.EventType.ParseResult) return;
            Refresh(events.Result);
            ResultReceived?.Invoke(events.Result);
        }

        /// <summary>
        /// 有勋章入账时追加一条勋章奖励；已有同类型条目则不再追加。
        /// </summary>
        public static bool AppendMedalAward(List<ResultAward> awards, ClubRaceGroupResult result)
        {
            // Returns false, adding nothing, for a null list or result or a medal gain of zero or
            // less.
            if (awards == null || result == null || result.MedalAdd <= 0) return false;
            foreach (ResultAward award in awards)
            {
                // Duplicates are detected by PrizeType only, so any existing medal entry, whatever
                // its amount or target, blocks the append.
                if (award != null && award.PrizeType == "ClubRaceMedal") return false;
            }
            awards.Add(new ResultAward
            {
                PrizeType = "ClubRaceMedal",
                TargetID = MedalTargetID,
                Amount = (int)Math.Min(result.MedalAdd, int.MaxValue)
            });
            return true;
        }

        /// <summary>
        /// 异常结局（对手缺席/对手弃赛/自己弃赛）的备注。
        /// </summary>
        public static string OutcomeNote(int outcome)
        {
            // Outcomes other than 4, 5 and 6 return null, and Refresh then adds no outcome note.
            switch (outcome)
            {
                case 4: return SocietiesRaceGroupDefine.ResultOpponentAbsent.Get();
                case 5: return SocietiesRaceGroupDefine.ResultOpponentForfeit.Get();
                case 6: return SocietiesRaceGroupDefine.ResultSelfForfeit.Get();
                default: return null;
            }
        }

        public static bool ShowRefundedNote(ClubRaceGroupResult result)
        {
            // The refund note is suppressed for outcome 4, which OutcomeNote already maps to the
            // opponent-absent note; result must not be null.
            return result.RunRefunded && result.Outcome != 4;
        }

        /// <summary>
        /// 金句行：配速 + 胜/负/平 + 带符号的 matchM。
        /// </summary>
        public static string PaceLine(ClubRaceGroupResult result)
        {
            // 对手弃赛按胜，自己弃赛按负
            string resultWord;
            // Outcomes 1 and 5 read as a win, 2 and 6 as a loss and 3 as a tie; any other value
            // returns null, which hides the pace line.
            switch (result.Outcome)
            {
                case 1: case 5: resultWord = SocietiesRaceGroupDefine.ResultWin.Get(); break;
                case 2: case 6: resultWord = SocietiesRaceGroupDefine.ResultLose.Get(); break;
                case 3: resultWord = SocietiesRaceGroupDefine.ResultTie.Get(); break;
                default: return null;
            }

            // The pace is passed through ClampPace before it indexes PaceName.
            string paceName = ClubRaceGroupPaceDefine.PaceName[
                ClubRaceGroupPaceDefine.ClampPace(result.Pace)].Get();
            return SocietiesRaceGroupDefine.ResultPaceLine.Format(
                paceName, resultWord, SocietiesRaceGroupDefine.SignedNumber(result.MatchM));
        }

        /// <summary>「名次 N」/「名次 --」（未参赛）。</summary>
        public static string RankText(int rank)
        {
            // Zero or negative ranks show the no-rank text.
            return rank > 0 ? SocietiesRaceGroupDefine.MyRank.Format(rank)
                            : SocietiesRaceGroupDefine.MyRankNone.Get();
        }

        /// <summary>
        /// 按数值符号配色：正绿、负红、0 为深灰。
        /// </summary>
        public static Color SignColor(long value)
        {
            // Zero gets ValueColor, the same dark grey as the plain values.
            return value > 0 ? PositiveColor
                : value < 0 ? NegativeColor
                : ValueColor;
        }

        // ---- 构建 -------------------------------------------------------

        private void Refresh(ClubRaceGroupResult result)
        {
            // Without a result or a text template, nothing can be shown or cloned. The panel is
            // hidden, the reward row goes back to its origin and the frame to its base height.
            if (result == null || _template == null)
            {
                if (_panel != null) _panel.gameObject.SetActive(false);
                if (_resultAward != null) _resultAward.anchoredPosition = _awardOriginPos;
                if (_fraction != null) _fraction.SetOverBackgroundExtraHeight(0);
                return;
            }

            // Creates the nodes on the first call only; the previous animation is killed so its
            // delayed callback can't overwrite the new rank text.
            EnsurePanel();
            _overtakeTween?.Kill();

            // Trace: MatchM 120 with ContribDelta 80 gives green for both; ContribDelta -5 makes
            // contribution red; MatchM -10 with ContribDelta 0 makes contribution red too, since
            // only a zero MatchM falls back to ValueColor.
            Color matchColor = result.MatchM > 0 ? PositiveColor
                : result.MatchM < 0 ? NegativeColor : ZeroColor;
            Color contribColor = result.ContribDelta < 0 ? NegativeColor
                : result.MatchM == 0 ? ValueColor : matchColor;

            string paceLine = PaceLine(result);
            _paceLine.gameObject.SetActive(paceLine != null);
            if (paceLine != null)
            {
                _paceLine.text = paceLine;
                _paceLine.color = matchColor;
            }

            // Cell order matters: cell 3 (round contribution) is the only one ApplyLabelLayout may
            // split.
            SetMetric(0, SocietiesRaceGroupDefine.ResultMatchM.Get(),
                      SocietiesRaceGroupDefine.Meters(result.MatchM, true),
                      result.MatchM == 0 ? ValueColor : matchColor);
            SetMetric(1, SocietiesRaceGroupDefine.ResultContrib.Get(),
                      SocietiesRaceGroupDefine.Meters(result.ContribDelta, true), contribColor);
            SetMetric(2, SocietiesRaceGroupDefine.ResultRoundNet.Get(),
                      SocietiesRaceGroupDefine.Meters(result.RoundNetBefore, false) + " → "
                      + SocietiesRaceGroupDefine.Meters(result.RoundNetAfter, false), ValueColor);
            SetMetric(3, SocietiesRaceGroupDefine.ResultRoundContrib.Get(),
                      SocietiesRaceGroupDefine.Meters(result.RoundContribAfter, false), ValueColor);

            // Every label is written before ApplyLabelLayout runs, because the split reads and
            // rewrites cell 3's label text; SetMetric restores the full text on each refresh, so
            // the split is always recomputed from it.
            _footLabels[0].text = SocietiesRaceGroupDefine.ResultClubRank.Get();
            _footLabels[1].text = SocietiesRaceGroupDefine.ResultValid.Get();
            _footLabels[2].text = RunsLeftLabel();
            // A missing selected locale counts as not English.
            var selectedLocale = LocalizationSettings.SelectedLocale;
            string langCode = selectedLocale != null ? selectedLocale.Identifier.Code : null;
            ApplyLabelLayout(langCode == EnglishLocaleCode);

            // Starts with the final rank and the change mark hidden; PlayOvertake replaces this
            // when the rank moved.
            _rankValue.text = RankText(result.ClubRankAfter);
            _rankValue.color = ValueColor;
            _rankChange.gameObject.SetActive(false);
            _runsLeftValue.text = RunsLeftValue(result.RunsLeft);
            // Exactly one of the two glyphs is active, chosen by IsValid.
            _entryCheck.gameObject.SetActive(result.IsValid);
            _entryCross.gameObject.SetActive(!result.IsValid);

            _modeLabel.text = SocietiesRaceGroupDefine.Title.Get();

            // Notes appear in a fixed order: outcome, refund, then the daily-floor note, which is
            // added whenever the credited contribution differs from MatchM.
            var notes = new List<(string, Color)>();
            string outcomeNote = OutcomeNote(result.Outcome);
            if (outcomeNote != null) notes.Add((outcomeNote, HighlightColor));
            if (ShowRefundedNote(result))
                notes.Add((SocietiesRaceGroupDefine.ResultRunRefunded.Get(), HighlightColor));
            if (result.ContribDelta != result.MatchM)
                notes.Add((SocietiesRaceGroupDefine.ResultDailyFloor.Get(), LabelColor));
            Layout(notes);

            // Animates only when both ranks are positive; a change from or to no rank keeps the
            // static final rank.
            if (result.IsRankChanged && result.ClubRankBefore > 0 && result.ClubRankAfter > 0)
                PlayOvertake(result.ClubRankBefore, result.ClubRankAfter);
        }

        private void SetMetric(int index, string label, string value, Color color)
        {
            _metricLabels[index].text = label;
            _metricValues[index].text = value;
            _metricValues[index].color = color;
        }

        /// <summary>
        /// 按语种设定标签字号并摆放指标格；英文下带括号限定词的标签拆成两行。
        /// </summary>
        private void ApplyLabelLayout(bool isEnglish)
        {
            // All cells are re-placed on every call because an earlier split moved cell 3's label
            // and value.
            int labelSize = isEnglish ? LabelFontSizeEn : LabelFontSizeZh;
            for (int i = 0; i < _metricLabels.Length; i++)
            {
                float x = MetricColumnX(i);
                float top = MetricRowTop(i);
                _metricLabels[i].fontSize = labelSize;
                Place(_metricLabels[i].rectTransform, x, -top,
                      MetricWidth, MetricLabelHeight);
                Place(_metricValues[i].rectTransform, x, -(top + MetricValueOffset),
                      MetricWidth, MetricValueHeight);
            }

            foreach (Text cell in _footLabels) cell.fontSize = labelSize;
            _metricQualifier.fontSize = labelSize;

            Text metric = _metricLabels[SplitMetricIndex];
            // The split needs English text with "(" after the first character; e.g. "Contrib
            // (round)" gives 8, while a label starting with "(" gives 0 and stays whole.
            int qualifierAt = isEnglish && !string.IsNullOrEmpty(metric.text)
                ? metric.text.IndexOf(QualifierMark, StringComparison.Ordinal) : -1;
            bool split = qualifierAt > 0;
            _metricQualifier.gameObject.SetActive(split);
            if (!split) return;

            float splitX = MetricColumnX(SplitMetricIndex);
            float splitTop = MetricRowTop(SplitMetricIndex);
            // Trace: "Contrib (round)" becomes the qualifier "(round)" and the label "Contrib".
            _metricQualifier.text = metric.text.Substring(qualifierAt).Trim();
            metric.text = metric.text.Substring(0, qualifierAt).Trim();
            // The split label is 30 high instead of 42, making room for the qualifier line beneath
            // it.
            Place(metric.rectTransform, splitX, -(splitTop + SplitLabelOffset),
                  MetricWidth, SplitLabelHeight);
            Place(_metricQualifier.rectTransform, splitX, -(splitTop + SplitQualifierOffset),
                  MetricWidth, SplitLabelHeight);
            Place(_metricValues[SplitMetricIndex].rectTransform, splitX,
                  -(splitTop + SplitValueOffset), MetricWidth, SplitValueHeight);
        }
        /// <summary>指标格 0,1,2,3 → 左列/右列。</summary>
        private static float MetricColumnX(int index)
        {
            // Even cells go to the left column, odd cells to the right.
            return index % 2 == 0 ? ContentLeft : RightColumnX;
        }

        /// <summary>指标格 0,1 → 第一行，2,3 → 第二行。</summary>
        private static float MetricRowTop(int index)
        {
            // Cells 0 and 1 form the first row, 2 and 3 the second.
            return index < 2 ? MetricRow1Top : MetricRow2Top;
        }

        private static string RunsLeftLabel() { return SocietiesRaceGroupDefine.RoundLeft.Get(); }
        private static string RunsLeftValue(int runsLeft) {
            // Negative counts show as 0.
            int count = Mathf.Max(0, runsLeft);
            string number = count.ToString(CultureInfo.InvariantCulture);
            string format = SocietiesRaceGroupDefine.RoundLeftCount.Get();
            // Returns the bare number when the format is empty, lacks "{0}" or starts with it;
            // otherwise text before the placeholder is dropped, e.g. "剩余{0}次" with 3 gives "3次".
            int placeholderAt = string.IsNullOrEmpty(format) ? -1 : format.IndexOf("{0}", StringComparison.Ordinal);
            if (placeholderAt <= 0) return number;
            return format.Substring(placeholderAt).Replace("{0}", number).Trim();
        }

        /// <summary>自顶向下排版备注，按实际高度设定块高并下移奖励排。</summary>
        private void Layout(List<(string, Color)> notes)
        {
            float y = NoteTop;
            // Runs to the larger count so pooled notes left over from a longer earlier list are
            // hidden instead of removed.
            for (int i = 0; i < Mathf.Max(notes.Count, _notes.Count); i++)
            {
                // With index equal to the pool size a new note is appended, so the pool stays
                // indexed 0 to n-1.
                Text note = GetOrCreate(_notes, i, "race_note", TextAnchor.MiddleLeft, NoteFontSize);
                note.gameObject.SetActive(i < notes.Count);
                if (i >= notes.Count) continue;

                note.text = notes[i].Item1;
                note.color = notes[i].Item2;
                note.horizontalOverflow = HorizontalWrapMode.Wrap;
                // Width is fixed to the panel and height starts at 0 so the preferred height can
                // be measured at that width with wrapping on.
                Place(note.rectTransform, ContentLeft, -y, PanelWidth, 0);
                float h = Mathf.Max(LayoutUtility.GetPreferredHeight(note.rectTransform),
                                    NoteLineHeight);
                note.rectTransform.sizeDelta = new Vector2(PanelWidth, h);
                // Trace: two single-line notes give y = 524 + 31 + 31 = 586 and a block height of
                // 586 + 58 = 644.
                y += h;
            }
            _noteDivider.gameObject.SetActive(notes.Count > 0);

            float blockHeight = notes.Count > 0 ? y + NoteBottomPadding : BlockHeightNoNote;
            // Distance from the frame top to where the block starts, below the nickname node when
            // there is one.
            float contentTop = ContentTopInFrame();
            _panel.sizeDelta = new Vector2(PanelWidth, blockHeight);
            _panel.anchoredPosition = new Vector2(0, -contentTop);
            _modeLabel.rectTransform.anchoredPosition =
                new Vector2(ModeLabelCenterX, contentTop + ModeLabelCenterAbove);
            _panel.gameObject.SetActive(true);

            // The background grows by however far the block bottom (contentTop + blockHeight)
            // reaches past its base height.
            if (_fraction != null)
                _fraction.SetOverBackgroundExtraHeight(contentTop + blockHeight
                    - _fraction.OverBackgroundBaseHeight);

            if (_resultAward != null)
            {
                // Resetting to the origin before measuring makes the shift depend only on the
                // original position, not on a previous refresh.
                _resultAward.anchoredPosition = _awardOriginPos;
                float oldTop = TopInParent(_resultAward, transform);
                // Both edges are in this component's space; the row is moved so its top sits
                // BlockGap below the frame's bottom.
                float newTop = BottomInParent(_frameAbove, transform) - BlockGap;
                _resultAward.anchoredPosition = _awardOriginPos + new Vector2(0, newTop - oldTop);
            }
        }

        /// <summary>
        /// 以 nickname 节点底边为内容顶，换算成距 FrameAbove 顶部的距离。
        /// </summary>
        private float ContentTopInFrame()
        {
            // Without a fraction module or nickname node the fixed default top of 190 is used.
            RectTransform anchor = _fraction != null ? _fraction.NickNameRect : null;
            if (anchor == null) return DefaultContentTop;

            // Starts from the anchor's bottom edge relative to its own pivot and adds each node's
            // pivot offset up to the frame, giving that edge in the frame's local space.
            float y = anchor.rect.yMin;
            for (var t = anchor; t != null && t != _frameAbove;
                 t = t.parent as RectTransform)
            {
                y += PivotYInParent(t);
            }
            // Frame top minus the anchor's bottom is the downward distance the panel is offset by.
            return _frameAbove.rect.yMax - y;
        }

        private static float PivotYInParent(RectTransform t)
        {
            // Under a plain Transform parent the local y is used as is.
            if (!(t.parent is RectTransform parent)) return t.localPosition.y;

            Rect rect = parent.rect;
            // Parent bottom plus the anchor reference point (anchors blended by pivot) times
            // parent height plus anchoredPosition gives the pivot's y in the parent's space; e.g.
            // anchors 0 to 1, pivot 0.5 and a parent of height 200 from -100 give just
            // anchoredPosition.y.
            return rect.yMin + Mathf.Lerp(t.anchorMin.y, t.anchorMax.y, t.pivot.y) * rect.height
                   + t.anchoredPosition.y;
        }

        /// <summary>
        /// 名次变化动画：先显示旧名次，延迟后切到新名次并弹出 ▲▼。
        /// </summary>
        private void PlayOvertake(int before, int after)
        {
            _rankValue.text = RankText(before);
            // A smaller rank number is better: 5 to 2 shows "▲3" in green, 2 to 5 "▼3" in red.
            bool up = after < before;
            _rankChange.text = (up ? RankUpMark : RankDownMark)
                + Mathf.Abs(before - after).ToString(CultureInfo.InvariantCulture);
            _rankChange.color = up ? PositiveColor : NegativeColor;

            RectTransform mark = _rankChange.rectTransform;
            // Resets the scale so a punch cut short by a previous kill doesn't leave the mark
            // enlarged.
            mark.localScale = Vector3.one;
            // Waits 0.6 s showing the old rank, then switches to the new rank, reveals the mark
            // and punches its scale by 0.3 over 0.45 s with 6 vibrations; SetLink ties the
            // sequence to this object's lifetime.
            _overtakeTween = DOTween.Sequence()
                .AppendInterval(OvertakeDelay)
                .AppendCallback(() =>
                {
                    _rankValue.text = RankText(after);
                    _rankChange.gameObject.SetActive(true);
                })
                .Append(mark.DOPunchScale(Vector3.one * 0.3f, 0.45f, 6, OvertakeDelay))
                .SetLink(gameObject);
        }

        // ---- 节点构造 ---------------

        private void EnsurePanel()
        {
            // Builds once; needs Setup first, since nodes are parented to _frameAbove and cloned
            // from _template.
            if (_panel != null) return;

            var go = new GameObject("race_ResultSummary", typeof(RectTransform));
            _panel = (RectTransform)go.transform;
            _panel.SetParent(_frameAbove, false);
            _panel.anchorMin = _panel.anchorMax = new Vector2(0.5f, 1f);
            _panel.pivot = new Vector2(0.5f, 1f);
            // Last sibling draws over the frame's other children.
            _panel.SetAsLastSibling();

            CreateLine("race_line_top", ContentLeft, DividerTopY, PanelWidth, DividerThickness);
            CreateLine("race_line_bottom", ContentLeft, DividerBottomY, PanelWidth, DividerThickness);
            // Centered on MidLineX: x = -4 - 1 = -5 with width 2, covering -5 to -3.
            CreateLine("race_line_mid", MidLineX - DividerThickness / 2f,
                       MidLineTop, DividerThickness, MidLineBottom - MidLineTop);
            _noteDivider = CreateLine("race_line_note", ContentLeft, NoteDividerY,
                                      PanelWidth, DividerThickness);

            _paceLine = CreateText("race_pace", TextAnchor.MiddleCenter, PaceLineFontSize,
                                   ContentLeft, PaceLineTop, PanelWidth, PaceLineHeight);

            // These positions are provisional; ApplyLabelLayout re-places every cell on each
            // refresh.
            for (int i = 0; i < _metricLabels.Length; i++)
            {
                float x = MetricColumnX(i);
                float top = MetricRowTop(i);
                _metricLabels[i] = CreateText($"race_lbl_{i}", TextAnchor.MiddleLeft,
                                              LabelFontSizeZh, x, top,
                                              MetricWidth, MetricLabelHeight);
                _metricLabels[i].color = LabelColor;
                _metricValues[i] = CreateText($"race_val_{i}", TextAnchor.MiddleLeft, ValueFontSize,
                                              x, top + MetricValueOffset,
                                              MetricWidth, MetricValueHeight);
            }
            // 拆行的限定词行，默认隐藏
            _metricQualifier = CreateText("race_lbl_qualifier", TextAnchor.MiddleLeft,
                                          LabelFontSizeEn,
                                          MetricColumnX(SplitMetricIndex),
                                          MetricRowTop(SplitMetricIndex) + SplitQualifierOffset,
                                          MetricWidth, SplitLabelHeight);
            _metricQualifier.color = LabelColor;
            _metricQualifier.gameObject.SetActive(false);

            // Three foot labels, one per FootColumnX entry.
            for (int i = 0; i < _footLabels.Length; i++)
            {
                _footLabels[i] = CreateText($"race_foot_{i}", TextAnchor.MiddleLeft, LabelFontSizeZh,
                                            FootColumnX[i], FootLabelTop,
                                            FootColumnWidth, FootLabelHeight);
                _footLabels[i].color = LabelColor;
            }
            _rankValue = CreateText("race_rank", TextAnchor.MiddleLeft, RankValueFontSize,
                                    FootColumnX[0], FootValueTop, RankValueWidth, FootValueHeight);

            // ▲▼ 默认隐藏，名次变化时才显示
            _rankChange = CreateText("race_rank_change", TextAnchor.MiddleLeft,
                                     RankChangeFontSize, RankChangeX, RankChangeTop,
                                     RankChangeWidth, RankChangeHeight);

            _runsLeftValue = CreateText("race_runs_left", TextAnchor.MiddleLeft, ValueFontSize,
                                        FootColumnX[2], FootValueTop,
                                        FootColumnWidth, FootValueHeight);
            _runsLeftValue.color = ValueColor;

            BuildEntryIcon();

            // 模式名，盖在背景图标题位置
            _modeLabel = Instantiate(_template, _panel, false);
            _modeLabel.name = "race_mode";
            _modeLabel.raycastTarget = false;
            _modeLabel.alignment = TextAnchor.MiddleCenter;
            _modeLabel.fontSize = ModeLabelFontSize;
            _modeLabel.color = Color.white;
            _modeLabel.resizeTextForBestFit = false;
            _modeLabel.horizontalOverflow = HorizontalWrapMode.Overflow;
            _modeLabel.verticalOverflow = VerticalWrapMode.Overflow;
            var rt = _modeLabel.rectTransform;
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 1f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(ModeLabelWidth, ModeLabelHeight);
            _modeLabel.gameObject.SetActive(true);
        }

        /// <summary>
        /// 有效标记：圆角外框 + 内底，上叠对勾与叉两个图形。
        /// </summary>
        private void BuildEntryIcon()
        {
            // The frame is the parent of the inner fill and both glyphs, so all of them move with
            // the one SetTopLeft call.
            var frame = ResultShapeGraphic.Create(
                "race_entry", _panel, ResultShapeGraphic.ShapeType.RoundedRect,
                EntryFrameColor, EntryFrameRadius);
            SetTopLeft(frame.rectTransform, EntryIconX, EntryIconTop, EntryIconSize, EntryIconSize);

            var inner = ResultShapeGraphic.Create(
                "race_entry_inner", frame.transform, ResultShapeGraphic.ShapeType.RoundedRect,
                EntryInnerColor, EntryFrameRadius - EntryFrameBorder);
            Stretch(inner.rectTransform, EntryFrameBorder);

            // Both glyphs are built and stretched over the whole frame; Refresh activates only one
            // of them.
            _entryCheck = ResultShapeGraphic.Create(
                "race_entry_check", frame.transform, ResultShapeGraphic.ShapeType.Check,
                EntryValidColor, 0);
            _entryCheck.Thickness = EntryGlyphThickness;
            Stretch(_entryCheck.rectTransform, 0);

            _entryCross = ResultShapeGraphic.Create(
                "race_entry_cross", frame.transform, ResultShapeGraphic.ShapeType.Cross,
                EntryInvalidColor, 0);
            _entryCross.Thickness = EntryGlyphThickness;
            Stretch(_entryCross.rectTransform, 0);
        }

        private RectTransform CreateLine(string name, float x, float top, float width, float height)
        {
            // Divider lines are rounded-rect shapes with radius 0 in the divider color.
            Graphic line = ResultShapeGraphic.Create(
                name, _panel, ResultShapeGraphic.ShapeType.RoundedRect, DividerColor, 0);
            SetTopLeft(line.rectTransform, x, top, width, height);
            return line.rectTransform;
        }

        private Text CreateText(string name, TextAnchor alignment, int fontSize,
                                float x, float top, float width, float height)
        {
            // A null pool always creates a new clone named "{name}_0", renamed here to the plain
            // name.
            Text text = GetOrCreate(null, 0, name, alignment, fontSize);
            text.name = name;
            Place(text.rectTransform, x, -top, width, height);
            return text;
        }

        private Text GetOrCreate(List<Text> pool, int index, string prefix,
                                 TextAnchor alignment, int fontSize)
        {
            // Pooled texts are returned as they are, without re-applying alignment or font size.
            if (pool != null && index < pool.Count) return pool[index];

            Text text = Instantiate(_template, _panel, false);
            text.name = $"{prefix}_{index}";
            text.raycastTarget = false;
            text.alignment = alignment;
            text.fontSize = fontSize;
            text.resizeTextForBestFit = false;
            text.horizontalOverflow = HorizontalWrapMode.Overflow;
            text.verticalOverflow = VerticalWrapMode.Overflow;
            // 关闭模板上的描边/阴影等效果
            foreach (BaseMeshEffect fx in text.GetComponents<BaseMeshEffect>()) fx.enabled = false;

            var rt = text.rectTransform;
            // Top-center anchor with top-left pivot, the same as SetTopLeft, so Place's x and y
            // give the top-left corner relative to the panel's top center.
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 1f);
            rt.pivot = new Vector2(0f, 1f);
            text.gameObject.SetActive(true);
            // Adds to the pool only when one was passed; CreateText's nodes are kept in fields
            // instead.
            pool?.Add(text);
            return text;
        }

        /// <summary>
        /// Sets only position and size, relying on the anchors and pivot set at creation.
        /// </summary>
        private static void Place(RectTransform rt, float x, float y, float width, float height)
        {
            rt.anchoredPosition = new Vector2(x, y);
            rt.sizeDelta = new Vector2(width, height);
        }

        /// <summary>以左上角为基点放置节点。</summary>
        private static void SetTopLeft(RectTransform rt, float x, float top, float width, float height)
        {
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 1f);
            rt.pivot = new Vector2(0f, 1f);
            rt.anchoredPosition = new Vector2(x, -top);
            rt.sizeDelta = new Vector2(width, height);
        }

        /// <summary>
        /// Fills the parent, keeping the same inset on all four sides.
        /// </summary>
        private static void Stretch(RectTransform rt, float inset)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.offsetMin = new Vector2(inset, inset);
            rt.offsetMax = new Vector2(-inset, -inset);
        }

        /// <summary>
        /// Bottom edge of rt expressed in root's space.
        /// </summary>
        private static float BottomInParent(RectTransform rt, Transform root)
        {
            return rt.rect.yMin + OffsetInParent(rt, root);
        }

        private static float TopInParent(RectTransform rt, Transform root)
        {
            return rt.rect.yMax + OffsetInParent(rt, root);
        }

        /// <summary>
        /// Adds only each node's localPosition.y, so scale and rotation along the chain are not
        /// applied; if root is not an ancestor the walk continues to the top of the hierarchy.
        /// </summary>
        private static float OffsetInParent(Transform node, Transform root)
        {
            float y = 0;
            for (var t = node; t != null && t != root; t = t.parent)
                y += t.localPosition.y;
            return y;
        }
    }
}
