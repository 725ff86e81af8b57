/*
 * Shows society help text in two modes on one canvas: a small arrow bubble placed beside a target
 * rect, and a full-screen info card built from bulleted rows. The static Show and ShowInfo methods
 * pass a callback to LobbyCreate.Inst.CloneSocietiesTip, and that callback raises a
 * SocietiesTipEvent. The instance receives the event and runs ShowTip or ShowInfoPopup, and
 * SetInfoMode switches the node groups so only one mode is visible. The canvas hides on a HideTip
 * event, a SocietiesEvent CloseInfo, a LobbyEvent MenuChanged, or a click on the background or
 * mask. _infoShowing records whether the close-hint text is on SocietiesCloseHintStack, so that
 * every push is matched by exactly one pop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.Event;
using Utility.Extensions;
using Utility.Other;
using Utility.Singleton;
using Utility.UI;

namespace Lobby
{
	/// <summary>
	/// 商店說明 tooltip。
	/// 兩種模式：
	///   ShowTip  - 目標旁的小箭頭氣泡
	///   ShowInfo - 全版面點擊關閉的說明卡，依內容高度自動選卡片大小
	/// </summary>
	public class CanvasSocietiesTip : BaseUIController,
		IEventListener<SocietiesTipEvent>,
		IEventListener<SocietiesEvent>,
		IEventListener<LobbyEvent>
	{
		private const string LayoutNodeName = "Layout";
		private const string TooltipNodeName = "Tooltip";
		private const string BgNodeName = "img_Bg";
		private const string TxtDescNodeName = "txt_desc";
		private const string BackgroundCloseNodeName = "BackgroundCloseFullScreenScaler";
		//文字區寬 400px，超過折行
		private const float MaxTextWidth = 400f;
		/// <summary>
		/// ShowTip clamps the text width to the range 120 to 400, so a preferred width of 80
		/// becomes 120 and a width of 650 becomes 400.
		/// </summary>
		private const float MinTextWidth = 120f;
		/// <summary>
		/// TargetGap is the vertical space between the target and the bubble. EdgeMargin keeps the
		/// bubble away from the sides of the screen. ArrowSideInset is the offset PlaceNear uses
		/// when it switches to a side arrow.
		/// </summary>
		private const float TargetGap = 8f;
		private const float EdgeMargin = 16f;
		private const float ArrowSideInset = 96f;

		/// <summary>
		/// Set by ShowCanvas and HideCanvas, so other code can check whether the tip is open
		/// without holding a reference to it.
		/// </summary>
		public static bool IsOpened { get; private set; }

		//依方向選用：Up 向上箭頭 / Down 向下箭頭；Center 置中 / Right 靠右 / Left 靠左
		[SerializeField]
		private Sprite _spriteUpCenter;
		[SerializeField]
		private Sprite _spriteUpRight;
		[SerializeField]
		private Sprite _spriteUpLeft;
		[SerializeField]
		private Sprite _spriteDownCenter;
		[SerializeField]
		private Sprite _spriteDownRight;
		[SerializeField]
		private Sprite _spriteDownLeft;

		private Canvas _canvas;
		private RectTransform _rectLayout;
		private RectTransform _rectTooltip;
		private RectTransform _rectBg;
		private Image _imgBg;
		private Text _txtDesc;
		private BackgroundCloseActor _backgroundCloseActor;
		/// <summary>
		/// Reused by GetTargetBounds on every call to receive the target's four world corners.
		/// </summary>
		private readonly Vector3[] _corners = new Vector3[4];

		#region InfoPopup (說明卡片)
		private const string InfoPopupNodeName = "InfoPopup";
		private const string InfoCardNodeName = "img_InfoCard";
		private const string InfoScrollNodeName = "InfoScroll";
		private const string InfoContentNodeName = "InfoContent";
		private const string InfoRowTemplateNodeName = "InfoRowTemplate";
		private const string InfoTitleNodeName = "txt_InfoTitle";
		private const string InfoMaskNodeName = "img_InfoMask";
		private const string InfoCloseHintNodeName = "txt_InfoCloseHint";
		private const string RowBulletNodeName = "txt_Bullet";
		private const string RowLineNodeName = "txt_Line";
		//卡片高度 - 內容高度
		private const float InfoCardChrome = 128f;
		//卡片與可用區上下邊的距離
		private const float InfoScreenMargin = 120f;
		//段與段之間的額外留白
		private const int InfoParagraphGap = 28;
		//項目符號縮排寬度
		private const float InfoBulletIndent = 36f;
		/// <summary>
		/// ApplyContentMargins subtracts these gaps from the line height to get the top and bottom
		/// padding. InfoMinPadding is the lowest padding it allows.
		/// </summary>
		private const float InfoTopFrameGap = 16f;
		private const float InfoBottomFrameGap = 30f;
		private const int InfoMinPadding = 8;
		/// <summary>
		/// Lower bound for the card height, used however little content there is.
		/// </summary>
		private const float InfoCardMinHeight = 300f;
		//測量行高用的字
		private const string LineMeasureSample = "國";
		//訊息表流水號：825 點擊空白處關閉；/n 為換行
		private const int MsgCloseHint = 825;
		private const string TxtCloseHint = "點擊空白處關閉";
		private const string MsgLineBreak = "/n";

		/// <summary>
		/// Indexed by (int)SocietiesPopupSize in ApplyInfoCardSprite. An empty entry leaves the
		/// current sprite in place.
		/// </summary>
		[SerializeField]
		private Sprite[] _infoCardSprites = new Sprite[3];

		private GameObject _infoPopup;
		private RectTransform _infoCard;
		private Image _imgInfoCard;
		private RectTransform _infoScrollRect;
		private ScrollRect _infoScroll;
		private RectTransform _infoContent;
		private GameObject _infoRowTemplate;
		private Text _txtInfoTitle;
		private Text _txtInfoCloseHint;
		/// <summary>
		/// True while _txtInfoCloseHint is pushed on SocietiesCloseHintStack. HideCanvas and
		/// SetInfoMode pop it only when this is true.
		/// </summary>
		private bool _infoShowing;
		private VerticalLayoutGroup _infoContentLayout;
		private readonly TextGenerator _lineMeasure = new TextGenerator();
		/// <summary>
		/// Holds the text of each visible row in row order, with bullets removed and before
		/// wrapping. ApplyLineStyle rewraps from this text, so repeated restyles never wrap text
		/// that is already wrapped.
		/// </summary>
		private readonly List<string> _infoLines = new List<string>();
		//模板的預設字級/行距
		private int _defaultLineFontSize;
		private float _defaultLineSpacing;
		//依序嘗試，第一個高度足夠的尺寸即用
		private static readonly SocietiesPopupSize[] InfoSizes =
		{
			SocietiesPopupSize.Small,
			SocietiesPopupSize.Medium,
			SocietiesPopupSize.Large,
		};
		//小卡放不下時依序縮小字級/行距再試
		private static readonly (int fontSize, float lineSpacing)[] FitSmallStyles =
		{
			(34, 1.30f),
			(32, 1.25f),
			(30, 1.20f),
			(30, 1.10f),
		};
		/// <summary>
		/// Marks are checked in order. "- " includes its space, so a line such as "-5" is not
		/// treated as a bullet.
		/// </summary>
		private static readonly string[] BulletMarks = { "・", "•", "- " };
		#endregion

		/// <summary>
		/// Ignores a null target or empty content. Otherwise it raises ShowTip with an empty title
		/// and fitSmall set to false.
		/// </summary>
		public static void Show(RectTransform target, string content)
		{
			if (target == null || string.IsNullOrEmpty(content))
				return;

			LobbyCreate.Inst.CloneSocietiesTip(() =>
			{
				SocietiesTipEvent.Trigger(SocietiesTipEventType.ShowTip, target, content, "", false);
			});
		}

		//說明卡片模式：title 為標題、content 為說明內容；fitSmallCard=false 則不嘗試縮小進小卡
		public static void ShowInfo(string title, string content, bool fitSmallCard = true)
		{
			// Empty content is ignored. The event carries a null target because the info card is
			// not placed next to anything.
			if (string.IsNullOrEmpty(content))
				return;

			LobbyCreate.Inst.CloneSocietiesTip(() =>
			{
				SocietiesTipEvent.Trigger(SocietiesTipEventType.ShowInfo, null, content, title, fitSmallCard);
			});
		}

		/// <summary>
		/// Routes each tip event to its mode. HideTip closes whichever mode is showing.
		/// </summary>
		public void OnEventTrigger(SocietiesTipEvent events)
		{
			switch (events.Type)
			{
				case SocietiesTipEventType.ShowTip:
					ShowTip(events.Target, events.Content);
					break;
				case SocietiesTipEventType.ShowInfo:
					ShowInfoPopup(events.Title, events.Content, events.FitSmall);
					break;
				case SocietiesTipEventType.HideTip:
					HideCanvas();
					break;
			}
		}

		public void OnEventTrigger(SocietiesEvent events)
		{
			if (events.Type == SocietiesEventType.CloseInfo)
				HideCanvas();
		}

		public void OnEventTrigger(LobbyEvent events)
		{
			if (events.Type == LobbyEventType.MenuChanged)
				HideCanvas();
		}

		public override void ShowCanvas()
		{
			base.ShowCanvas();
			IsOpened = true;
		}

		/// <summary>
		/// The hint is popped only if ShowInfoPopup pushed it, which keeps the stack balanced when
		/// HideCanvas runs more than once.
		/// </summary>
		public override void HideCanvas()
		{
			base.HideCanvas();
			IsOpened = false;
			if (_infoShowing)
				SocietiesCloseHintStack.Pop(_txtInfoCloseHint);
			_infoShowing = false;
		}

		/// <summary>
		/// Resolves every node by name once. The show and layout methods assume all of these nodes
		/// exist.
		/// </summary>
		protected override void InitializeUI()
		{
			base.InitializeUI();

			_canvas = GetComponent<Canvas>();
			_rectLayout = Utilities.Select(RootTransformCache, transform, LayoutNodeName).GetComponent<RectTransform>();
			_rectTooltip = Utilities.Select(RootTransformCache, transform, TooltipNodeName).GetComponent<RectTransform>();
			_rectBg = Utilities.Select(RootTransformCache, transform, BgNodeName).GetComponent<RectTransform>();
			_imgBg = _rectBg.GetComponent<Image>();
			_txtDesc = Utilities.Select(RootTransformCache, transform, TxtDescNodeName).GetComponent<Text>();
			// ShowTip wraps this text itself with LegacyTextWrap when it needs to.
			LegacyTextAutoWrap.Exclude(_txtDesc);

			_backgroundCloseActor = Utilities.Select(RootTransformCache, transform, BackgroundCloseNodeName).GetOrAddComponent<BackgroundCloseActor>();
			_backgroundCloseActor.InitializeUI();
			// The background closer is active only in tip mode, because SetInfoMode turns it off
			// for the info card.
			_backgroundCloseActor.CloseCallback = HideCanvas;

			//說明卡片模式
			_infoPopup = Utilities.Select(RootTransformCache, transform, InfoPopupNodeName);
			_infoCard = Utilities.Select(RootTransformCache, transform, InfoCardNodeName).GetComponent<RectTransform>();
			_imgInfoCard = _infoCard.GetComponent<Image>();
			_infoScroll = Utilities.Select(RootTransformCache, transform, InfoScrollNodeName).GetComponent<ScrollRect>();
			_infoScrollRect = _infoScroll.GetComponent<RectTransform>();
			_infoContent = Utilities.Select(RootTransformCache, transform, InfoContentNodeName).GetComponent<RectTransform>();
			_infoRowTemplate = Utilities.Select(RootTransformCache, transform, InfoRowTemplateNodeName);
			_txtInfoTitle = Utilities.Select(RootTransformCache, transform, InfoTitleNodeName).GetComponent<Text>();
			_txtInfoCloseHint = Utilities.Select(RootTransformCache, transform, InfoCloseHintNodeName).GetComponent<Text>();
			_infoContentLayout = _infoContent.GetComponent<VerticalLayoutGroup>();
			// The template's font size and line spacing are saved as defaults. FillInfoRows and
			// the fallback paths restore rows to them.
			var lineTemplate = _infoRowTemplate.transform.Find(RowLineNodeName).GetComponent<Text>();
			_defaultLineFontSize = lineTemplate.fontSize;
			_defaultLineSpacing = lineTemplate.lineSpacing;
			// In info mode, a click on the mask closes the card with the cancel sound.
			var infoClose = Utilities.Select(RootTransformCache, transform, InfoMaskNodeName).GetOrAddComponent<ClickEventWithSound>();
			infoClose.SoundType = SoundType.Cancel;
			infoClose.OnClickCall = HideCanvas;
		}

		protected override void RegisterEvent()
		{
			base.RegisterEvent();
			EventMGR.Subscribe<SocietiesTipEvent>(this);
			EventMGR.Subscribe<SocietiesEvent>(this);
			EventMGR.Subscribe<LobbyEvent>(this);
		}

		protected override void UnregisterEvent()
		{
			base.UnregisterEvent();
			EventMGR.UnSubscribe<SocietiesTipEvent>(this);
			EventMGR.UnSubscribe<SocietiesEvent>(this);
			EventMGR.UnSubscribe<LobbyEvent>(this);
		}

		protected override void InitializeData()
		{
			base.InitializeData();
			// The canvas starts hidden, with IsOpened false.
			HideCanvas();
		}

		#region ShowTip (小箭頭氣泡)
		private void ShowTip(RectTransform target, string content)
		{
			if (target == null || string.IsNullOrEmpty(content))
				return;

			SetInfoMode(false);
			_txtDesc.text = content;
			// The preferred width is read after the text is set and before the width is clamped,
			// so it reflects the full unwrapped line.
			var preferredWidth = _txtDesc.preferredWidth;
			_txtDesc.rectTransform.sizeDelta = new Vector2(Mathf.Clamp(preferredWidth, MinTextWidth, MaxTextWidth), _txtDesc.rectTransform.sizeDelta.y);
			//CJK 文字依寬度手動折行
			if (preferredWidth > MaxTextWidth && LegacyTextAutoWrap.IsCjk())
				_txtDesc.text = LegacyTextWrap.WrapLines(_txtDesc, content);
			// The layout is rebuilt now so that PlaceNear reads the bubble size for the new text.
			LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTooltip);
			PlaceNear(target);
			ShowCanvas();
		}
		#endregion

		#region ShowInfo (說明卡片)
		/// <summary>
		/// Rows are filled and the canvas is shown before the fitting and measuring passes, so
		/// layout is measured with the popup active.
		/// </summary>
		private void ShowInfoPopup(string title, string content, bool fitSmall)
		{
			if (string.IsNullOrEmpty(content))
				return;

			SetInfoMode(true);
			_txtInfoTitle.text = title ?? string.Empty;
			_txtInfoCloseHint.text = SocietiesBossDefine.Msg(MsgCloseHint, TxtCloseHint);
			FillInfoRows(content);
			ShowCanvas();
			// FitSmallCard restores the line style when it fails, but not the margins, so the
			// default margins are set here both on failure and when fitting is skipped.
			if (!fitSmall || !FitSmallCard())
				ApplyContentMargins(_defaultLineFontSize, _defaultLineSpacing);
			LayoutRebuilder.ForceRebuildLayoutImmediate(_infoContent);
			var needHeight = LayoutUtility.GetPreferredHeight(_infoContent);
			// For example, with table heights of 500, 700 and 900, content of 450 needs 578 and
			// picks Medium (700). On a screen area 1000 high, the limit is 1000 − 240 = 760, so
			// Medium stays.
			var size = PickInfoCardSize(needHeight + InfoCardChrome, GetScreenArea().height - InfoScreenMargin * 2f);
			var cardSize = SocietiesPopupSizeTable.Get(size);
			//內容比卡片矮就依內容高收縮
			cardSize.y = Mathf.Clamp(needHeight + InfoCardChrome, InfoCardMinHeight, cardSize.y);
			ApplyInfoCardSprite(size);
			var scrollHeight = cardSize.y - InfoCardChrome;
			_infoScrollRect.sizeDelta = new Vector2(_infoScrollRect.sizeDelta.x, scrollHeight);
			_infoCard.sizeDelta = cardSize;
			_infoScroll.StopMovement();
			// Scrolling is enabled only when the content is taller than the viewport, and the view
			// is reset to the top (1 means top).
			_infoScroll.vertical = needHeight > scrollHeight;
			_infoScroll.verticalNormalizedPosition = 1f;
			if (!_infoShowing)
				SocietiesCloseHintStack.Push(_txtInfoCloseHint);
			_infoShowing = true;
		}

		//內容高度塞不進當前卡片時換下一號卡片
		private static SocietiesPopupSize PickInfoCardSize(float needHeight, float maxHeight)
		{
			// If no size is tall enough, the largest is the default. The loop then steps down
			// while a size is taller than maxHeight, but never below index 0, so Small is returned
			// even if it is too tall.
			var sizeIndex = InfoSizes.Length - 1;
			for (var i = 0; i < InfoSizes.Length; i++)
			{
				if (SocietiesPopupSizeTable.Get(InfoSizes[i]).y >= needHeight)
				{
					sizeIndex = i;
					break;
				}
			}
			//超過可用高度的卡片退回較小號
			while (sizeIndex > 0 && SocietiesPopupSizeTable.Get(InfoSizes[sizeIndex]).y > maxHeight)
				sizeIndex--;
			return InfoSizes[sizeIndex];
		}

		//卡片底圖依選到的尺寸換圖
		private void ApplyInfoCardSprite(SocietiesPopupSize size)
		{
			// The enum value is used directly as the sprite index, so the array order must match
			// SocietiesPopupSize.
			var index = (int) size;
			if (_imgInfoCard == null || _infoCardSprites == null || index >= _infoCardSprites.Length)
				return;
			var sprite = _infoCardSprites[index];
			if (sprite != null)
				_imgInfoCard.sprite = sprite;
		}

		//逐檔試縮小字型/行距，放進小卡即成功；都放不下則恢復預設
		private bool FitSmallCard()
		{
			// Each style in FitSmallStyles is applied and measured in turn, and the first one
			// whose content fits the Small card's content height is kept.
			var maxHeight = SocietiesPopupSizeTable.Get(SocietiesPopupSize.Small).y - InfoCardChrome;
			for (var i = 0; i < FitSmallStyles.Length; i++)
			{
				ApplyLineStyle(FitSmallStyles[i].fontSize, FitSmallStyles[i].lineSpacing);
				ApplyContentMargins(FitSmallStyles[i].fontSize, FitSmallStyles[i].lineSpacing);
				LayoutRebuilder.ForceRebuildLayoutImmediate(_infoContent);
				if (LayoutUtility.GetPreferredHeight(_infoContent) <= maxHeight)
					return true;
			}
			ApplyLineStyle(_defaultLineFontSize, _defaultLineSpacing);
			return false;
		}

		//依行高設定列間距與內容區上下外邊距
		private void ApplyContentMargins(int fontSize, float lineSpacing)
		{
			// For example, lineHeight 44 with font 34 and spacing 1.3 gives row spacing 13.2 and
			// blank 5, so top = max(8, 44−16−5 = 23) = 23 and bottom = max(8, 44−30−5 = 9) = 9.
			var lineHeight = MeasureLineHeight(fontSize);
			_infoContentLayout.spacing = Mathf.Max(0f, lineHeight * (lineSpacing - 1f));
			var blank = Mathf.Max(0f, (lineHeight - fontSize) * 0.5f);
			SetInfoPadding(
				Mathf.Max(InfoMinPadding, Mathf.RoundToInt(lineHeight - InfoTopFrameGap - blank)),
				Mathf.Max(InfoMinPadding, Mathf.RoundToInt(lineHeight - InfoBottomFrameGap - blank)));
		}

		//以列模板同設定量測單行行高
		private float MeasureLineHeight(int fontSize)
		{
			var template = _infoRowTemplate.transform.Find(RowLineNodeName).GetComponent<Text>();
			// The settings are copied from the row template, with spacing 1 and best-fit off, so
			// the result is one raw line of the sample character. Dividing by pixelsPerUnit
			// converts it to layout units.
			var settings = template.GetGenerationSettings(Vector2.zero);
			settings.fontSize = fontSize;
			settings.lineSpacing = 1f;
			settings.resizeTextForBestFit = false;
			var scale = template.pixelsPerUnit > 0f ? template.pixelsPerUnit : 1f;
			return _lineMeasure.GetPreferredHeight(LineMeasureSample, settings) / scale;
		}

		//套用說明卡行字型/行距並重新折行
		private void ApplyLineStyle(int fontSize, float lineSpacing)
		{
			// Row i matches _infoLines[i] because FillInfoRows fills both in the same order.
			for (var i = 0; i < _infoLines.Count; i++)
			{
				var row = InfoRow(i).transform;
				var line = row.Find(RowLineNodeName).GetComponent<Text>();
				line.fontSize = fontSize;
				line.lineSpacing = lineSpacing;
				line.text = LegacyTextWrap.WrapLines(line, _infoLines[i]);
				row.Find(RowBulletNodeName).GetComponent<Text>().lineSpacing = lineSpacing;
			}
		}

		//內容區上/下外邊距
		private void SetInfoPadding(int top, int bottom)
		{
			var padding = _infoContentLayout.padding;
			// A new RectOffset is assigned only when the top or bottom value actually changes.
			if (padding.top == top && padding.bottom == bottom)
				return;
			_infoContentLayout.padding = new RectOffset(padding.left, padding.right, top, bottom);
		}

		private void SetInfoMode(bool info)
		{
			// The bubble and the info card are never active together.
			_rectTooltip.gameObject.SetActive(!info);
			_infoPopup.SetActive(info);
			_backgroundCloseActor.gameObject.SetActive(!info);
			//離開說明卡模式時復原關閉提示
			if (!info && _infoShowing)
			{
				SocietiesCloseHintStack.Pop(_txtInfoCloseHint);
				_infoShowing = false;
			}
		}

		//依文案建立/復用條列列
		private void FillInfoRows(string content)
		{
			//換行碼 /n 為文字，真實換行亦適用
			var lines = content.Replace(MsgLineBreak, "\n").Split('\n');
			// Rows take their width from the scroll rect's sizeDelta, so that width must already
			// be fixed.
			var contentWidth = _infoScrollRect.sizeDelta.x;
			var rowCount = 0;
			var paragraphGap = false;
			_infoLines.Clear();
			for (var i = 0; i < lines.Length; i++)
			{
				var line = lines[i].Trim();
				if (line.Length == 0)
				{
					paragraphGap = rowCount > 0;
					continue;
				}
				var bullet = TryStripBullet(ref line);
				var row = InfoRow(rowCount++);
				row.SetActive(true);
				//上方間距 = 段與段之間額外留白
				row.GetComponent<HorizontalLayoutGroup>().padding = new RectOffset(0, 0, paragraphGap ? InfoParagraphGap : 0, 0);
				paragraphGap = false;
				var bulletText = row.transform.Find(RowBulletNodeName);
				bulletText.gameObject.SetActive(bullet);
				bulletText.GetComponent<Text>().lineSpacing = _defaultLineSpacing;
				var lineText = row.transform.Find(RowLineNodeName).GetComponent<Text>();
				lineText.lineSpacing = _defaultLineSpacing;
				var lineRect = lineText.rectTransform;
				lineRect.sizeDelta = new Vector2(bullet ? contentWidth - InfoBulletIndent : contentWidth, lineRect.sizeDelta.y);
				// Every fill resets rows to the default font size, so a shrink from an earlier
				// popup never carries over.
				LegacyTextWrap.SetText(lineText, line, _defaultLineFontSize);
				_infoLines.Add(line);
			}
			//隱藏多餘的列
			for (var i = rowCount + 1; i < _infoContent.childCount; i++)
			{
				var rest = _infoContent.GetChild(i).gameObject;
				if (rest != _infoRowTemplate)
					rest.SetActive(false);
			}
		}

		//第 index 列 (子節點 0 為模板本體)；不存在則複製模板
		private GameObject InfoRow(int index)
		{
			// Asking for rows in sequence means the next missing index is always the next child
			// position, so Instantiate appends it there.
			var childIndex = index + 1;
			if (childIndex < _infoContent.childCount)
				return _infoContent.GetChild(childIndex).gameObject;
			return Instantiate(_infoRowTemplate, _infoContent, false);
		}

		//切除開頭的項目符號，有符號則回傳 true
		private static bool TryStripBullet(ref string line)
		{
			for (var i = 0; i < BulletMarks.Length; i++)
			{
				if (!line.StartsWith(BulletMarks[i], StringComparison.Ordinal))
					continue;
				// Only the first matching mark is removed, along with the spaces after it, so "・
				// A" becomes "A".
				line = line.Substring(BulletMarks[i].Length).TrimStart();
				return true;
			}
			return false;
		}
		#endregion

		//置於目標下方 (放不下改上方)；靠邊時換用偏左/偏右箭頭
		private void PlaceNear(RectTransform target)
		{
			GetTargetBounds(target, out var targetMin, out var targetMax);
			var screenArea = GetScreenArea();
			var size = _rectTooltip.rect.size;
			// Each dimension takes the larger of the rect size and the preferred size, so a layout
			// that has not yet been applied does not shrink the bubble.
			size.x = Mathf.Max(size.x, LayoutUtility.GetPreferredWidth(_rectTooltip));
			size.y = Mathf.Max(size.y, LayoutUtility.GetPreferredHeight(_rectTooltip));
			var halfWidth = size.x * 0.5f;
			// arrowUp means the bubble sits below the target with its arrow pointing up. If it
			// does not fit below, it is placed above the target even if it then overflows.
			var arrowUp = targetMin.y - TargetGap - size.y >= screenArea.yMin;
			var posY = arrowUp ? targetMin.y - TargetGap : targetMax.y + TargetGap;
			var centerX = (targetMin.x + targetMax.x) * 0.5f;
			var minX = screenArea.xMin + EdgeMargin + halfWidth;
			var maxX = screenArea.xMax - EdgeMargin - halfWidth;
			var side = ArrowSide.Center;
			var posX = centerX;
			if (centerX > maxX)
			{
				side = ArrowSide.Right;
				// For example, with area x from −540 to 540 and halfWidth 150, maxX is 374. A
				// target centred at 450 picks Right, giving 450+96−150 = 396, which is then
				// clamped to 374.
				posX = centerX + ArrowSideInset - halfWidth;
			}
			else if (centerX < minX)
			{
				side = ArrowSide.Left;
				posX = centerX - ArrowSideInset + halfWidth;
			}
			// When the bubble is wider than the area, minX exceeds maxX and the bubble is centred.
			posX = minX <= maxX ? Mathf.Clamp(posX, minX, maxX) : screenArea.center.x;

			var bgSprite = BgSprite(side, arrowUp);
			if (bgSprite != null)
				_imgBg.sprite = bgSprite;
			_rectBg.localScale = Vector3.one;	//貼圖已含箭頭方向
			// The pivot is at the top when the bubble is below and at the bottom when it is above,
			// so posY marks the edge nearest the target.
			_rectTooltip.pivot = new Vector2(0.5f, arrowUp ? 1f : 0f);
			_rectTooltip.anchoredPosition = new Vector2(posX, posY);
		}

		//依方向選用六張底圖
		private Sprite BgSprite(ArrowSide side, bool arrowUp)
		{
			switch (side)
			{
				case ArrowSide.Right:
					return arrowUp ? _spriteUpRight : _spriteDownRight;
				case ArrowSide.Left:
					return arrowUp ? _spriteUpLeft : _spriteDownLeft;
				default:
					return arrowUp ? _spriteUpCenter : _spriteDownCenter;
			}
		}

		//螢幕範圍轉到 layout 的 local；無效時退回 layout 本身大小
		private Rect GetScreenArea()
		{
			var camera = CameraOf(_canvas);
			// The screen corners (0,0) and (width,height) are mapped into layout space. A
			// zero-size or inverted result falls back to the layout's own rect.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectLayout, Vector2.zero, camera, out var min);
			RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectLayout, new Vector2(Screen.width, Screen.height), camera, out var max);
			var rect = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
			return rect.width > 0f && rect.height > 0f ? rect : _rectLayout.rect;
		}

		//目標四個角點轉到 layout 的 local
		private void GetTargetBounds(RectTransform target, out Vector2 min, out Vector2 max)
		{
			// The target may sit under a different canvas, so each corner goes to screen space
			// with the target's camera, then into layout space with this canvas's camera. The min
			// and max form a box even if the target is rotated.
			var targetCamera = CameraOf(target.GetComponentInParent<Canvas>());
			var layoutCamera = CameraOf(_canvas);
			target.GetWorldCorners(_corners);
			min = new Vector2(float.MaxValue, float.MaxValue);
			max = new Vector2(float.MinValue, float.MinValue);
			for (var i = 0; i < _corners.Length; i++)
			{
				var screen = RectTransformUtility.WorldToScreenPoint(targetCamera, _corners[i]);
				RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectLayout, screen, layoutCamera, out var local);
				min = Vector2.Min(min, local);
				max = Vector2.Max(max, local);
			}
		}

		//Overlay canvas 取 null，其餘取 root canvas 的 camera
		private static Camera CameraOf(Canvas canvas)
		{
			// A null canvas gives a null camera, which RectTransformUtility treats as screen-space
			// overlay.
			if (canvas == null)
				return null;
			var root = canvas.rootCanvas;
			return root.renderMode == RenderMode.ScreenSpaceOverlay ? null : root.worldCamera;
		}

		/// <summary>
		/// Picks which of the six sprites BgSprite returns.
		/// </summary>
		private enum ArrowSide
		{
			Center,
			Right,
			Left
		}
	}
}
