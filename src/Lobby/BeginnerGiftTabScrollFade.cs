using UnityEngine;
using UnityEngine.UI;

namespace Lobby
{
    // Fades the top edge of the tab scroll viewport, but only while the content is scrolled.
    // Implemented by moving the RectMask2D top padding (with softness) in by the scroll offset,
    // up to the fade height.
    [RequireComponent(typeof(ScrollRect), typeof(RectMask2D))]
    public class BeginnerGiftTabScrollFade : MonoBehaviour
    {
        [SerializeField] private int _fadeHeight = BeginnerGiftConst.TabScrollFadeHeight;

        private ScrollRect _scrollRect;
        private RectMask2D _mask;

        private void Awake()
        {
            _scrollRect = GetComponent<ScrollRect>();
            _mask = GetComponent<RectMask2D>();
            // Softness only fades inside the padded rect, so its height equals the fade height.
            _mask.softness = new Vector2Int(0, _fadeHeight);
            // The listener is added here and removed in OnDestroy. It also fires while the
            // component is disabled.
            _scrollRect.onValueChanged.AddListener(OnScroll);
        }

        private void OnEnable()
        {
            UpdateFade();
        }

        private void OnDestroy()
        {
            if (_scrollRect != null)
            {
                _scrollRect.onValueChanged.RemoveListener(OnScroll);
            }
        }

        private void OnScroll(Vector2 _)
        {
            UpdateFade();
        }

        private void UpdateFade()
        {
            if (_scrollRect == null || _scrollRect.content == null)
            {
                return;
            }

            // Scroll offset of the content, clamped to the fade height.
            var over = Mathf.Clamp(_scrollRect.content.anchoredPosition.y, 0f, _fadeHeight);
            // At rest the top padding is -56, pushing the soft edge entirely outside the viewport.
            // Once scrolled 56 or more it is 0, so the full fade shows. The mask also extends 96
            // units past the left edge.
            var padding = new Vector4(-BeginnerGiftConst.TabScrollLeftBleed, 0f, 0f, -(_fadeHeight - over));

            // Assign only on change, so scroll events that leave the offset clamped do not touch
            // the mask.
            if (_mask.padding != padding)
            {
                _mask.padding = padding;
            }
        }
    }
}
