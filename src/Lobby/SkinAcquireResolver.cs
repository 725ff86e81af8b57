/*
 * Works out which acquisition source an outfit's appearance page should show. Resolve reads the
 * current time, the store-table rows for the three interface kinds, and the skin's navigation
 * entry, then hands them to Decide, which returns the first source found in priority order.
 * PickBuyOffer is the shared row filter: fashion-ticket price, on sale, in period, cheapest first.
 * FindShopSaleOffer runs the same filter on shop rows that are visible in the mall skin tab, to
 * find a shop price below the direct-buy price. ClubShopTabOf chooses the club shop tab for a
 * club-shop result.
 */
using System.Collections.Generic;
using UnityEngine;
using Utility;
using Utility.Event;
using Utility.Localization;
using Utility.Singleton;

#region - SkinAcquireResolver: 時裝獲取來源解析

namespace Lobby
{
    /// <summary>
    /// 解析「此時裝目前有什麼獲取來源」的表狀態邏輯。
    ///
    /// 優先序（由上而下）：
    /// 1. STORE.csv「皮膚介面」上線中列（時裝卷購買直購）
    /// 2. STORE.csv「商店介面」上線中列（僅做路由存在性判斷，價格另由 <see cref="FindShopSaleOffer"/> 算）
    /// 3. STORE.csv「社團商店介面」上線中列（社團競速商店兌換）
    /// 4. Skin.csv 啟用中的 NAVIGATION_INTERFACE（典藏通行證等導流）
    /// 5. 以上皆無 → None（外觀頁顯示來源 TIP）
    /// </summary>
    public static class SkinAcquireResolver
    {
        /// <summary>用現行快取解析（生產環境路徑）。</summary>
        public static SkinAcquireInfo Resolve(int skinId)
        {
            // A single timestamp is used for every lookup, so all rows and the navigation entry
            // are judged at the same instant.
            long nowMs = SeasonTime.NowMs();
            StoreTable storeTable = Singleton<StoreTable>.Inst;
            // The direct-buy source keeps every matching row because PickBuyOffer chooses among
            // them. Shop and club sources only need to know that a row exists, so they fetch one
            // row each.
            List<StoreClass> skinRows = storeTable?.FindSkinRowsOnSale(skinId, nowMs, "皮膚介面");
            StoreClass shopRow = storeTable?.FindSkinOnSale(skinId, nowMs, "商店介面");
            StoreClass clubRow = storeTable?.FindSkinOnSale(skinId, nowMs, "社團商店介面");

            SkinClass skinConfig = Singleton<SkinTable>.Inst?.FindDataByID(skinId.ToString());
            string skinNavigation = skinConfig?.NAVIGATION_INTERFACE;
            // The navigation is kept only when it is non-blank and ThemeSeasonNavigation reports
            // it open at nowMs. A trimmed copy is passed on.
            string openNavigation = !string.IsNullOrWhiteSpace(skinNavigation)
                && ThemeSeasonNavigation.IsOpen(skinNavigation, nowMs)
                    ? skinNavigation.Trim()
                    : null;

            // A missing skin config passes a tip id of 0, which SourceTip turns into empty text.
            return Decide(skinRows, shopRow, clubRow, openNavigation, skinConfig != null ? skinConfig.SOURCE_TIP_ID : 0, nowMs);
        }

        /// <summary>純決策：呼叫端先把各來源的「目前有效列」算好傳入。</summary>
        public static SkinAcquireInfo Decide(
            IEnumerable<StoreClass> skinInterfaceRows,
            StoreClass shopRow,
            StoreClass clubRow,
            string openNavigation,
            int sourceTipId,
            long nowMs)
        {
            // The order of the checks is the priority. For example, a skin with both a shop row
            // and an open navigation resolves to Shop.
            StoreClass buy = PickBuyOffer(skinInterfaceRows, nowMs);
            if (buy != null)
            {
                return new SkinAcquireInfo
                {
                    Type = SkinAcquireType.Buy,
                    StoreId = buy.STORE_ID,
                    Price = buy.ITEM_PRICE,
                };
            }

            // The Shop result carries no price. FindShopSaleOffer computes the sale price
            // separately.
            if (shopRow != null)
                return new SkinAcquireInfo { Type = SkinAcquireType.Shop };

            if (clubRow != null)
            {
                return new SkinAcquireInfo
                {
                    Type = SkinAcquireType.ClubShop,
                    ClubShopTab = ClubShopTabOf(clubRow),
                };
            }

            // The value is trimmed again because Decide can be called directly with untrimmed
            // input.
            if (!string.IsNullOrWhiteSpace(openNavigation))
            {
                return new SkinAcquireInfo
                {
                    Type = SkinAcquireType.Navigation,
                    Navigation = openNavigation.Trim(),
                };
            }

            return new SkinAcquireInfo
            {
                Type = SkinAcquireType.None,
                SourceTipId = sourceTipId,
            };
        }

        /// <summary>
        /// 從「皮膚介面」列挑上線中、未過期的直購列，價格最低的優先（tie-break 以 STORE_ID 升冪）。
        /// 直購只保留時裝卷幣別；以 PRICE_UNIT 比對（鑽石行為另一筆 PRICE_UNIT=鑽石，不會誤採）。
        /// </summary>
        public static StoreClass PickBuyOffer(IEnumerable<StoreClass> rows, long nowMs)
        {
            // A null sequence returns null. Null rows and rows failing the currency, on-sale or
            // period checks are skipped, so all-filtered input also returns null.
            if (rows == null)
                return null;

            StoreClass best = null;
            foreach (StoreClass row in rows)
            {
                if (row == null)
                    continue;
                // 直購只保留時裝卷幣別（其他幣別行視為異常配置）；以 PRICE_UNIT 比對，鑽石行為另一筆 PRICE_UNIT=鑽石，不會誤採
                if (row.PRICE_UNIT != "時裝卷")
                    continue;
                if (row.ON_SALE != 1)
                    continue;
                if (!row.IsInSalePeriod(nowMs))
                    continue;
                // For example, rows priced 300 (id 12), 200 (id 15) and 200 (id 9) give: 300/12
                // first, then 200/15 for its lower price, then 200/9 for the same price with a
                // lower id. The result is id 9.
                if (best == null
                    || row.ITEM_PRICE < best.ITEM_PRICE
                    || (row.ITEM_PRICE == best.ITEM_PRICE && row.STORE_ID < best.STORE_ID))
                {
                    best = row;
                }
            }

            return best;
        }

        /// <summary>
        /// 外觀解鎖中對話框的「商城特價 x」判定：商城館（皮膚分頁）開通時，
        /// 取此時裝「商店介面」上線中、商城皮膚分頁可見的最低現價列；無列或現價 ≥ <paramref name="buyPrice"/> 時回 null。
        /// </summary>
        public static StoreClass FindShopSaleOffer(int skinId, int buyPrice)
        {
            // Returns null while the mall Store tab is locked, without reading the table.
            if (!MallRoom.IsUnlocked(MallTab.Store))
                return null;

            long nowMs = SeasonTime.NowMs();
            IEnumerable<StoreClass> rows = Singleton<StoreTable>.Inst?.FindSkinRowsOnSale(skinId, nowMs, "商店介面");
            return PickShopSaleOffer(rows, buyPrice, nowMs, IsVisibleInStoreSkinTab);
        }

        /// <summary>
        /// 純商品判定：在 <paramref name="shopRows"/>（已限定「商店介面」＋上線中＋時間內）中，
        /// 挑商城可見（<paramref name="isVisibleInStore"/>）且現價低於 <paramref name="buyPrice"/> 的最低現價列；
        /// 無列或現價 ≥ buyPrice 回 null。
        /// </summary>
        public static StoreClass PickShopSaleOffer(IEnumerable<StoreClass> shopRows, int buyPrice, long nowMs, System.Func<StoreClass, bool> isVisibleInStore)
        {
            // A non-positive buyPrice returns null at once, since no price can be strictly below
            // it.
            if (shopRows == null || buyPrice <= 0)
                return null;

            List<StoreClass> visibleRows = new List<StoreClass>();
            foreach (StoreClass row in shopRows)
            {
                if (row == null)
                    continue;
                // A null predicate treats every row as visible.
                if (isVisibleInStore == null || isVisibleInStore(row))
                    visibleRows.Add(row);
            }

            // Rows are filtered for visibility before PickBuyOffer, so the sale row must also be
            // ticket-priced, on sale and in period. The price must be strictly lower: with
            // buyPrice 300, a cheapest row at 300 gives null, and one at 250 is returned.
            StoreClass best = PickBuyOffer(visibleRows, nowMs);
            if (best == null || best.ITEM_PRICE >= buyPrice)
                return null;

            return best;
        }

        /// <summary>商城皮膚分頁可見性（對映 MallSkinGrid.Refresh 兩條件）：目標為時裝部位，且未被角色擁有過濾隱藏。</summary>
        private static bool IsVisibleInStoreSkinTab(StoreClass row)
        {
            // Only rows targeting the big or small skin slot count as visible in the skin tab.
            if (row.ITEM_TARGET != StoreItemTarget.Skin_Big && row.ITEM_TARGET != StoreItemTarget.Skin_Small)
                return false;

            return !StoreCharacterFilter.IsHiddenByOwnership(row);
        }

        /// <summary>依「商品分頁」欄（ITEM_TYPE）歸分頁；交叉核對 PRICE_UNIT，不一致時記錄警告。</summary>
        private static SocietiesShopTab ClubShopTabOf(StoreClass row)
        {
            // Only an exact ITEM_TYPE match maps to Race. Every other value, including null, maps
            // to Club.
            SocietiesShopTab byItemType = row.ITEM_TYPE == "競速獎章買資源"
                ? SocietiesShopTab.Race
                : SocietiesShopTab.Club;

            SocietiesShopTab byPriceUnit;
            // A recognised PRICE_UNIT decides the tab. An unknown unit logs a warning and falls
            // back to the ITEM_TYPE tab. A mismatch with ITEM_TYPE logs a warning but still
            // returns the PRICE_UNIT tab.
            switch (row.PRICE_UNIT)
            {
                case "社團競速獎章":
                    byPriceUnit = SocietiesShopTab.Race;
                    break;
                case "社團獎章":
                    byPriceUnit = SocietiesShopTab.Club;
                    break;
                default:
                    Debug.LogWarning($"[SkinAcquireResolver] 社團商店 STORE_ID {row.STORE_ID} PRICE_UNIT 不認得：{row.PRICE_UNIT}，改用 ITEM_TYPE 分頁");
                    return byItemType;
            }

            if (byPriceUnit != byItemType)
            {
                Debug.LogWarning($"[SkinAcquireResolver] 社團商店 STORE_ID {row.STORE_ID} PRICE_UNIT（{row.PRICE_UNIT}）與 ITEM_TYPE（{row.ITEM_TYPE}）分頁不一致，以 PRICE_UNIT 為準");
            }

            return byPriceUnit;
        }
    }
}

#endregion
