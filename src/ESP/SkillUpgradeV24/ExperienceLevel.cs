/*
 * One row of the table that ExperienceTimeline walks through in array order.
 */
namespace ESP.SkillUpgradeV24
{
    /// <summary>角色某一級：升到下一級所需經驗與該級血量</summary>
    public readonly struct ExperienceLevel
    {
        public readonly int level;
        /// <summary>
        /// ExperienceTimeline never reads the requirement of the last level.
        /// </summary>
        public readonly int requirement;
        public readonly int hp;

        public ExperienceLevel(int level, int requirement, int hp)
        {
            this.level = level;
            this.requirement = requirement;
            this.hp = hp;
        }
    }
}
