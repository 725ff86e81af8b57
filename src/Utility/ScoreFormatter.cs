/*
 * Formats with the invariant culture's N0 pattern, so 12345 becomes 12,345 whatever the device
 * locale is.
 */
namespace Utility
{
    /// <summary>
    /// 分數顯示：千分位（12,345）
    /// </summary>
    public static class ScoreFormatter
    {
        public static string Format(int score)
        {
            return score.ToString("N0", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
