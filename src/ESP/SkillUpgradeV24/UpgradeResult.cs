/*
 * Data for one accepted-or-rejected upgrade step, checked against the session by
 * SkillUpgradeV24View.TryPresent.
 */
namespace ESP.SkillUpgradeV24
{
    /// <summary>
    /// 一次技能升級的結果：fromLevel → toLevel，效果數值前後與描述（可含 rich text）。
    /// requestId 在同一段演出中不可重複。
    /// </summary>
    public sealed class UpgradeResult
    {
        public string requestId;
        public string skillId;
        public int fromLevel;
        public int toLevel;
        /// <summary>
        /// TryPresent clamps negative values to zero.
        /// </summary>
        public int experienceGain;
        public string effectLabel;
        public string effectBefore;
        public string effectAfter;
        /// <summary>
        /// When empty or null, the effect line leaves out the parenthesised delta.
        /// </summary>
        public string effectDelta;
        public string descriptionRichText;
    }
}
