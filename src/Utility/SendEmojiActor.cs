using UnityEngine;
using UnityEngine.UI;
using Utility.Localization;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// Represents an emoji actor in the Send Emoji UI.
    /// </summary>
    public class SendEmojiActor : MonoBehaviour
    {
        private const string LOC_KEY_EMOJI_COOLDOWN = "398";
        private const string LOC_COOLDOWN_PLACEHOLDER = "N";
        /// <summary>
        /// Shown in the cooldown tip in place of "N". It must be kept in step with
        /// EMOJI_LOCK_DURATION_SEC in CanvasGameSetting.
        /// </summary>
        private const string EMOJI_LOCK_DURATION_DISPLAY = "1";

        [SerializeField]
        private string _index;
        [SerializeField]
        private Image _imgIcon;
        [SerializeField]
        private Sprite _spriteDefault;
        private EmojiData _emojiData;
        private bool _isLock = false;
        private System.Action<string> _onSend;

        /// <summary>
        /// Sets the data for an individual EmojiActor.
        /// </summary>
        /// <param name="data">The emoji data to be set.</param>
        public void SetData(EmojiData data)
        {
            _emojiData = data;
            if (_emojiData != null)
            {
                UpdateIcon();
            }
        }

        /// <summary>
        /// Sets the lock status of the emoji actor.
        /// </summary>
        /// <param name="lockStatus">The lock status to be set.</param>
        public void Lock(bool lockStatus)
        {
            _isLock = lockStatus;
        }

        /// <summary>
        /// Handles the click event for the emoji actor.
        /// </summary>
        public void OnClick()
        {
            // A locked click only shows the cooldown tip and never sends.
            if (_isLock)
            {
                string msg = LocalizationMGR.Inst.GetLocalizedString(LOC_KEY_EMOJI_COOLDOWN);
                msg = msg.Replace(LOC_COOLDOWN_PLACEHOLDER, EMOJI_LOCK_DURATION_DISPLAY);
                TipEvent.Trigger(TipEventType.Fade, msg);
                return;
            }

            if (_emojiData == null) return;
            // The owner's callback takes precedence. Without one, the actor sends directly using
            // its serialized _index as the key.
            if (_onSend != null)
            {
                _onSend.Invoke(_emojiData.ItemName);
                return;
            }

            ClientSend.Inst.UserEmoji(_emojiData.ItemName, _index);
        }

        public void SetOnSend(System.Action<string> onSend)
        {
            _onSend = onSend;
        }

        /// <summary>
        /// Resets the state of the emoji actor.
        /// </summary>
        public void Reset()
        {
            // The lock state is left unchanged. Nulling the data also discards any icon load still
            // in flight.
            _emojiData = null;
            _imgIcon.sprite = _spriteDefault;
        }

        private void UpdateIcon()
        {
            ItemClass itemData = ItemTable.Inst.FindDataByName(_emojiData.ItemName);
            if (itemData != null)
            {
                // A null icon path is passed on as an empty string.
                string iconPath = itemData.ICON ?? "";
                // The load is asynchronous. If SetData or Reset replaces the data first, the stale
                // sprite is discarded rather than overwriting the newer one.
                EmojiData requested = _emojiData;
                TextureCacheData.Inst.LoadData(iconPath, (sprite) =>
                {
                    if (!ReferenceEquals(_emojiData, requested))
                    {
                        return;
                    }
                    _imgIcon.sprite = sprite;
                });
            }
        }
    }
}
