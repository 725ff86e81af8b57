/*
 * A card shown during board animation. It swaps the image to the sprite for the card's attribute,
 * toggles a selection frame and a usable hint, grays the image, and shows or hides itself through
 * CanvasGroup alpha. DoScale hands off to a CharacterScale on the same object. Reset restores
 * index, scale, color, hint and visibility before reuse, but keeps CardInfoData.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Utility
{
    /// <summary>
    /// 動畫中的卡片（CardItem prefab 根節點）：屬性圖、灰階、可使用提示、選取框、顯示/隱藏
    /// </summary>
    public class CardActor : MonoBehaviour
    {
        /// <summary>
        /// Half-intensity opaque gray. The non-gray state uses white, which leaves the sprite
        /// untinted.
        /// </summary>
        public static readonly Color GrayColor = new Color(0.5f, 0.5f, 0.5f, 1f);

        public bool isSelf;
        public CardInfo CardInfoData;
        /// <summary>
        /// -1 means no slot; Reset sets it back to -1.
        /// </summary>
        public int index = -1;
        public SelectCardActor selectCardActor;
        [SerializeField] private Image _imgCard;
        [SerializeField] private GameObject _objHint;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private Sprite[] _attributeSprites;

        public bool IsGray { get; private set; }

        /// <summary>
        /// 設定卡片屬性圖；isSelect 顯示選取框，isDrop 讓掉落卡蓋在其他卡上面
        /// </summary>
        public void SetCardAttributes(CardInfo card, bool isSelect, bool isDrop)
        {
            // AttributesType indexes the sprite array. A null card, a missing array, or a value
            // outside 0 to length-1 keeps the current sprite, e.g. type 5 with four sprites is
            // ignored.
            if (card != null && _attributeSprites != null && card.AttributesType >= 0 && card.AttributesType < _attributeSprites.Length)
            {
                _imgCard.sprite = _attributeSprites[card.AttributesType];
            }
            if (selectCardActor != null)
            {
                if (isSelect) selectCardActor.Show();
                else selectCardActor.Hide();
            }
            if (isDrop)
            {
                // The last sibling is drawn over the other children of the same parent.
                transform.SetAsLastSibling();
            }
        }

        public void SetGrayColor(bool gray)
        {
            IsGray = gray;
            _imgCard.color = gray ? GrayColor : Color.white;
        }

        public void ResetColor()
        {
            SetGrayColor(false);
        }

        public void ShowCanUseHint()
        {
            _objHint.SetActive(true);
        }

        public void ClearCanUseHint()
        {
            _objHint.SetActive(false);
        }

        /// <summary>
        /// 由 0 放大出現（CharacterScale 完成時通知）
        /// </summary>
        public void DoScale()
        {
            GetComponent<CharacterScale>()?.Play();
        }

        public void HideCard()
        {
            // Hides by alpha only, so the GameObject stays active.
            _canvasGroup.alpha = 0f;
        }

        public void ShowCard()
        {
            _canvasGroup.alpha = 1f;
        }

        /// <summary>
        /// 回收前還原（CardInfoData 保留：回收後仍用它設定格位）
        /// </summary>
        public void Reset()
        {
            index = -1;
            transform.localScale = Vector3.one;
            ResetColor();
            ClearCanUseHint();
            ShowCard();
        }
    }
}
