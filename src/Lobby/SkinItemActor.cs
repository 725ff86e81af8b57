/*
 * Shows one skin card in a list. Initialize finds the name text and selection frame, and
 * CreateMarks builds the equipped and lock marks. UpdateContent and UpdateAppearanceContent then
 * fill these in. Both setup calls must run first; otherwise the null checks silently skip the
 * missing parts. A click reports the card's Index to the callback given to OnSelectionChanged.
 * DoMovement waits a delay staggered by Index and then sends CloseSetSkinBlock; DoResetMoudle
 * cancels that wait.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.Extensions;
using Utility.Localization;
using Utility.Singleton;
using Utility.UI;

namespace Lobby
{
    /// <summary>
    /// 時裝卡片的內容
    /// </summary>
    public readonly struct SkinItemData
    {
        public readonly string Name;
        public readonly bool Owned;
        public readonly int CharacterID;
        public readonly int SkinID;

        public SkinItemData(string name, bool owned, int characterID, int skinID)
        {
            Name = name;
            Owned = owned;
            CharacterID = characterID;
            SkinID = skinID;
        }
    }

    /// <summary>
    /// 時裝卡片：名稱、選取框、裝備中 / 未擁有標記；點擊回報自己的 Index。
    /// 進場位移依 Index 錯開，結束時送 CloseSetSkinBlock。
    /// </summary>
    public class SkinItemActor : MonoBehaviour
    {
        /// <summary>
        /// This is the per-card stagger. Together with EntryDuration, the card at Index 3 fires
        /// after 0.05 × 3 + 0.2 = 0.35 seconds.
        /// </summary>
        private const float EntryDelayStep = 0.05f;
        private const float EntryDuration = 0.2f;

        public int Index;
        public bool IsShownOwned { get; private set; }
        public int SkinID { get; private set; }

        private Text _txtName;
        private GameObject _imgSelect;
        private GameObject _equippedMark;
        private GameObject _lockMark;
        private Action<int> _onSelect;

        public void Initialize()
        {
            _txtName = transform.Find("txt_Name")?.GetComponent<Text>();
            _imgSelect = transform.Find("img_Select")?.gameObject;
            // The lambda reads Index and _onSelect at click time, so later changes to either take
            // effect without initializing again.
            gameObject.GetOrAddComponent<ClickEventWithSound>().OnClickCall = () => _onSelect?.Invoke(Index);
        }

        public void CreateMarks(Sprite equipped, Sprite locked)
        {
            _equippedMark = CreateMark("img_EquippedMark", equipped);
            _lockMark = CreateMark("img_LockMark", locked);
        }

        public void OnSelectionChanged(Action<int> onSelect)
        {
            _onSelect = onSelect;
        }

        public void UpdateContent(SkinItemData data)
        {
            SkinID = data.SkinID;
            var skin = Singleton<SkinTable>.Inst.FindDataByID(data.SkinID.ToString());
            // A missing skin row or an empty localized string falls back to the name passed in
            // data.
            var name = skin != null ? LocalizationMGR.Inst.GetLocalizedString(skin.SKIN_LANGUAGE_ID) : null;
            SetContent(string.IsNullOrEmpty(name) ? data.Name : name, data.Owned);
        }

        public void UpdateAppearanceContent(AppearanceItemData item, int characterID, int skinID)
        {
            // Name and ownership come from the appearance item; only the skin ID is stored.
            SkinID = skinID;
            SetContent(item.Name, item.Owned);
        }

        public void SelectCell(bool isSelected, bool isAnimate)
        {
            if (_imgSelect != null) _imgSelect.SetActive(isSelected);
        }

        public void SetEquipped(bool isEquipped)
        {
            if (_equippedMark != null) _equippedMark.SetActive(isEquipped);
        }

        public void DoMovement()
        {
            // Stopping first means repeated calls restart the wait instead of queuing several
            // CloseSetSkinBlock events.
            StopAllCoroutines();
            // Unity cannot start coroutines on inactive objects, so a hidden card sends nothing.
            if (gameObject.activeInHierarchy) StartCoroutine(EntryMovement());
        }

        public void DoResetMoudle()
        {
            StopAllCoroutines();
        }

        private IEnumerator EntryMovement()
        {
            yield return new WaitForSeconds(EntryDelayStep * Index + EntryDuration);
            LobbyCharacterEvent.Trigger(LobbyCharacterEventType.CloseSetSkinBlock);
        }

        private void SetContent(string name, bool owned)
        {
            IsShownOwned = owned;
            if (_txtName != null) _txtName.text = name ?? string.Empty;
            // The lock mark is visible exactly when the skin is not owned.
            if (_lockMark != null) _lockMark.SetActive(!owned);
        }

        private GameObject CreateMark(string name, Sprite sprite)
        {
            // An existing child with the same name is reused, so calling CreateMarks twice does
            // not add a second mark.
            var existing = transform.Find(name);
            var go = existing != null ? existing.gameObject : new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(transform, false);
            var image = go.GetOrAddComponent<Image>();
            image.sprite = sprite;
            // With raycasting off, the mark does not take clicks meant for the card.
            image.raycastTarget = false;
            // Marks start hidden until SetEquipped or SetContent shows them.
            go.SetActive(false);
            return go;
        }
    }
}
