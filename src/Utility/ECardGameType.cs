/*
 * Card battle types with explicit numeric values, so stored or sent numbers map straight to
 * members.
 */
namespace Utility
{
    /// <summary>
    /// 卡牌對戰類型（CacheData.GetCardGameType）
    /// </summary>
    public enum ECardGameType
    {
        EGT_ORIGINAL = 1,
        EGT_NORMAL = 2,
        EGT_TOURNAMENT_NORMAL = 5,
    }
}
