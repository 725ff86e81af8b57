/*
 * Maps season title and match-effect IDs to a localisation key or animation name by appending the
 * ID to a fixed prefix. IDs of zero or below mean none, which gives an empty title or a false
 * TryGetMatchEffect.
 */
using Utility.Localization;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 賽季外觀（稱號、配對特效）的暫用資料：稱號文字取自語系 season_title_ID，特效動畫名為 match_effect_ID
    /// </summary>
    public static class SeasonCosmeticPlaceholder
    {
        public static string GetTitleText(int titleID)
        {
            return titleID > 0 ? MonoSingleton<LocalizationMGR>.Inst.GetLocalizedString("season_title_" + titleID) : string.Empty;
        }

        public static bool TryGetMatchEffect(int effectID, out string animation)
        {
            animation = effectID > 0 ? "match_effect_" + effectID : null;
            return animation != null;
        }

        /// <summary>
        /// 沒有帳號（機器人）的卡位不顯示特效
        /// </summary>
        public static int ResolveMatchEffectID(int rawID, string account)
        {
            // A null or empty account forces ID 0, which TryGetMatchEffect then rejects.
            return string.IsNullOrEmpty(account) ? 0 : rawID;
        }
    }
}
