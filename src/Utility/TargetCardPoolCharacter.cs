/*
 * Shows cards in slots that are this object's children, matched by child index. The card array is
 * sized to the child count on first use, so children added later have no slot. SetCard stores a
 * card and updates its cell's sprite, tint and visibility. The color methods tint cells grey or
 * white, and IsGray reads that tint back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Utility
{
    /// <summary>
    /// 卡池格位：子節點依序為格位（Image + CanvasGroup），卡片落定後顯示在格位上
    /// </summary>
    public class TargetCardPoolCharacter : MonoBehaviour
    {
        [SerializeField] private Sprite[] _attributeSprites;
        private CardInfo[] _cards;

        private CardInfo[] Cards => _cards ??= new CardInfo[transform.childCount];

        public CardInfo GetCard(int slot)
        {
            return slot >= 0 && slot < Cards.Length ? Cards[slot] : null;
        }

        public void SetCard(int slot, CardInfo card, bool isDrop = false)
        {
            if (slot < 0 || slot >= Cards.Length) return;
            Cards[slot] = card;
            var cell = transform.GetChild(slot);
            var image = cell.GetComponent<Image>();
            // The sprite changes only when the attribute index falls inside the sprite array.
            // Otherwise, and for a null card, the cell keeps its previous sprite.
            if (card != null && _attributeSprites != null && card.AttributesType >= 0 && card.AttributesType < _attributeSprites.Length)
            {
                image.sprite = _attributeSprites[card.AttributesType];
            }
            // 非一般狀態的卡顯示為灰
            image.color = card != null && !card.IsNormal ? CardActor.GrayColor : Color.white;
            // Alpha 0 hides an empty slot while its Image and tint stay as they are.
            cell.GetComponent<CanvasGroup>().alpha = card != null ? 1f : 0f;
        }

        public void CloseOneCard(int slot)
        {
            if (slot < 0 || slot >= Cards.Length) return;
            Cards[slot] = null;
            transform.GetChild(slot).GetComponent<CanvasGroup>().alpha = 0f;
        }

        /// <summary>
        /// 格位上卡片的屬性；空格回傳 -1
        /// </summary>
        public int GetSameCardAttributesType(int index)
        {
            var card = GetCard(index);
            return card != null ? card.AttributesType : -1;
        }

        public void ResetCardColor()
        {
            for (int i = 0; i < Cards.Length; i++)
            {
                // Restores the tint SetCard gives: grey only for a card that is not normal, white
                // for normal cards and empty slots.
                SetColor(i, Cards[i] != null && !Cards[i].IsNormal);
            }
        }

        /// <summary>
        /// 與 index 格同屬性的卡保持原色，其他變灰
        /// </summary>
        public void SetSameCardColor(int index)
        {
            int type = GetSameCardAttributesType(index);
            for (int i = 0; i < Cards.Length; i++)
            {
                // Suppose slot 2 holds attribute 1. Normal cards with attribute 1 stay white,
                // while empty slots, non-normal cards and other attributes turn grey. An empty
                // index slot gives -1, so every slot turns grey unless a normal card carries
                // attribute -1.
                SetColor(i, Cards[i] == null || !Cards[i].IsNormal || Cards[i].AttributesType != type);
            }
        }

        /// <summary>
        /// 中獎（滑動鎖）狀態的格位變灰
        /// </summary>
        public void SetSlideLockGray(int slot)
        {
            SetColor(slot, true);
        }

        public bool IsGray(int slot)
        {
            // Compares the exact tint, so the result reflects whichever of SetCard or the color
            // methods last touched the cell.
            return transform.GetChild(slot).GetComponent<Image>().color == CardActor.GrayColor;
        }

        private void SetColor(int slot, bool gray)
        {
            // Out-of-range slots are ignored, and this also covers SetSlideLockGray.
            if (slot < 0 || slot >= Cards.Length) return;
            transform.GetChild(slot).GetComponent<Image>().color = gray ? CardActor.GrayColor : Color.white;
        }
    }
}
