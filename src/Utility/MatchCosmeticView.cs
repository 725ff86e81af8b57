/*
 * Builds the cosmetic parts of a match screen: a title label cloned from a player's name text, a
 * badge placed beside it, and looping Spine match effects. The title and badge methods look up
 * their node by name under the name text's parent and create it only when it is missing, so
 * repeated calls reuse the same objects. EnsureVsTitle and EnsureReadyTitle pair the title with a
 * badge in a MatchTitle, putting the badge below an anchor or above the name. For effects,
 * SetMatchEffect creates a SkeletonGraphic from a source's skeleton data when none exists, then
 * plays the effect's animation looping on track 0. If any step fails, it hides the effect instead.
 */
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine.UI;

namespace Utility
{
    public static class MatchCosmeticView
    {
        public const string TitleNodeName = "txt_title";
        public const string TitleBadgeNodeName = "img_TitleBadge";
        public const string MatchEffectNodeName = "spine_matchEffect";
        public const int TitleFontSize = 26;
        public const int TitleMinFontSize = 20;
        public const float TitleHeight = 30f;
        public const float MatchEffectScale = 0.5f;
        public const float VsTitleBadgeHeight = 52f;
        /// <summary>
        /// Applied only when EnsureVsTitle gets its own badge anchor; without one the badge sits
        /// flush under the name.
        /// </summary>
        public const float VsTitleBadgeGap = 28f;
        public const float ReadyTitleBadgeHeight = 44f;

        /// <summary>
        /// These styles are applied only when CreateTitle clones a new title, not to a title node
        /// that already exists.
        /// </summary>
        private static readonly UnityEngine.Color TitleColor = new UnityEngine.Color(1f, 0.86f, 0.42f, 1f);
        private static readonly UnityEngine.Color TitleOutlineColor = new UnityEngine.Color(0.16470589f, 0.16470589f, 0.16470589f, 1f);
        private static readonly UnityEngine.Vector2 TitleOutlineDistance = new UnityEngine.Vector2(2f, -2f);

        public static MatchTitle EnsureVsTitle(Text nameText, UnityEngine.RectTransform badgeAnchor)
        {
            if (null == nameText) return null;
            var title = EnsureTitle(nameText, TitleNodeName, false, 0f);
            // With no separate anchor, the badge is placed relative to the name and created under
            // the name's parent.
            var anchor = null != badgeAnchor ? badgeAnchor : nameText.rectTransform;
            var badge = TitleBadgeView.Ensure(anchor.parent as UnityEngine.RectTransform, TitleBadgeNodeName);
            if (null != badge)
            {
                badge.SetHeight(VsTitleBadgeHeight);
                // Worked example: anchor height 36, gap 28, badge height 52 puts the badge centre
                // 18 + 28 + 26 = 72 units below the anchor centre.
                PlaceBadgeBelow(badge.RectTransform, anchor, null != badgeAnchor ? VsTitleBadgeGap : 0f);
            }
            return new MatchTitle(title, badge);
        }

        /// <summary>
        /// Unlike the VS layout, both the title and the badge go above the name, each pulled down
        /// by the same overlap.
        /// </summary>
        public static MatchTitle EnsureReadyTitle(Text nameText, string textNodeName, string badgeNodeName, float overlap)
        {
            if (null == nameText) return null;
            var title = EnsureTitle(nameText, textNodeName, true, overlap);
            var badge = TitleBadgeView.Ensure(nameText.transform.parent as UnityEngine.RectTransform, badgeNodeName);
            if (null != badge)
            {
                badge.SetHeight(ReadyTitleBadgeHeight);
                PlaceBadgeAbove(badge.RectTransform, nameText.rectTransform, overlap);
            }
            return new MatchTitle(title, badge);
        }

        public static Text EnsureTitle(Text nameText, string nodeName = TitleNodeName, bool placeAbove = false, float overlap = 0f)
        {
            if (null == nameText) return null;

            // The lookup is by name under the label's parent, so a title made by an earlier call
            // is found and returned as it is, without restyling or repositioning.
            var existing = nameText.transform.parent.Find(nodeName);
            // If the node exists but has no Text component, this returns null.
            if (null != existing) return existing.GetComponent<Text>();

            return CreateTitle(nameText, nodeName, placeAbove, overlap);
        }

        public static void SetTitle(Text title, int titleID)
        {
            if (null == title) return;

            var titleText = SeasonCosmeticPlaceholder.GetTitleText(titleID);
            // A title ID with no text clears the label and hides it, so a later player with no
            // title never shows a stale one.
            if (string.IsNullOrEmpty(titleText))
            {
                title.text = string.Empty;
                title.gameObject.SetActive(false);
                return;
            }

            title.gameObject.SetActive(true);
            LegacyTextSingleLine.Set(title, titleText, TitleFontSize, TitleMinFontSize);
        }

        public static SkeletonGraphic FindMatchEffect(UnityEngine.Transform parent, string nodeName = MatchEffectNodeName)
        {
            if (null == parent) return null;

            var target = parent.Find(nodeName);
            if (null == target) return null;

            return target.GetComponent<SkeletonGraphic>();
        }

        public static void SetMatchEffect(ref SkeletonGraphic effect, UnityEngine.Transform parent, SkeletonGraphic source, int effectID, string nodeName = MatchEffectNodeName)
        {
            string animation;
            // The conditions short-circuit, so an effect ID with no animation never creates a
            // node. HideMatchEffect accepts the null effect that may remain.
            if (!SeasonCosmeticPlaceholder.TryGetMatchEffect(effectID, out animation)
                || !EnsureMatchEffect(ref effect, parent, source, nodeName)
                || !HasAnimation(effect, animation))
            {
                HideMatchEffect(effect);
                return;
            }

            effect.gameObject.SetActive(true);
            // Initialize(true) rebuilds the skeleton before the animation is set on track 0,
            // looping.
            effect.Initialize(true);
            effect.AnimationState.SetAnimation(0, animation, true);
        }

        public static void HideMatchEffect(SkeletonGraphic effect)
        {
            if (null == effect) return;

            // AnimationState can be null on a graphic that was never initialized, hence the
            // null-conditional.
            effect.AnimationState?.ClearTrack(0);
            effect.gameObject.SetActive(false);
        }

        public static void Clear(MatchTitle title, SkeletonGraphic effect)
        {
            title?.Clear();
            HideMatchEffect(effect);
        }

        /// <summary>
        /// Out-of-range or null input yields 0 rather than throwing. For example, list [5, 7] at
        /// index 2 gives 0, and at index 1 gives 7.
        /// </summary>
        public static int ValueAt(List<int> list, int index)
        {
            return null == list || index < 0 || index >= list.Count ? 0 : list[index];
        }

        public static void ApplySlotMatchEffects(
            SkeletonGraphic[] effects,
            System.Func<int, UnityEngine.UI.Image> slotImageAt,
            SkeletonGraphic source,
            List<int> characterIDs,
            List<int> rawMatchEffectIDs,
            string account,
            string nodeNamePrefix)
        {
            if (null == effects || null == slotImageAt) return;

            for (var i = 0; i < effects.Length; i++)
            {
                // A slot whose character ID is 0 gets effect ID 0 instead of a resolved raw ID.
                var sourceID = ValueAt(characterIDs, i) == 0
                    ? 0
                    : SeasonCosmeticPlaceholder.ResolveMatchEffectID(ValueAt(rawMatchEffectIDs, i), account);
                var slotImage = slotImageAt(i);
                // A missing slot image leaves the parent null, so no effect can be found or
                // created for that slot and it is hidden.
                var slotParent = null != slotImage ? slotImage.transform.parent : null;
                // Node names are 1-based. Prefix "fx" gives "fx1" for slot 0.
                var nodeName = string.Format("{0}{1}", nodeNamePrefix, i + 1);

                // An effect already in the scene under that name is reused before SetMatchEffect
                // would create a new one.
                if (null == effects[i]) effects[i] = FindMatchEffect(slotParent, nodeName);
                SetMatchEffect(ref effects[i], slotParent, source, sourceID, nodeName);
            }
        }

        public static void HideMatchEffects(SkeletonGraphic[] effects)
        {
            if (null == effects) return;
            foreach (var effect in effects) HideMatchEffect(effect);
        }

        private static Text CreateTitle(Text nameText, string nodeName, bool placeAbove, float overlap)
        {
            // The clone copies every component of the name text into the same parent, so the title
            // keeps the name's font, alignment and pivot.
            var go = UnityEngine.Object.Instantiate(nameText.gameObject, nameText.transform.parent);
            go.name = nodeName;

            var title = go.GetComponent<Text>();
            title.color = TitleColor;
            title.resizeTextForBestFit = false;
            title.fontSize = TitleFontSize;
            title.text = string.Empty;

            // Outline components copied from the name are removed and replaced by a single
            // BoxOutline with the title's colour and offset.
            foreach (var outline in go.GetComponents<Outline>()) UnityEngine.Object.Destroy(outline);
            var outlineEffect = go.GetComponent<global::BoxOutline>();
            if (null == outlineEffect) outlineEffect = go.AddComponent<global::BoxOutline>();
            outlineEffect.effectColor = TitleOutlineColor;
            outlineEffect.effectDistance = TitleOutlineDistance;
            outlineEffect.halfSampleCountX = 1;
            outlineEffect.halfSampleCountY = 1;

            var nameRect = nameText.rectTransform;
            var titleRect = title.rectTransform;
            titleRect.sizeDelta = new UnityEngine.Vector2(nameRect.sizeDelta.x, TitleHeight);
            var nameToCenter = nameRect.pivot.y;
            var nameHeight = nameRect.rect.height;
            // The clone shares the name's pivot, so the same pivot fraction applies to both
            // heights. Worked example: pivot 0.5, name height 40, overlap 4 gives 20 + 15 - 4 = 31
            // above. Below with overlap 0 it gives -(20 + 15) = -35.
            var verticalOffset = placeAbove
                ? nameHeight * (1f - nameToCenter) + TitleHeight * nameToCenter - overlap
                : -(nameHeight * nameToCenter + TitleHeight * (1f - nameToCenter)) + overlap;
            // The offset is rotated by the name's local rotation, so a tilted name gets a title
            // along its own vertical axis.
            var localOffset = nameRect.localRotation * new UnityEngine.Vector3(0f, verticalOffset, 0f);
            titleRect.anchoredPosition = nameRect.anchoredPosition + new UnityEngine.Vector2(localOffset.x, localOffset.y);

            // New titles start hidden. SetTitle activates one only when its ID maps to text.
            go.SetActive(false);
            return title;
        }

        private static void PlaceBadgeBelow(UnityEngine.RectTransform badge, UnityEngine.RectTransform anchor, float gap)
        {
            var localCenter = LocalCenter(anchor);
            // The badge is centred half the anchor height, plus the gap, plus half its own height
            // below the anchor's centre, always unrotated.
            var offset = anchor.rect.height * 0.5f + gap + badge.sizeDelta.y * 0.5f;
            SetCentered(badge, UnityEngine.Quaternion.identity, localCenter + new UnityEngine.Vector3(0f, -offset, 0f));
        }

        private static void PlaceBadgeAbove(UnityEngine.RectTransform badge, UnityEngine.RectTransform nameRect, float overlap)
        {
            var localCenter = LocalCenter(nameRect);
            var offset = nameRect.rect.height * 0.5f + badge.sizeDelta.y * 0.5f - overlap;
            // The badge takes the name's rotation and is offset along the name's rotated up axis.
            var rotation = nameRect.localRotation;
            SetCentered(badge, rotation, localCenter + rotation * new UnityEngine.Vector3(0f, offset, 0f));
        }

        private static UnityEngine.Vector3 LocalCenter(UnityEngine.RectTransform rect)
        {
            // rect.center is measured from the pivot in unscaled local units, so it is scaled and
            // rotated before being added to the local position. This gives the visual centre in
            // parent space.
            var centerOffset = UnityEngine.Vector3.Scale(rect.rect.center, rect.localScale);
            return rect.localPosition + rect.localRotation * centerOffset;
        }

        private static void SetCentered(UnityEngine.RectTransform rect, UnityEngine.Quaternion rotation, UnityEngine.Vector3 localCenter)
        {
            // Setting the pivot and anchors to the middle makes localPosition the rect's centre,
            // which is what the placement math computes. Scale is reset and z is zeroed.
            rect.pivot = rect.anchorMin = rect.anchorMax = new UnityEngine.Vector2(0.5f, 0.5f);
            rect.localRotation = rotation;
            rect.localScale = UnityEngine.Vector3.one;
            rect.localPosition = new UnityEngine.Vector3(localCenter.x, localCenter.y, 0f);
        }

        private static bool EnsureMatchEffect(ref SkeletonGraphic effect, UnityEngine.Transform parent, SkeletonGraphic source, string nodeName)
        {
            // An existing effect counts as success even if it uses different skeleton data.
            // HasAnimation then decides whether it can play.
            if (null != effect) return true;
            // Creation needs a parent and a source with a skeleton data asset to copy from.
            if (null == parent || null == source || null == source.skeletonDataAsset) return false;

            effect = SkeletonGraphic.NewSkeletonGraphicGameObject(source.skeletonDataAsset, parent, source.material);
            effect.name = nodeName;
            effect.raycastTarget = false;
            var rect = effect.rectTransform;
            rect.anchorMin = rect.anchorMax = new UnityEngine.Vector2(0.5f, 0.5f);
            rect.anchoredPosition = UnityEngine.Vector2.zero;
            // The new graphic is centred in its parent at half scale. It is moved to the first
            // sibling so it renders behind the other children, and it starts inactive until an
            // animation is set.
            rect.localScale = UnityEngine.Vector3.one * MatchEffectScale;
            rect.SetAsFirstSibling();
            effect.gameObject.SetActive(false);
            return true;
        }

        private static bool HasAnimation(SkeletonGraphic effect, string animation)
        {
            if (null == effect.skeletonDataAsset) return false;
            // The animation name is checked against the loaded skeleton data, so an unknown name
            // hides the effect instead of reaching SetAnimation.
            var data = effect.skeletonDataAsset.GetSkeletonData(true);
            return null != data && null != data.FindAnimation(animation);
        }
    }
}
