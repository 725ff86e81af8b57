/*
 * Runs the left-hand tab column of a gift panel. Initialize finds the fixed first-recharge and
 * featured buttons and a hidden character-button template, and SetCharacterTabs clones one button
 * per character section. A click reports a section index through OnTabSelected and plays a
 * horizontal bounce. SwitchTab marks tabs on or off by requesting sprite layers, toggling a light
 * and offsetting the selected tab. Sprite loads are asynchronous, so the latest key per Image is
 * tracked to drop stale results, and bounce tweens are tracked per tab so a reposition can kill
 * them. While enabled, the panel also shifts left on wide canvases when screen metrics change.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.Extensions;
using Utility.Other;
using Utility.UI;

namespace Lobby
{
    public class BeginnerGiftLeftActor : MonoBehaviour
    {
        private readonly Dictionary<string, GameObject> _rootTransformCache = new Dictionary<string, GameObject>();

        private GameObject _btnFirstRecharge;
        private GameObject _btnFeatured;

        private GameObject _characterButtonTemplate;
        private Transform _characterButtonParent;

        /// <summary>
        /// One entry per cloned character button. SwitchTab matches SectionIndex against its index,
        /// and CharacterId picks the sprite key. SetCharacterTabs rebuilds the whole list.
        /// </summary>
        private readonly List<(GameObject Root, RectTransform Img, GameObject Title, int SectionIndex, int CharacterId)> _characterButtons
            = new List<(GameObject, RectTransform, GameObject, int, int)>();

        private RectTransform _imgFirstRecharge;
        private RectTransform _imgFeatured;

        /// <summary>
        /// Raised with the clicked tab's section index before its bounce starts; nothing in this
        /// class calls SwitchTab on its own.
        /// </summary>
        public Action<int> OnTabSelected;
        public Action OnClose;

        /// <summary>
        /// Latest sprite key requested for each layer Image. A load callback whose key no longer
        /// matches is dropped, so rapid tab switching cannot leave an older sprite showing.
        /// </summary>
        private readonly Dictionary<Image, string> _pendingLayerKeys = new Dictionary<Image, string>();
        /// <summary>
        /// Running bounce tween per tab. There is at most one per tab, because PlayTabBounce kills
        /// the previous one first.
        /// </summary>
        private readonly Dictionary<RectTransform, Tween> _bounceTweens = new Dictionary<RectTransform, Tween>();

        private RectTransform _rect;
        private CanvasScaler _canvasScaler;
        /// <summary>
        /// _basePositionX is captured once, on the first successful enable, so repeated
        /// ApplyStickLeft calls shift from the same origin instead of accumulating.
        /// </summary>
        private bool _basePositionCached;
        private float _basePositionX;

        /// <summary>
        /// The subscription is paired with OnDisable, so the handler is registered at most once
        /// while enabled. The immediate call picks up screen changes made while this was disabled.
        /// </summary>
        private void OnEnable()
        {
            CacheBasePosition();
            ScreenMetrics.OnChanged += ApplyStickLeft;
            ApplyStickLeft();
        }

        private void OnDisable()
        {
            ScreenMetrics.OnChanged -= ApplyStickLeft;
        }

        /// <summary>
        /// Must run before SwitchTab, SetCharacterTabs or any click, because it fills the button,
        /// image and template fields those use.
        /// </summary>
        public void Initialize()
        {
            InitializeUI();
            InitializeUIClickEvent();
        }

        public void RefreshLocalizedTexts()
        {
            SetupFirstRechargeTitle();
        }

        /// <summary>
        /// Index 0 selects first recharge, 1 selects featured, and any other value is compared with
        /// each character button's SectionIndex. Every tab that doesn't match gets its off sprites
        /// and zero offset, so only matching tabs end up shown as selected.
        /// </summary>
        public void SwitchTab(int index)
        {
            bool isFirst = index == BeginnerGiftSectionIndex.FirstRecharge;
            bool isFeatured = index == BeginnerGiftSectionIndex.Featured;

            SetTabLayers(_imgFirstRecharge, "first", isFirst);
            SetTabLayers(_imgFeatured, "topic", isFeatured);

            ApplySelectedOffset(_imgFirstRecharge, isFirst);
            ApplySelectedOffset(_imgFeatured, isFeatured);

            foreach (var button in _characterButtons)
            {
                var img = button.Img;
                int section = button.SectionIndex;
                int charId = button.CharacterId;
                bool isOn = section == index;
                // Character 1002 uses key "002", which requests sprites such as
                // limited_time_pack_002_on_base.
                SetTabLayers(img, GetCharacterSpriteKey(charId), isOn);
                ApplySelectedOffset(img, isOn);
            }
        }

        public void UpdateTabVisibility(bool hasFirstRecharge, bool hasFeatured)
        {
            _btnFirstRecharge?.SetActive(hasFirstRecharge);
            _btnFeatured?.SetActive(hasFeatured);
        }

        /// <summary>
        /// Replaces all character buttons. Old ones have their bounce killed and their Images
        /// removed from the pending-sprite map, so late loads are ignored, and then they are
        /// destroyed. A null list leaves no character tabs. New tabs show no selection until
        /// SwitchTab is called.
        /// </summary>
        public void SetCharacterTabs(List<BeginnerGiftCharacterSection> sections, Func<int, string> nameResolver)
        {
            foreach (var button in _characterButtons)
            {
                var root = button.Root;
                var img = button.Img;

                // Also removes the tween's dictionary entry, which would otherwise keep the
                // destroyed tab as a key.
                KillTabBounce(img);

                if (img != null)
                {
                    var layerImages = img.GetComponentsInChildren<Image>(true);
                    for (int i = 0; i < layerImages.Length; i++)
                    {
                        _pendingLayerKeys.Remove(layerImages[i]);
                    }
                }

                Destroy(root);
            }

            _characterButtons.Clear();

            if (sections == null)
            {
                return;
            }

            for (int i = 0; i < sections.Count; i++)
            {
                var section = sections[i];
                var root = Instantiate(_characterButtonTemplate, _characterButtonParent);
                // InitializeUI keeps the template inactive, so each clone must be activated.
                root.SetActive(true);

                var img = root.transform.Find("img_Character") as RectTransform;

                Transform titleTr = root.transform.Find("img_Character/txt_CharacterTitle");
                Text titleText = titleTr?.GetComponent<Text>();
                GameObject titleObj = titleTr != null ? titleTr.gameObject : null;

                if (titleText != null && nameResolver != null)
                {
                    titleText.text = nameResolver(section.CharacterId);
                }

                // Character ids without a listed color resolve to null, which leaves the
                // template's outline color.
                ApplyTitleOutlineColor(titleText, ResolveCharacterOutlineHex(section.CharacterId));

                int capturedIdx = section.SectionIndex;

                root.GetOrAddComponent<ClickEventWithSound>().OnClickCall = () =>
                {
                    SelectTabWithBounce(capturedIdx, img);
                };

                _characterButtons.Add((root, img, titleObj, capturedIdx, section.CharacterId));
            }
        }

        /// <summary>
        /// Runs only until it succeeds. If this object has no RectTransform, nothing is cached and
        /// ApplyStickLeft stays a no-op.
        /// </summary>
        private void CacheBasePosition()
        {
            if (_basePositionCached)
            {
                return;
            }

            _rect = transform as RectTransform;
            if (_rect == null)
            {
                return;
            }

            _basePositionX = _rect.anchoredPosition.x;
            _basePositionCached = true;
        }

        /// <summary>
        /// Moves the panel left from its cached x by the canvas overflow. It is skipped while
        /// ScreenMetrics reports an abnormal window, leaving the last applied position in place.
        /// </summary>
        private void ApplyStickLeft()
        {
            if (_rect == null || !_basePositionCached)
            {
                return;
            }

            if (ScreenMetrics.IsAbnormalWindow)
            {
                return;
            }

            // The CanvasScaler is looked up on first use and then kept.
            if (_canvasScaler == null)
            {
                _canvasScaler = GetComponentInParent<CanvasScaler>();
            }

            ScreenMetrics.GetSafeFrame(_canvasScaler, Vector2.zero, out var safeBottomLeft, out var safeTopRight);
            var canvasSize = ScreenMetrics.GetCanvasSize(_canvasScaler);
            // How far the canvas reaches past the design width on the left, less the safe-area inset
            // there: 0 on a design-width screen, 180 on a 1440-wide one. Clamped at zero: the panel
            // is only ever shifted left of its base, never right.
            float overflow = Mathf.Max(0f, (canvasSize.x - ScreenMetrics.Design.x) * 0.5f - (safeBottomLeft.x + canvasSize.x * 0.5f));
            var anchored = _rect.anchoredPosition;
            anchored.x = _basePositionX - overflow;
            _rect.anchoredPosition = anchored;
        }

        private void InitializeUI()
        {
            _btnFirstRecharge = Utilities.Select(_rootTransformCache, transform, "SwitchLayout/Layout/btn_FirstRecharge");
            _btnFeatured = Utilities.Select(_rootTransformCache, transform, "TabContent/btn_Featured");

            _imgFirstRecharge = Utilities.Select(_rootTransformCache, transform, "SwitchLayout/Layout/btn_FirstRecharge/img_FirstRecharge").transform as RectTransform;
            _imgFeatured = Utilities.Select(_rootTransformCache, transform, "TabContent/btn_Featured/img_Featured").transform as RectTransform;

            _characterButtonTemplate = Utilities.Select(_rootTransformCache, transform, "TabContent/btn_Character");

            // Clones are parented where the template sits, so they lay out as its siblings.
            _characterButtonParent = _characterButtonTemplate.transform.parent;
            // Hidden so the template itself never shows as a tab; only its clones are activated.
            _characterButtonTemplate.SetActive(false);

            SetupFirstRechargeTitle();
        }

        /// <summary>
        /// RefreshLocalizedTexts also calls this, which re-applies the constant text and the fixed
        /// outline color.
        /// </summary>
        private void SetupFirstRechargeTitle()
        {
            var title = Utilities.Select(_rootTransformCache, transform, "txt_FirstRechargeTitle")
                ?.GetComponent<Text>();

            if (title != null)
            {
                title.text = BeginnerGiftConst.TitleTextFirstRecharge;
            }

            ApplyTitleOutlineColor(title, "#5A2E14");
        }

        /// <summary>
        /// Does nothing when there is no Text, no hex, no BoxOutline component, or a hex that
        /// ColorUtility cannot parse. In each of those cases the existing outline color stays.
        /// </summary>
        private static void ApplyTitleOutlineColor(Text title, string hex)
        {
            if (title == null || string.IsNullOrEmpty(hex))
            {
                return;
            }

            var outline = title.GetComponent<BoxOutline>();
            if (outline == null)
            {
                return;
            }

            if (ColorUtility.TryParseHtmlString(hex, out Color color))
            {
                outline.effectColor = color;
            }
        }

        /// <summary>
        /// Only the last three digits of the id choose the color: 1002 and 2002 both give #72380D.
        /// Ids whose remainder isn't listed get null.
        /// </summary>
        private static string ResolveCharacterOutlineHex(int characterId)
        {
            switch (characterId % 1000)
            {
                case 1: return "#720D33";
                case 2: return "#72380D";
                case 3: return "#4C1F7A";
                case 4: return "#656565";
                case 7: return "#42238E";
                case 9: return "#1F3B7A";
                default: return null;
            }
        }

        private void InitializeUIClickEvent()
        {
            _btnFirstRecharge.GetOrAddComponent<ClickEventWithSound>().OnClickCall =
                () => { SelectTabWithBounce(BeginnerGiftSectionIndex.FirstRecharge, _imgFirstRecharge); };

            _btnFeatured.GetOrAddComponent<ClickEventWithSound>().OnClickCall =
                () => { SelectTabWithBounce(BeginnerGiftSectionIndex.Featured, _imgFeatured); };
        }

        /// <summary>
        /// Loads the base and icon layers for one tab state. For example, key "first" in the on
        /// state requests limited_time_pack_first_on_base and limited_time_pack_first_on_icon,
        /// placed at layout.OnBase and layout.OnIcon. Keys missing from TabLayouts use
        /// TabLayoutDefault.
        /// </summary>
        private void SetTabLayers(RectTransform tab, string key, bool isOn)
        {
            if (tab == null)
            {
                return;
            }

            if (!BeginnerGiftConst.TabLayouts.TryGetValue(key, out var layout))
            {
                layout = BeginnerGiftConst.TabLayoutDefault;
            }

            string suffix = isOn ? "_on" : "_off";
            string baseKey = "limited_time_pack_" + key + suffix;
            SetTabLayer(FindTabLayer(tab, "img_TabBase"),
                baseKey + "_base",
                isOn ? layout.OnBase : layout.OffBase);
            SetTabLayer(FindTabLayer(tab, "img_TabIcon"),
                baseKey + "_icon",
                isOn ? layout.OnIcon : layout.OffIcon);

            var light = tab.Find("img_TabLight");
            if (light != null)
            {
                // The light child is shown only on a selected tab.
                light.gameObject.SetActive(isOn);
            }
        }

        private static Image FindTabLayer(RectTransform tab, string name)
        {
            Transform node = tab.Find(name);
            return node != null ? node.GetComponent<Image>() : null;
        }

        /// <summary>
        /// Records the requested key before the load starts, so the callback can tell whether a
        /// newer request for the same Image has replaced it.
        /// </summary>
        private void SetTabLayer(Image img, string spriteKey, Vector2 layoutTopLeft)
        {
            if (img == null)
            {
                return;
            }

            _pendingLayerKeys[img] = spriteKey;

            TextureCacheData.Inst.LoadData(spriteKey, sprite =>
            {
                // img == null also catches an Image destroyed before the load finished, through
                // Unity's destroyed-object equality.
                if (img == null || sprite == null)
                {
                    return;
                }

                if (!_pendingLayerKeys.TryGetValue(img, out var latestKey) || latestKey != spriteKey)
                {
                    return;
                }

                img.sprite = sprite;
                // Native size is set first, then the position. The layout y is negated, so a
                // positive layout y moves the layer down.
                img.SetNativeSize();
                img.rectTransform.anchoredPosition = new Vector2(layoutTopLeft.x, -layoutTopLeft.y);
            }, true);
        }

        /// <summary>
        /// The callback runs before the bounce, so any position the handler sets (for example
        /// SwitchTab's selected offset) becomes the rest position the bounce reads.
        /// </summary>
        private void SelectTabWithBounce(int sectionIndex, RectTransform tab)
        {
            OnTabSelected?.Invoke(sectionIndex);
            PlayTabBounce(tab);
        }

        /// <summary>
        /// Animates progress from 0 to 1 linearly over TabBounceDuration and writes rest x plus the
        /// keyed offset on each update; y stays at rest. SetLink ties the tween to the tab's
        /// GameObject, so it is killed if that object is destroyed.
        /// </summary>
        private void PlayTabBounce(RectTransform tab)
        {
            if (tab == null)
            {
                return;
            }

            KillTabBounce(tab);

            float restX = tab.anchoredPosition.x;
            float restY = tab.anchoredPosition.y;

            var tween = DOVirtual.Float(0f, 1f, BeginnerGiftConst.TabBounceDuration, progress =>
            {
                float offsetX = EvaluateTabBounceOffset(progress);
                tab.anchoredPosition = new Vector2(restX + offsetX, restY);
            })
                .SetEase(Ease.Linear)
                .SetLink(tab.gameObject);

            _bounceTweens[tab] = tween;
        }

        /// <summary>
        /// Kill(false) stops the tween without jumping to its end, leaving the tab wherever the
        /// bounce had moved it.
        /// </summary>
        private void KillTabBounce(RectTransform tab)
        {
            if (tab == null || !_bounceTweens.TryGetValue(tab, out var existing))
            {
                return;
            }

            _bounceTweens.Remove(tab);
            if (existing != null && existing.IsActive())
            {
                existing.Kill(false);
            }
        }

        /// <summary>
        /// Piecewise keyframe curve. It picks the first segment whose end time is at or after
        /// progress, or the last segment for anything later. It maps progress to 0..1 within that
        /// segment, eases it with the cubic Bezier and interpolates the two offsets. Example with
        /// keyTimes {0, 0.5, 1}: progress 0.25 uses segment 1 at span 0.5. Needs equal-length key
        /// arrays; with fewer than two keys it returns 0.
        /// </summary>
        private static float EvaluateTabBounceOffset(float progress)
        {
            float[] keyTimes = BeginnerGiftConst.TabBounceKeyTimes;
            float[] keyOffsets = BeginnerGiftConst.TabBounceKeyOffsets;
            int last = keyTimes.Length - 1;

            for (int i = 1; i <= last; i++)
            {
                if (progress <= keyTimes[i] || i == last)
                {
                    float span = Mathf.InverseLerp(keyTimes[i - 1], keyTimes[i], progress);
                    float eased = EvaluateCubicBezier(span,
                        BeginnerGiftConst.TabBounceBezierP1,
                        BeginnerGiftConst.TabBounceBezierP2);
                    // Unclamped, so an eased value outside 0..1 can overshoot the keyed offsets.
                    return Mathf.LerpUnclamped(keyOffsets[i - 1], keyOffsets[i], eased);
                }
            }

            return 0f;
        }

        /// <summary>
        /// Treats p1 and p2 as the inner control points of a curve from (0,0) to (1,1). It bisects
        /// for the t whose x equals the input, then returns y at that t. Twenty halvings pin t
        /// within about one millionth, assuming the x component only rises, which holds when p1.x
        /// and p2.x lie in 0..1.
        /// </summary>
        private static float EvaluateCubicBezier(float x, Vector2 p1, Vector2 p2)
        {
            const int iterations = 20;
            float lo = 0f;
            float hi = 1f;
            float t = x;
            for (int i = 0; i < iterations; i++)
            {
                t = (lo + hi) * 0.5f;
                if (BezierComponent(t, p1.x, p2.x) < x)
                {
                    lo = t;
                }
                else
                {
                    hi = t;
                }
            }

            return BezierComponent(t, p1.y, p2.y);
        }

        /// <summary>
        /// One axis of a cubic Bezier with end values 0 and 1. At t = 0.5 it gives 0.375 * c1 +
        /// 0.375 * c2 + 0.125.
        /// </summary>
        private static float BezierComponent(float t, float c1, float c2)
        {
            float inv = 1f - t;
            return 3f * inv * inv * t * c1 + 3f * inv * t * t * c2 + t * t * t;
        }

        /// <summary>
        /// The running bounce is killed first; otherwise its next update would overwrite this
        /// position. y is always reset to 0.
        /// </summary>
        private void ApplySelectedOffset(RectTransform tab, bool isOn)
        {
            if (tab == null)
            {
                return;
            }

            KillTabBounce(tab);
            tab.anchoredPosition = new Vector2(isOn ? BeginnerGiftConst.TabSelectedOffsetX : 0f, 0f);
        }

        /// <summary>
        /// Zero-padded last three digits of the id: 7 and 1007 both give "007". The same key
        /// selects both the tab layout and the sprite names.
        /// </summary>
        private static string GetCharacterSpriteKey(int characterId)
        {
            return (characterId % 1000).ToString("D3");
        }
    }
}
