/*
 * Decides which skins in a character's skin list count as owned or equipped and what the action
 * button shows. Before Select, callers set the character and equipped skin with SetCharacter and
 * the owned IDs with SetOwnedSkins. The two injected delegates supply acquisition info for unowned
 * skins and whether the character itself is owned.
 */
using System;
using System.Collections.Generic;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 時裝卡片的擁有 / 裝備判定與選取結果（動作按鈕要顯示什麼）。
    /// 角色擁有時，時裝清單第一件（初始造型）視為已擁有。
    /// </summary>
    public sealed class SkinSelectionController
    {
        public struct SelectionResult
        {
            public bool IsValid;
            public int SelectedIndex;
            public int SelectedSkinId;
            public bool IsOwned;
            public SkinAcquireInfo Acquire;
            public SkinActionKind Action;
            public bool ShowActionButton;
            public string ActionText;
            public bool IsActionInteractable;
            public bool IsActionDimmed;
        }

        private readonly Func<int, SkinAcquireInfo> _resolve;
        private readonly Func<int, bool> _isCharacterOwned;
        /// <summary>
        /// The HashSet ignores duplicate IDs; SetOwnedSkins replaces its contents, and a null
        /// sequence leaves it empty.
        /// </summary>
        private readonly HashSet<int> _owned = new HashSet<int>();
        private int _characterId;
        private int _equippedSkinId;

        public SkinSelectionController(Func<int, SkinAcquireInfo> resolve, Func<int, bool> isCharacterOwned)
        {
            _resolve = resolve;
            _isCharacterOwned = isCharacterOwned;
        }

        public void SetCharacter(int characterId, int equippedSkinId)
        {
            _characterId = characterId;
            _equippedSkinId = equippedSkinId;
        }

        public void SetOwnedSkins(IEnumerable<int> skinIds)
        {
            _owned.Clear();
            if (skinIds != null)
            {
                _owned.UnionWith(skinIds);
            }
        }

        public bool IsOwnedByIndex(List<int> skins, int index)
        {
            if (skins == null || index < 0 || index >= skins.Count)
            {
                return false;
            }
            // Index 0 counts as owned when the character is owned, even if its ID is not in
            // _owned. For skins [501, 502] with an owned character, 501 is owned.
            return _owned.Contains(skins[index]) || (index == 0 && _isCharacterOwned(_characterId));
        }

        public bool IsEquippedByIndex(List<int> skins, int index)
        {
            // Short-circuiting keeps skins[index] in range, and an unowned skin never counts as
            // equipped even when its ID matches _equippedSkinId.
            return IsOwnedByIndex(skins, index) && skins[index] == _equippedSkinId;
        }

        public SelectionResult Select(List<int> skins, int index)
        {
            if (skins == null || index < 0 || index >= skins.Count)
            {
                // default leaves IsValid and ShowActionButton false and Action as None, so invalid
                // input shows no button.
                return default;
            }
            var result = new SelectionResult
            {
                IsValid = true,
                SelectedIndex = index,
                SelectedSkinId = skins[index],
                IsOwned = IsOwnedByIndex(skins, index),
                ShowActionButton = true,
                IsActionInteractable = true,
            };
            // Checks run equipped, then owned, then unowned; equipped must come first because
            // every equipped skin also passes the owned check.
            if (IsEquippedByIndex(skins, index))
            {
                result.Action = SkinActionKind.None;
                result.ActionText = FallbackText.Get("", "已裝備", "已装备", "Equipped");
                result.IsActionInteractable = false;
            }
            else if (result.IsOwned)
            {
                result.Action = SkinActionKind.Equip;
                result.ActionText = FallbackText.Get("", "裝備", "装备", "Equip");
            }
            else
            {
                // _resolve runs only for unowned skins, so Acquire stays default, with Type None,
                // for equipped and owned ones.
                result.Acquire = _resolve(result.SelectedSkinId);
                if (result.Acquire.Type == SkinAcquireType.Buy)
                {
                    result.Action = SkinActionKind.Buy;
                    // The button text is the price formatted by CurrencyConverter rather than a
                    // fixed label.
                    result.ActionText = Singleton<CurrencyConverter>.Inst.FormatConversion(result.Acquire.Price);
                }
                else
                {
                    // 沒有獲取途徑時按鈕變暗，點了只顯示來源 TIP
                    result.Action = SkinActionKind.Acquire;
                    result.ActionText = FallbackText.Get("", "前往獲取", "前往获取", "Get");
                    // Shop, ClubShop and Navigation stay bright; only None dims, and the button
                    // stays interactable in every case.
                    result.IsActionDimmed = result.Acquire.Type == SkinAcquireType.None;
                }
            }
            return result;
        }
    }

    public enum SkinActionKind
    {
        None,
        Equip,
        Buy,
        Acquire,
    }

    /// <summary>
    /// 時裝獲取來源（SkinAcquireResolver 的解析結果）
    /// </summary>
    public struct SkinAcquireInfo
    {
        public SkinAcquireType Type;
        public int StoreId;
        public int Price;
        public SocietiesShopTab ClubShopTab;
        public string Navigation;
        public int SourceTipId;
    }

    public enum SkinAcquireType
    {
        None,
        Buy,
        Shop,
        ClubShop,
        Navigation,
    }

    /// <summary>
    /// 把伺服器的已擁有時裝清單同步進選取控制器
    /// </summary>
    public static class StoreSkinOwnedSync
    {
        public static void Sync(SkinListInfo info, SkinSelectionController selection)
        {
            // The null-conditional calls turn a null controller into a no-op, and a null info
            // clears the owned set.
            selection?.SetOwnedSkins(info?.Skins);
        }
    }
}
