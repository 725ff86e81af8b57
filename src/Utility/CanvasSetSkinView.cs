/*
 * Builds and drives the skin-setting panel. Bind finds the existing nodes by name through the
 * shared cache. It then creates two things at runtime: a ticket icon beside the action button's
 * text, and a source box under the switch group holding a title row, a source row and an optional
 * sale button. BindButtons and BindShopSale attach click handlers, and SetTitle, SetActionButton
 * and SetSourceBox change what is shown afterward. Bind must run before any of these, because they
 * all read the fields it fills. The source box stays hidden until it gets non-blank source text;
 * the first time it is shown, it raises its sorting and swaps its plain colours for atlas sprites.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utility.Extensions;
using Utility.Localization;
using Utility.Other;
using Utility.UI;

namespace Utility
{
    public sealed class CanvasSetSkinView
    {
        private const float ActionButtonDisabledAlpha = 0.5f;
        private const float ActionButtonEnabledAlpha = 1f;
        /// <summary>
        /// Seconds passed to the try-out button's ClickCooldown in BindButtons.
        /// </summary>
        private const float TryOutClickCooldown = 1f;

        public GameObject ImgBlock;
        public CanvasGroup SwitchCanvasGroup;
        public GameObject BtnSetSkin;
        public GameObject BtnTryOut;
        public Text TxtSetSkinItem;
        public Text TxtTitle;
        public Image ImgTshirt;
        public ScrollRect WardrobeScrollView;

        /// <summary>
        /// Both are cached in Bind so that SetActionButton can switch the button's interactable
        /// flag and its alpha without looking them up again.
        /// </summary>
        private Button _btnSetSkinSelectable;
        private CanvasGroup _btnSetSkinGroup;

        private const string BuyIconNodeName = "img_BuyTicketIcon";
        private const float BuyIconOffsetX = -80f;
        private const float BuyTextWidth = 170f;
        private const float BuyTextOffsetX = 32f;

        private Image _imgBuyIcon;
        /// <summary>
        /// The text rect and its original position and size are captured once in CreateBuyIcon, so
        /// SetBuyIconVisible can move the text aside and later put it back exactly.
        /// </summary>
        private RectTransform _txtSetSkinRect;
        private Vector2 _txtSetSkinDefaultPos;
        private Vector2 _txtSetSkinDefaultSize;
        private static readonly Vector2 BuyIconSize = new Vector2(56f, 56f);

        // 獲取來源框：來源 + 商城促銷
        private const string SourceBoxNodeName = "img_SourceBox";
        /// <summary>
        /// With both anchors at the parent's bottom-left corner and the pivot at (1,1), these two
        /// values place the box's top-right corner.
        /// </summary>
        private const float SourceBoxRight = 1049f;
        private const float SourceBoxTop = 885f;
        private const float SourceBoxWidth = 420f;
        // 框體用 spriteScale 調整切片邊框的比例
        private const float SourceBoxSpriteScale = 1.5f;
        private const float SourceBoxPaddingX = 24f;
        private const float SourceBoxPaddingTop = 18f;
        private const float SourceBoxPaddingBottom = 28f;
        private const float SourceTitleHeight = 36f;
        private const float SourceRowGap = 4f;
        private const float SourceTextHeight = 36f;
        // 有商城促銷時兩列排一起會超出框高度，所以縮小列高、再壓一點間距
        private const float SaleTitleHeight = 20f;
        private const float SaleTextHeight = 28f;
        private const float SaleRowGap = 2f;
        private static readonly Color SourceBoxTintColor = new Color32(96, 156, 255, 255);
        private static readonly Color SourceBoxFallbackColor = new Color32(34, 55, 90, 235);
        private static readonly Color SourceTitleColor = new Color32(159, 208, 255, 255);

        // 促銷按鈕：黃色膠囊 + 深色字
        private static readonly Vector2 ShopSaleButtonSize = new Vector2(220f, 28f);
        private static readonly Color ShopSaleFallbackColor = new Color32(255, 200, 46, 255);
        private static readonly Color ShopSaleTextColor = new Color32(58, 38, 0, 255);
        private const string SourceBoxAtlasName = "CharacterSelection_Atlas";
        private const string SourceBoxSpriteName = "character_data_bk";
        private const string ShopSaleAtlasName = "System_Button_Atlas";
        private const string ShopSaleSpriteName = "system_bt3";
        private const float ShopSaleSpriteHeight = 128f; // 這張膠囊原檔實際高度，用來算 pixelsPerUnitMultiplier

        private GameObject _sourceBox;
        /// <summary>
        /// A nested canvas, so the box can take its own sorting order in EnsureSourceBoxSorting.
        /// </summary>
        private Canvas _sourceBoxCanvas;
        private Image _imgSourceBox;
        private Image _imgShopSale;
        private Text _txtSourceTitle;
        private Text _txtSource;
        private GameObject _btnShopSale;
        private Text _txtShopSale;
        private RectTransform _sourceBoxRect;
        private RectTransform _sourceTitleRect;
        private RectTransform _sourceTextRect;

        public GameObject BtnBack;

        public void Bind(Transform root, Dictionary<string, GameObject> rootTransformCache)
        {
            ImgBlock = Utilities.Select(rootTransformCache, root, "Img_Block").gameObject;
            SwitchCanvasGroup = Utilities.Select(rootTransformCache, root, "Swtich").GetComponent<CanvasGroup>();

            BtnSetSkin = Utilities.Select(rootTransformCache, root, "btn_SetSkin");
            _btnSetSkinSelectable = BtnSetSkin.GetComponent<Button>();
            _btnSetSkinGroup = BtnSetSkin.GetComponent<CanvasGroup>();
            // A CanvasGroup is added if the prefab lacks one, so SetActionButton can always dim
            // the button.
            if (_btnSetSkinGroup == null)
            {
                _btnSetSkinGroup = BtnSetSkin.AddComponent<CanvasGroup>();
            }

            BtnTryOut = Utilities.Select(rootTransformCache, root, "btn_TryOut");
            // If the try-out button or its nested label is missing, the null-conditional chain
            // yields null and the label keeps its prefab text.
            Text tryOutText = BtnTryOut?.transform.Find("img_SetBuySkin/txt_buyskin_item")?.GetComponent<Text>();
            if (tryOutText != null)
            {
                tryOutText.text = LocalizationMGR.Inst.GetLocalizedString("8161");
            }

            TxtTitle = Utilities.Select(rootTransformCache, root, "txt_title").GetComponent<Text>();
            ImgTshirt = Utilities.Select(rootTransformCache, root, "img_Tshirt").GetComponent<Image>();
            TxtSetSkinItem = Utilities.Select(rootTransformCache, root, "txt_SetSkinitem").GetComponent<Text>();
            // These two must run after BtnSetSkin, TxtSetSkinItem and SwitchCanvasGroup are
            // assigned above; each returns without building anything if what it needs is null.
            CreateBuyIcon();
            CreateSourceBox();

            WardrobeScrollView = Utilities.Select(rootTransformCache, root, "WardrobeScrollView").GetComponent<ScrollRect>();
            BtnBack = Utilities.Select(rootTransformCache, root, "btn_CloseView");
        }

        public void BindButtons(System.Action onBack, System.Action onSetSkin, System.Action onTryOut)
        {
            // Each call replaces the previous handler rather than adding to it, and it assumes
            // Bind has already found these buttons.
            BtnBack.GetOrAddComponent<ClickEventWithSound>().OnClickCall = onBack;
            BtnSetSkin.GetOrAddComponent<ClickEventWithSound>().OnClickCall = onSetSkin;

            var tryOut = BtnTryOut.GetOrAddComponent<ClickEventWithSound>();
            tryOut.ClickCooldown = TryOutClickCooldown;
            tryOut.OnClickCall = onTryOut;
        }

        /// <summary>
        /// 促銷按鈕點擊。只在 <see cref="SetSourceBox"/> 有顯示促銷時才可點。
        /// </summary>
        public void BindShopSale(System.Action onShopSale)
        {
            // Nothing happens if CreateSourceBox skipped building the box.
            if (_btnShopSale == null)
            {
                return;
            }
            _btnShopSale.GetOrAddComponent<ClickEventWithSound>().OnClickCall = onShopSale;
        }

        /// <summary>
        /// 設定獲取來源框的兩列：來源 / 商城促銷。
        /// </summary>
        public void SetSourceBox(string title, string sourceText, string shopSaleText)
        {
            if (_sourceBox == null)
            {
                return;
            }

            // A blank source hides the whole box, sale button included, whatever shopSaleText
            // holds.
            bool showSource = !string.IsNullOrWhiteSpace(sourceText);
            _sourceBox.SetActive(showSource);
            if (!showSource)
            {
                return;
            }

            // Sorting and sprites are only set up once the box is actually shown; both return
            // early after their first success.
            EnsureSourceBoxSorting();
            ApplySourceBoxSprites();

            _txtSourceTitle.text = title;
            _txtSource.text = sourceText;

            bool showSale = !string.IsNullOrWhiteSpace(shopSaleText);

            // 有促銷就把兩列排緊一點，才塞得進框；沒有促銷維持原樣
            ApplySourceBoxLayout(showSale);

            // The sale button is shown only when there is sale text, so a handler set by
            // BindShopSale can only be clicked in that case.
            _btnShopSale.SetActive(showSale);
            if (showSale)
            {
                _txtShopSale.text = shopSaleText;
            }
        }

        /// <summary>
        /// 依要顯示的列數改版面：兩列（來源＋促銷）或單列（只有來源）。
        /// </summary>
        private void ApplySourceBoxLayout(bool showSale)
        {
            // Worked example without a sale: y starts at 18, the title ends at 54, the gap brings
            // y to 58, and the text ends at 94, so the box height is 94 + 28 = 122. With a sale:
            // the title runs 18 to 38 with no gap, the text ends at 66, the extra 2 gives 68 for
            // the button's top, and the button ends at 96, so the height is 124.
            float titleH = showSale ? SaleTitleHeight : SourceTitleHeight;
            float textH = showSale ? SaleTextHeight : SourceTextHeight;
            float gap = showSale ? 0f : SourceRowGap;

            float y = SourceBoxPaddingTop;
            SetRow(_sourceTitleRect, y, titleH);
            y += titleH + gap;
            SetRow(_sourceTextRect, y, textH);
            y += textH;

            if (showSale)
            {
                y += SaleRowGap;
                // The sale button is anchored at the top-left with a top-left pivot, so a negative
                // y moves it down from the box's top edge.
                var saleRect = (RectTransform)_btnShopSale.transform;
                saleRect.anchoredPosition = new Vector2(SourceBoxPaddingX, -y);
                y += ShopSaleButtonSize.y;
            }

            _sourceBoxRect.sizeDelta = new Vector2(SourceBoxWidth, y + SourceBoxPaddingBottom);
        }

        // 列的 top(距內容區頂) / height(列高) → offsetMin/Max（anchor = 內容區上緣、水平拉滿）
        private static void SetRow(RectTransform rect, float top, float height)
        {
            // The row is anchored to the top edge and stretched across the full width, so
            // offsetMin.y is the row's bottom and offsetMax.y is its top, each measured down from
            // the edge. For example, top 18 and height 36 give -54 and -18, with the padding inset
            // on both sides.
            rect.offsetMin = new Vector2(SourceBoxPaddingX, -(top + height));
            rect.offsetMax = new Vector2(-SourceBoxPaddingX, -top);
        }

        private void CreateSourceBox()
        {
            if (SwitchCanvasGroup == null || TxtSetSkinItem == null)
            {
                return;
            }

            Transform rootParent = SwitchCanvasGroup.transform;

            // 移除舊的來源框
            Transform oldBox = rootParent.Find(SourceBoxNodeName);
            // Object.Destroy takes effect at the end of the frame, so the old node and the new one
            // briefly coexist; only the new one is kept in the fields.
            if (oldBox != null)
            {
                Object.Destroy(oldBox.gameObject);
            }

            Font font = TxtSetSkinItem.font;
            int layer = SwitchCanvasGroup.gameObject.layer;

            // The root and each child take the switch group's layer.
            _sourceBox = CreateUINode(SourceBoxNodeName, rootParent, layer);
            var rect = (RectTransform)_sourceBox.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.zero;
            rect.pivot = new Vector2(1f, 1f);
            rect.anchoredPosition = new Vector2(SourceBoxRight, SourceBoxTop);
            _sourceBoxRect = rect;

            // 先用純色，顯示時再換成圖集的框
            _imgSourceBox = AddImage(_sourceBox, SourceBoxFallbackColor, false);

            // 本節點做成自己的 Canvas，排序才能蓋過原本的介面
            _sourceBoxCanvas = _sourceBox.AddComponent<Canvas>();
            // A GraphicRaycaster lets the sale button on this nested canvas receive clicks.
            _sourceBox.AddComponent<GraphicRaycaster>();

            _sourceTitleRect = CreateRow("txt_SourceTitle", rect, layer);
            // With best fit on, the title shrinks from 24 down to 12 to fit its row, and the
            // source text from 30 down to 14.
            _txtSourceTitle = AddText(_sourceTitleRect.gameObject, font, SourceTitleColor, 12, 24, TextAnchor.MiddleLeft);

            _sourceTextRect = CreateRow("txt_Source", rect, layer);
            _txtSource = AddText(_sourceTextRect.gameObject, font, Color.white, 14, 30, TextAnchor.MiddleLeft);

            _btnShopSale = CreateUINode("btn_ShopSale", rect, layer);
            var saleRect = (RectTransform)_btnShopSale.transform;
            saleRect.anchorMin = new Vector2(0f, 1f);
            saleRect.anchorMax = new Vector2(0f, 1f);
            saleRect.pivot = new Vector2(0f, 1f);
            saleRect.sizeDelta = ShopSaleButtonSize;
            _imgShopSale = AddImage(_btnShopSale, ShopSaleFallbackColor, true);
            var saleButton = _btnShopSale.AddComponent<Button>();
            // With the transition off, pressing the button does not tint the capsule image.
            saleButton.transition = Selectable.Transition.None;
            saleButton.targetGraphic = _imgShopSale;

            GameObject saleText = CreateUINode("txt_ShopSale", saleRect, layer);
            // The label fills the button, inset 10 on the left and right.
            Stretch((RectTransform)saleText.transform, 10f, 10f, 0f, 0f);
            _txtShopSale = AddText(saleText, font, ShopSaleTextColor, 12, 22, TextAnchor.MiddleCenter);

            // The box starts hidden, with a valid single-row size, until SetSourceBox first shows
            // it.
            _btnShopSale.SetActive(false);
            ApplySourceBoxLayout(false);
            _sourceBox.SetActive(false);
        }

        // 執行期找上層的 root Canvas，排序壓在它之上一階（只做一次）
        private void EnsureSourceBoxSorting()
        {
            // overrideSorting doubles as a done flag. If no root canvas is found, the flag stays
            // false and the next display tries again.
            if (_sourceBoxCanvas == null || _sourceBoxCanvas.overrideSorting)
            {
                return;
            }

            // The search starts from the parent, because GetComponentInParent includes the object
            // itself and would otherwise return the box's own canvas.
            Canvas parent = _sourceBox.transform.parent != null
                ? _sourceBox.transform.parent.GetComponentInParent<Canvas>()
                : null;
            Canvas parentRoot = parent != null ? parent.rootCanvas : null;
            if (parentRoot == null)
            {
                return;
            }

            _sourceBoxCanvas.overrideSorting = true;
            _sourceBoxCanvas.sortingLayerID = parentRoot.sortingLayerID;
            // Same sorting layer as the root canvas, one order higher, so the box draws over the
            // rest of the panel.
            _sourceBoxCanvas.sortingOrder = parentRoot.sortingOrder + 1;
        }

        // 用圖集的圖換掉框/按鈕的預設純色
        private void ApplySourceBoxSprites()
        {
            // The lookup runs only while no sprite is assigned. If the atlas or sprite is missing,
            // the fallback colour stays and the lookup is tried again on the next display.
            if (_imgSourceBox != null && _imgSourceBox.sprite == null)
            {
                Sprite sprite = GetAtlasSprite(SourceBoxAtlasName, SourceBoxSpriteName);
                if (sprite != null)
                {
                    _imgSourceBox.sprite = sprite;
                    _imgSourceBox.type = Image.Type.Sliced;
                    _imgSourceBox.fillCenter = true;
                    // 用 spriteScale 調切片邊框粗細
                    _imgSourceBox.pixelsPerUnitMultiplier = SourceBoxSpriteScale;
                    _imgSourceBox.color = SourceBoxTintColor;
                }
            }

            if (_imgShopSale != null && _imgShopSale.sprite == null)
            {
                Sprite sprite = GetAtlasSprite(ShopSaleAtlasName, ShopSaleSpriteName);
                if (sprite != null)
                {
                    _imgShopSale.sprite = sprite;
                    _imgShopSale.type = Image.Type.Sliced;
                    _imgShopSale.fillCenter = true;
                    // 用原檔高度對按鈕高度算倍率，讓膠囊高度剛好對應按鈕高度
                    _imgShopSale.pixelsPerUnitMultiplier = ShopSaleSpriteHeight / ShopSaleButtonSize.y;
                    _imgShopSale.color = Color.white;
                }
            }
        }

        private static Sprite GetAtlasSprite(string atlasName, string spriteName)
        {
            UnityEngine.U2D.SpriteAtlas atlas = AtlasPreloader.GetAtlas(atlasName);
            Sprite sprite = atlas != null ? atlas.GetSprite(spriteName) : null;
            // A missing atlas just returns null without a warning; a warning is logged only when
            // the atlas exists but lacks the named sprite.
            if (atlas != null && sprite == null)
            {
                Debug.LogWarning($"[CanvasSetSkinView] 圖集 {atlasName} 找不到 {spriteName}，獲取來源框先用純色");
            }
            return sprite;
        }

        private static RectTransform CreateRow(string name, Transform parent, int layer)
        {
            var rect = (RectTransform)CreateUINode(name, parent, layer).transform;
            // Anchored to the parent's top edge, stretched across its width, with a top-centre
            // pivot; SetRow then sets the row's vertical extent through its offsets.
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = new Vector2(1f, 1f);
            rect.pivot = new Vector2(0.5f, 1f);
            return rect;
        }

        private static GameObject CreateUINode(string name, Transform parent, int layer)
        {
            var go = new GameObject(name, typeof(RectTransform)) { layer = layer };
            // With worldPositionStays false, the new node keeps its default local values under the
            // parent instead of being adjusted for world space.
            go.transform.SetParent(parent, false);
            return go;
        }

        private static void Stretch(RectTransform rect, float left, float right, float top, float bottom)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.pivot = new Vector2(0.5f, 0.5f);
            // For example, insets of 10, 10, 0, 0 give offsetMin (10, 0) and offsetMax (-10, 0).
            rect.offsetMin = new Vector2(left, bottom);
            rect.offsetMax = new Vector2(-right, -top);
        }

        private static Image AddImage(GameObject go, Color color, bool raycast)
        {
            Image image = go.AddComponent<Image>();
            image.color = color;
            image.raycastTarget = raycast;
            return image;
        }

        // raycast 關掉，面板不擋到畫面上的點擊
        private static Text AddText(GameObject go, Font font, Color color, int minSize, int maxSize, TextAnchor alignment)
        {
            Text text = go.AddComponent<Text>();
            text.font = font;
            text.color = color;
            text.fontSize = maxSize;
            // fontSize starts at the maximum, and best fit shrinks it toward minSize when the text
            // does not fit. Text that still overflows vertically is cut off.
            text.resizeTextForBestFit = true;
            text.resizeTextMinSize = minSize;
            text.resizeTextMaxSize = maxSize;
            text.alignment = alignment;
            text.horizontalOverflow = HorizontalWrapMode.Wrap;
            text.verticalOverflow = VerticalWrapMode.Truncate;
            text.raycastTarget = false;
            // With rich text off, angle brackets in source strings are shown as literal text.
            text.supportRichText = false;
            return text;
        }

        public void SetTitle(string title, Color color)
        {
            TxtTitle.text = title;
            TxtTitle.color = color;
            ImgTshirt.color = color;
        }

        public void SetActionButton(bool visible, string text, bool interactable = true, bool dimmed = false, bool showTicketIcon = false)
        {
            // Interactable and alpha are applied below even when the button is hidden. Dimmed
            // lowers the alpha to 0.5 but leaves the button clickable.
            BtnSetSkin.SetActive(visible);
            if (visible && TxtSetSkinItem != null)
            {
                TxtSetSkinItem.text = text;
            }
            SetBuyIconVisible(visible && showTicketIcon);

            if (_btnSetSkinSelectable != null)
            {
                _btnSetSkinSelectable.interactable = interactable;
            }
            if (_btnSetSkinGroup != null)
            {
                _btnSetSkinGroup.alpha = interactable && !dimmed
                    ? ActionButtonEnabledAlpha
                    : ActionButtonDisabledAlpha;
            }
        }

        // 在按鈕文字左側建立票券圖示（預設隱藏）
        private void CreateBuyIcon()
        {
            if (BtnSetSkin == null || TxtSetSkinItem == null)
            {
                return;
            }

            _txtSetSkinRect = TxtSetSkinItem.rectTransform;
            _txtSetSkinDefaultPos = _txtSetSkinRect.anchoredPosition;
            _txtSetSkinDefaultSize = _txtSetSkinRect.sizeDelta;

            // An icon node already under the button is reused rather than duplicated, then
            // re-parented next to the text.
            Transform existingIcon = BtnSetSkin.transform.Find(BuyIconNodeName);
            GameObject iconObject = existingIcon != null
                ? existingIcon.gameObject
                : new GameObject(BuyIconNodeName, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            iconObject.layer = BtnSetSkin.layer;

            RectTransform iconRect = (RectTransform)iconObject.transform;
            iconRect.SetParent(_txtSetSkinRect.parent, false); // 與文字同層，永遠保持在文字左側
            iconRect.anchorMin = _txtSetSkinRect.anchorMin;
            iconRect.anchorMax = _txtSetSkinRect.anchorMax;
            iconRect.pivot = new Vector2(0.5f, 0.5f);
            iconRect.sizeDelta = BuyIconSize;
            // The icon's centre sits 80 units left of the text's original position, at the same
            // height.
            iconRect.anchoredPosition = new Vector2(_txtSetSkinDefaultPos.x + BuyIconOffsetX, _txtSetSkinDefaultPos.y);

            _imgBuyIcon = iconObject.GetComponent<Image>();
            _imgBuyIcon.raycastTarget = false;
            _imgBuyIcon.preserveAspect = true;
            iconObject.SetActive(false);
        }

        // 顯示票券圖示時把文字往右移並縮窄，隱藏時還原
        private void SetBuyIconVisible(bool visible)
        {
            if (_imgBuyIcon == null || _txtSetSkinRect == null)
            {
                return;
            }

            // The ticket sprite is loaded on the first show and kept afterward.
            if (visible && _imgBuyIcon.sprite == null)
            {
                _imgBuyIcon.sprite = Singleton.Singleton<ResourceService>.Inst.GetItem("system_item_skin_1");
            }

            _imgBuyIcon.gameObject.SetActive(visible);
            // While the icon shows, the text moves 32 to the right and narrows to 170. Hiding the
            // icon restores the values captured in CreateBuyIcon.
            _txtSetSkinRect.anchoredPosition = visible
                ? new Vector2(_txtSetSkinDefaultPos.x + BuyTextOffsetX, _txtSetSkinDefaultPos.y)
                : _txtSetSkinDefaultPos;
            _txtSetSkinRect.sizeDelta = visible
                ? new Vector2(BuyTextWidth, _txtSetSkinDefaultSize.y)
                : _txtSetSkinDefaultSize;
        }

        public void ResetSwitchInteractable()
        {
            // Restores full opacity and input on the switch group.
            SwitchCanvasGroup.alpha = ActionButtonEnabledAlpha;
            SwitchCanvasGroup.blocksRaycasts = true;
            SwitchCanvasGroup.interactable = true;
        }

        public void SetBlockVisible(bool visible)
        {
            if (ImgBlock != null)
            {
                ImgBlock.SetActive(visible);
            }
        }

        public void SetScrollNormalizedByIndex(int index, int count)
        {
            if (WardrobeScrollView == null)
            {
                return;
            }

            // With zero or one item there is nothing to scroll between, so the position is left as
            // it is.
            if (count <= 1)
            {
                return;
            }

            // Maps index 0..count-1 onto 0..1, with out-of-range indices clamped. For example,
            // index 2 of 5 gives 2 / 4 = 0.5.
            float normalized = Mathf.Clamp01(index / (float)(count - 1));
            WardrobeScrollView.horizontalNormalizedPosition = normalized;
        }
    }
}
