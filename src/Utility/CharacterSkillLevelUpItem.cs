/*
 * Serializable request item pairing a skill ID with the crystals spent on it;
 * CharacterSkillLevelUp serializes a list of these.
 */
using System;

namespace Utility
{
    /// <summary>
    /// 技能升級請求的一項：技能與投入的水晶數
    /// </summary>
    [Serializable]
    public class CharacterSkillLevelUpItem
    {
        public int SkillID;
        public int Crystal;
    }
}
