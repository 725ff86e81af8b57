/*
 * Fills and toggles a popup that shows one item from ItemTable: a title, the localized name and
 * tip, a frame sprite, and an icon. Initialize must run first. It finds the child Text and Image
 * components, wires the close button to Hide, and starts hidden. Show looks the item up by name
 * and fills every field. For the skill currency type it loads the icon through an asynchronous
 * callback. The _seq counter, bumped by both Show and Hide, lets that callback detect that the
 * popup has since shown another item or closed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.Extensions;
using Utility.Localization;
using Utility.Other;
using Utility.Singleton;
using Utility.UI;

namespace Lobby
{
    /// <summary>Lobbyitem_detail.prefab 的 wrapper。
    /// 顯示 ItemTable 的 MESSAGE_ID (品名) / TIP_ID (說明) / PRIZE_TYPE 對應的 icon 與框。</summary>
    public class BeginnerGiftItemDetail : MonoBehaviour
    {
        private const string RaritySr = "SR";
        private const string RaritySsr = "SSR";
        /// <summary>
        /// These three frame sprites are assigned in the inspector. ResolveFrame returns one of
        /// them for each item.
        /// </summary>
        [SerializeField] private Sprite _frameBlue;
        [SerializeField] private Sprite _framePurple;
        [SerializeField] private Sprite _frameGold;

        private Text _txtTitle;
        private Text _txtName;
        private Text _txtTip;
        private Text _txtCloseHint;
        private Image _imgFrame;
        private Image _imgIcon;
        private int _seq;   // Show/Hide 的序號：非同步回傳時序號不符則捨棄舊 icon

        /// <summary>
        /// Used by Utilities.Select for the lookups in Initialize.
        /// </summary>
        private readonly Dictionary<string, GameObject> _rootTransformCache = new Dictionary<string, GameObject>();

        public void Initialize()
        {
            _txtTitle = Utilities.Select(_rootTransformCache, transform, BeginnerGiftConst.UiNameTxtDetailTitle)
                .GetComponent<Text>();
            _txtName = Utilities.Select(_rootTransformCache, transform, BeginnerGiftConst.UiNameTxtDetailName)
                .GetComponent<Text>();
            _txtTip = Utilities.Select(_rootTransformCache, transform, BeginnerGiftConst.UiNameTxtDetailTip)
                .GetComponent<Text>();
            _txtCloseHint = Utilities.Select(_rootTransformCache, transform, BeginnerGiftConst.UiNameTxtDetailCloseHint)
                .GetComponent<Text>();
            CloseHintFlash.Attach(_txtCloseHint);
            _imgFrame = Utilities.Select(_rootTransformCache, transform, BeginnerGiftConst.UiNameImgDetailFrame)
                .GetComponent<Image>();
            _imgIcon = Utilities.Select(_rootTransformCache, transform, BeginnerGiftConst.UiNameImgDetailIcon)
                .GetComponent<Image>();

            var closeBtn = Utilities.Select(_rootTransformCache, transform, BeginnerGiftConst.UiNameBtnDetailClose)
                .GetOrAddComponent<ClickEventWithSound>();
            closeBtn.SoundType = SoundType.Cancel;
            closeBtn.OnClickCall = Hide;

            // Hide also bumps _seq, so the popup starts inactive and the counter is already past
            // 0.
            Hide();
        }

        public void Show(string itemName)
        {
            ItemClass item = ItemTable.Inst.FindDataByName(itemName);
            // An unknown name returns before _seq changes or anything is written, so the popup
            // keeps whatever it showed before and stays in its current visibility.
            if (item == null)
            {
                return;
            }

            _seq++;

            _txtTitle.text = BeginnerGiftConst.TitleTextItemDetail;
            _txtCloseHint.text = BeginnerGiftConst.HintTextTapToClose;
            // A null MESSAGE_ID is replaced with an empty key, so a lookup is still made rather
            // than passing null.
            _txtName.text = LocalizationMGR.Inst.GetLocalizedString(item.MESSAGE_ID ?? "");
            // TIP_ID is interpolated, so whatever its type, it becomes the lookup key as text.
            _txtTip.text = LocalizationMGR.Inst.GetLocalizedString($"{item.TIP_ID}");
            _imgFrame.sprite = ResolveFrame(item.PRIZE_TYPE, item.RARITY);

            // icon：SkillCurrency 走 GetSkillIconByType（非同步，以 _seq 捨棄過期回傳）；
            // 其餘走 SetItemIcon。
            ResourceService.Inst.CancelItemIcon(_imgIcon);
            // The previous item's icon is cleared first, so it never shows while the new icon is
            // loading or when the load gives nothing.
            _imgIcon.sprite = null;
            if (item.PRIZE_TYPE == "SkillCurrency")
            {
                // Trace: Show sets _seq to 3 and captures 3. If Hide then runs, _seq becomes 4.
                // The callback sees 3 != 4 and leaves the icon alone.
                int seq = _seq;
                ResourceService.Inst.GetSkillIconByType(item.PRIZE_TYPE, item.TARGET_ID, sprite =>
                {
                    // this == null covers the component having been destroyed before the callback
                    // arrives. A null sprite keeps the cleared icon.
                    if (this == null || seq != _seq || sprite == null) { return; }
                    _imgIcon.sprite = sprite;
                });
            }
            else
            {
                ResourceService.Inst.SetItemIcon(_imgIcon, item.PRIZE_TYPE, item.TARGET_ID);
            }

            gameObject.SetActive(true);
        }

        public void Hide()
        {
            _seq++;   // 使任何在途 GetSkillIconByType 的 callback 失效（防止快速 Show/Hide 後回傳舊 icon）
            gameObject.SetActive(false);
        }

        /// <summary>依物品類型決定框色：GoldCoin=藍、GammaCoin=金、CharacterID=紫，其餘依 RARITY。</summary>
        private Sprite ResolveFrame(string prizeType, string rarity)
        {
            // The prize type checks run before rarity. A CharacterID item marked SSR still gets
            // the purple frame, and a GoldCoin item always gets blue.
            if (prizeType == "GoldCoin") { return _frameBlue; }
            if (prizeType == "GammaCoin") { return _frameGold; }
            if (prizeType == "CharacterID") { return _framePurple; }  // 角色
            // 其他：依 RARITY 決定
            switch (rarity)
            {
                case RaritySr: return _framePurple;   // SR → 紫框
                case RaritySsr: return _frameGold;    // SSR → 金框
                // Any other rarity, including null or empty, falls here, so an item with no rarity
                // set gets the blue frame.
                default: return _frameBlue;           // 其他 → 藍框
            }
        }
    }
}
