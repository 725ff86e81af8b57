/*
 * Input to SkillUpgradeV24View.Begin. Begin rejects the session if any of these fail:
 */
using UnityEngine;

namespace ESP.SkillUpgradeV24
{
    /// <summary>
    /// 一段升級演出的起始狀態：技能、目前等級、角色經驗與之後各級所需經驗、卡面圖示。
    /// </summary>
    public sealed class UpgradeSession
    {
        public string skillId;
        public string skillName;
        /// <summary>
        /// The level must be within 1..maxSkillLevel.
        /// </summary>
        public int skillLevel;
        public int maxSkillLevel;
        public SkillRarity rarity;
        public string characterName;
        public int characterXp;
        /// <summary>
        /// The array must not be empty.
        /// </summary>
        public ExperienceLevel[] experienceLevels;
        /// <summary>
        /// The icon must not be null.
        /// </summary>
        public Texture icon;
        // (uMin, vMin, uMax, vMax)
        public Vector4 iconUv;
        public Vector4 iconClip;
    }
}
