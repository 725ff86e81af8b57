namespace Utility
{
    /// <summary>環島大富翁文案</summary>
    public static class DiceMapText
    {
        /// <summary>
        /// With a null key, FallbackText skips the localization lookup and picks the template by
        /// locale.
        /// </summary>
        public static string Milestone(int laps) => string.Format(FallbackText.Get((string)null, "環島 {0} 圈", "环岛 {0} 圈", "Island tour {0} laps"), laps);
    }
}
