/*
 * Relay-event display strings: each member asks FallbackText.Get for a text with a null first
 * argument and three fixed variants, and Milestone and Reward then fill its {0} and {1}
 * placeholders through string.Format.
 */
namespace Utility
{
    /// <summary>接力活動文案</summary>
    public static class RelayText
    {
        public static string Milestone(int laps) => string.Format(FallbackText.Get((string)null, "接力 {0} 圈", "接力 {0} 圈", "Relay {0} laps"), laps);

        public static string Reward(string itemName, int quantity) => string.Format(FallbackText.Get((string)null, "{0} x{1}", "{0} x{1}", "{0} x{1}"), itemName, quantity);

        public static string Claimed => FallbackText.Get((string)null, "已領取", "已领取", "Claimed");

        public static string Locked => FallbackText.Get((string)null, "未達成", "未达成", "Locked");
    }
}
