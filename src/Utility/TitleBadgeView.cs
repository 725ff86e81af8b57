/*
 * Displays a title badge: a frame sprite with the localized title name drawn on it in a bold font,
 * fitted to the frame's middle area. Ensure finds or builds the node under a parent and wraps it.
 * Set hides the badge, looks up the name, then loads the frame sprite and the font asynchronously.
 * The badge is shown only if no later Set or Clear has happened in the meantime. A version counter
 * shared by Set, Clear and the callbacks discards stale results. The gray state stored by SetGray
 * is reapplied on every show, and the callback reports hidden, badge shown, or fall back to text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Utility
{
    /// <summary>
    /// 称号徽章显示控件，只读取图片缓存与官方称号名称表。
    /// </summary>
    public sealed class TitleBadgeView
    {
        public const string DefaultNodeName = "img_TitleBadge";
        public const string FrameKeyPrefix = "system_title_frame_";
        public const float FrameSourceWidth = 1024f;
        public const float FrameSourceHeight = 192f;
        /// <summary>
        /// Frame width over height, about 5.33. SetHeight multiplies by this so the node keeps the
        /// frame's proportions.
        /// </summary>
        public const float FrameAspect = FrameSourceWidth / FrameSourceHeight;
        /// <summary>
        /// Fractions of the frame width that bound the text area. The label is anchored between
        /// them, and the text width uses their difference, about 0.513 of the frame width.
        /// </summary>
        public const float SafeAreaLeft = 0.24414062f;
        public const float SafeAreaRight = 0.75683594f;
        /// <summary>
        /// Font size limits as fractions of badge height. Example: a height of 60 gives a max of 25
        /// and a min of 16.
        /// </summary>
        public const float FontSizeMaxRatio = 0.42f;
        public const float FontSizeMinRatio = 0.26f;
        /// <summary>
        /// Outline offset as a fraction of height, with a floor of 2. A height of 60 gives 2.1,
        /// while a height of 40 gives 1.4 and is raised to 2.
        /// </summary>
        public const float OutlineDistanceRatio = 0.035f;
        public const float OutlineMinDistance = 2f;
        public const int OutlineHalfSample = 1;
        private const string BoldFontKey = "Font95";
        private const string LabelNodeName = "txt_TitleBadge";
        private static readonly Color TextColor = Color.white;
        private static readonly Color GrayTextColor = new Color32(196, 196, 196, 255);
        private static readonly Color OutlineColor = new Color32(42, 42, 42, 255);

        private readonly RectTransform _root;
        private readonly Image _frame;
        private readonly Text _label;
        private readonly BoxOutline _outline;
        /// <summary>
        /// Incremented by every Set and Clear. Async callbacks compare their captured value against
        /// it and drop results from calls that have been superseded.
        /// </summary>
        private int _version;
        private bool _isGray;
        private Material _grayMaterial;

        public RectTransform RectTransform => _root;
        public GameObject GameObject => _root != null ? _root.gameObject : null;
        public float Height => _root != null ? _root.sizeDelta.y : 0f;
        public float Width => _root != null ? _root.sizeDelta.x : 0f;

        public static TitleBadgeView Ensure(RectTransform parent, string nodeName = DefaultNodeName)
        {
            if (parent == null)
            {
                return null;
            }

            // An existing child with this name is reused, so repeated calls share one node. Each
            // call still returns a new wrapper with its own version counter.
            var existing = parent.Find(nodeName);
            var root = existing != null ? existing.gameObject : CreateNodes(parent, nodeName);
            return new TitleBadgeView(root);
        }

        public static string GetFrameKey(int titleID)
        {
            return FrameKeyPrefix + titleID;
        }

        public static string GetOfficialName(int titleID)
        {
            if (titleID <= 0)
            {
                return string.Empty;
            }

            // The name comes from the item table entry found for this title ID, via its message
            // ID. A missing entry or message ID yields an empty string.
            var item = Singleton.Singleton<ItemTable>.Inst.FindDataByType("TitleID", titleID.ToString());
            if (item == null || string.IsNullOrEmpty(item.MESSAGE_ID))
            {
                return string.Empty;
            }

            return Singleton.MonoSingleton<Localization.LocalizationMGR>.Inst.GetLocalizedString(item.MESSAGE_ID) ?? string.Empty;
        }

        public void SetHeight(float height)
        {
            if (_root == null)
            {
                return;
            }

            // Example: a height of 48 gives a width of 256.
            _root.sizeDelta = new Vector2(height * FrameAspect, height);
        }

        public void SetGray(bool isGray, Material grayMaterial)
        {
            _isGray = isGray;
            _grayMaterial = grayMaterial;
            ApplyGray();
        }

        public void Set(int titleID, Action<TitleBadgeResult> onResult)
        {
            // The version is taken before anything else, so any earlier pending load is
            // invalidated even when this call returns early.
            var version = ++_version;
            Hide();

            if (_root == null)
            {
                return;
            }

            if (titleID <= 0)
            {
                // Non-positive IDs mean no title, so the badge stays hidden.
                onResult?.Invoke(TitleBadgeResult.Hidden);
                return;
            }

            var name = GetOfficialName(titleID);
            if (string.IsNullOrEmpty(name))
            {
                // Without an official name, the caller is told to fall back to text and no sprite
                // is requested.
                onResult?.Invoke(TitleBadgeResult.Text);
                return;
            }

            // The sprite and the font both arrive through callbacks. Each callback re-checks the
            // version, so after a later Set or Clear this result is dropped and onResult is never
            // called for it.
            Singleton.Singleton<TextureCacheData>.Inst.LoadData(GetFrameKey(titleID), sprite =>
            {
                if (!IsCurrent(version))
                {
                    return;
                }

                if (sprite == null)
                {
                    onResult?.Invoke(TitleBadgeResult.Text);
                    return;
                }

                Singleton.MonoSingleton<Localization.LocalizationMGR>.Inst.GetLocalizedAssetAsync<Font>(BoldFontKey, font =>
                {
                    if (!IsCurrent(version))
                    {
                        return;
                    }

                    if (font == null)
                    {
                        onResult?.Invoke(TitleBadgeResult.Text);
                        return;
                    }

                    Show(sprite, font, name);
                    onResult?.Invoke(TitleBadgeResult.Badge);
                });
            }, false);
        }

        public void Clear()
        {
            // Bumping the version here voids any load still pending from an earlier Set.
            _version++;
            Hide();
        }

        private TitleBadgeView(GameObject root)
        {
            _root = (RectTransform)root.transform;
            _frame = root.GetComponent<Image>();
            var label = _root.Find(LabelNodeName);
            _label = label != null ? label.GetComponent<Text>() : null;
            // The label and outline are found by child name. If the label is missing, IsCurrent is
            // always false, so no loaded result is ever shown or reported.
            _outline = label != null ? label.GetComponent<BoxOutline>() : null;
        }

        private bool IsCurrent(int version)
        {
            // Also returns false once the node has been destroyed, because Unity's null check
            // treats destroyed objects as null.
            return version == _version && _root != null && _frame != null && _label != null;
        }

        private void Hide()
        {
            if (_frame != null)
            {
                _frame.sprite = null;
            }

            if (_root != null)
            {
                _root.gameObject.SetActive(false);
            }
        }

        private void Show(Sprite sprite, Font font, string name)
        {
            // Height is read at show time, so a height set afterwards does not resize text that is
            // already shown.
            var height = _root.sizeDelta.y;
            _frame.sprite = sprite;
            _label.font = font;
            var outlineDistance = Mathf.Max(OutlineMinDistance, height * OutlineDistanceRatio);
            if (_outline != null)
            {
                _outline.effectDistance = new Vector2(outlineDistance, -outlineDistance);
            }
            ApplyGray();
            _root.gameObject.SetActive(true);

            // Example: width 256 and height 48 give a safe width of about 131.2, an outline of
            // max(2, 1.68) = 2, a text width of about 127.2, and font sizes from 12 to 20.
            var textWidth = Mathf.Max(0f, _root.sizeDelta.x * (SafeAreaRight - SafeAreaLeft) - outlineDistance * 2f);
            var maxSize = Mathf.Max(1, Mathf.RoundToInt(height * FontSizeMaxRatio));
            var minSize = Mathf.Clamp(Mathf.RoundToInt(height * FontSizeMinRatio), 1, maxSize);
            LegacyTextSingleLine.Set(_label, name, maxSize, minSize, textWidth);
        }

        private void ApplyGray()
        {
            if (_frame != null)
            {
                // Assigning a null material makes the Image fall back to its default material when
                // gray is turned off.
                _frame.material = _isGray ? _grayMaterial : null;
            }

            if (_label != null)
            {
                _label.color = _isGray ? GrayTextColor : TextColor;
            }
        }

        private static GameObject CreateNodes(RectTransform parent, string nodeName)
        {
            // The frame and label nodes take the parent's layer, so the same cameras render them.
            var root = new GameObject(nodeName, typeof(RectTransform));
            root.layer = parent.gameObject.layer;
            var rootTransform = (RectTransform)root.transform;
            rootTransform.SetParent(parent, false);

            var frame = root.AddComponent<Image>();
            frame.preserveAspect = true;
            frame.raycastTarget = false;

            var label = new GameObject(LabelNodeName, typeof(RectTransform));
            label.layer = root.layer;
            var labelTransform = (RectTransform)label.transform;
            labelTransform.SetParent(rootTransform, false);
            // Anchored between the safe-area fractions with zero offsets, the label covers exactly
            // the frame's middle text area at any size.
            labelTransform.anchorMin = new Vector2(SafeAreaLeft, 0f);
            labelTransform.anchorMax = new Vector2(SafeAreaRight, 1f);
            labelTransform.pivot = new Vector2(0.5f, 0.5f);
            labelTransform.offsetMin = Vector2.zero;
            labelTransform.offsetMax = Vector2.zero;

            var text = label.AddComponent<Text>();
            text.alignment = TextAnchor.MiddleCenter;
            // Overflow modes stop Text from wrapping or clipping. Fitting the name to one line is
            // done by the single-line sizing call in Show.
            text.horizontalOverflow = HorizontalWrapMode.Overflow;
            text.verticalOverflow = VerticalWrapMode.Overflow;
            text.supportRichText = false;
            text.raycastTarget = false;
            text.color = TextColor;

            var outline = label.AddComponent<BoxOutline>();
            outline.effectColor = OutlineColor;
            outline.effectDistance = new Vector2(OutlineMinDistance, -OutlineMinDistance);
            outline.halfSampleCountX = OutlineHalfSample;
            outline.halfSampleCountY = OutlineHalfSample;

            // The node starts inactive, and only Show activates it.
            root.SetActive(false);
            return root;
        }
    }
}
