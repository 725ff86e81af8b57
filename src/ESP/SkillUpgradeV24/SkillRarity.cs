/*
 * The rarity name is also shown in the main panel title, for example "[SSR]".
 */
namespace ESP.SkillUpgradeV24
{
    /// <summary>技能卡稀有度（決定卡框樣式）</summary>
    public enum SkillRarity
    {
        R,
        SR,
        SSR,
    }
}
