/*
 * Builds the display strings for an outfit's source section. Almost every string goes through
 * FallbackText.Get with a key followed by hardcoded variants for three further languages.
 * SourceTip also reads LocalizationMGR directly for tip ids that have no hardcoded text.
 */
using UnityEngine;
using Utility;
using Utility.Localization;
using Utility.Singleton;

#region - SkinSourceText: 時裝獲取來源文案

namespace Lobby
{
    /// <summary>
    /// 時裝「獲取來源」區塊文案。MGR 未填時的備援文字集中於 FallbackText。
    /// </summary>
    public static class SkinSourceText
    {
        /// <summary>區塊標題：來源。</summary>
        public static string SourceTitle => FallbackText.Get("來源", "獲取來源", "获取来源", "Source");

        /// <summary>商城特價條文字（外觀解鎖中對話框的 HandBook 選取按鈕）。</summary>
        public static string ShopSale(int price)
        {
            // FallbackText supplies the localized template. The price is formatted by
            // CurrencyConverter with 0 as its second argument and placed into the {0} slot.
            return string.Format(FallbackText.Get("商城特價 {0}", "商城特價 {0}", "商城特价 {0}", "Shop Sale {0}"), Singleton<CurrencyConverter>.Inst.FormatConversion(price, 0));
        }

        /// <summary>時裝卷說明標題。</summary>
        public static string TicketGuideTitle => FallbackText.Get("時裝卷", "時裝券", "时装券", "Fashion Ticket");

        /// <summary>
        /// 時裝卷說明文字（依 Skin.csv 行為占位表「時裝券介紹文案」寫死）。
        /// </summary>
        public static string TicketGuideBody => FallbackText.Get("用來在外觀頁購買造型。可以從這些地方取得：\n・商城「禮包」的限時特惠包（用鑽石購買）\n・社團競速商店兌換\n・社團競速賽季第 1 名（已擁有豪華版時返還）\n・排位賽季達標獎勵",
                 "用來在外觀頁購買造型。可以從這些地方取得：\n・商城「禮包」的限時特惠包（用鑽石購買）\n・社團競速商店兌換\n・社團競速賽季第 1 名（已擁有豪華版時返還）\n・排位賽季達標獎勵",
                 "用来在外观页购买造型。可以从这些地方取得：\n・商城「礼包」的限时特惠包（用钻石购买）\n・社团竞速商店兑换\n・社团竞速赛季第 1 名（已拥有豪华版时返还）\n・排位赛季达标奖励",
                 "Used to buy outfits on the Outfit page. You can get them from:\n・Limited-time packs in the Shop \"Packs\" tab (bought with Diamonds)\n・Club Race Shop exchange\n・1st place in a Club Race season (refunded if you already own the Deluxe version)\n・Ranked season milestone rewards");

        /// <summary>
        /// 來源 TIP 顯示文字：依 Skin.csv SOURCE_TIP_ID 查 LocalizationData；
        /// 8607/8608/8609 使用寫死的備援文字。
        /// </summary>
        public static string SourceTip(int sourceTipId)
        {
            // Zero or negative ids return empty text without any lookup.
            if (sourceTipId <= 0)
                return string.Empty;

            string id = sourceTipId.ToString();
            // Three ids have hardcoded fallbacks through FallbackText. Every other id goes
            // straight to LocalizationMGR and yields empty text when the lookup is null, empty or
            // whitespace.
            switch (sourceTipId)
            {
                case 8607: return FallbackText.Get(id, "初始造型", "初始造型", "Initial Outfit");
                case 8608: return FallbackText.Get(id, "商城購買", "商城购买", "Shop Purchase");
                case 8609: return FallbackText.Get(id, "社團競速商店兌換", "社团竞速商店兑换", "Club Race Shop Exchange");
                default:
                    string text = MonoSingleton<LocalizationMGR>.Inst.GetLocalizedString(id);
                    if (!string.IsNullOrWhiteSpace(text))
                        return text;
                    return string.Empty;
            }
        }
    }
}

#endregion
