using System;
using Utility.Singleton;
using Utility.Localization;

namespace Utility
{
    /// <summary>
    /// 技能tip表
    /// </summary>
    public class SkillTipTable : Singleton<SkillTipTable>
    {
        
        /// <summary>
        /// 根據ID與等級來查找多語言資料表中的技能名稱
        /// </summary>
        /// <param name="id">技能的ID</param>
        /// <param name="level">技能的等級</param>
        /// <returns>技能的名稱</returns>
        public string FindName(int id, int level)
        {
            // The key is built from id and level; id 101 at level 2 gives "SKILL_101_2_NAME". It
            // must match the localization key exactly. This class holds no rows of its own, and
            // every lookup goes through LocalizationMGR.
            string tmpKeyName = $"SKILL_{id}_{level}_NAME";//技能名
            return MonoSingleton<LocalizationMGR>.Inst.GetLocalizedString(tmpKeyName);
        }

        /// <summary>
        /// 根據ID與等級來查找多語言資料表中的技能說明（完整效果）
        /// </summary>
        /// <param name="id">技能的ID</param>
        /// <param name="level">技能的等級</param>
        /// <returns>技能說明</returns>
        public string FindLongTip(int id, int level)
        {
            // Same pattern with the _LONG suffix; id 101 at level 2 gives "SKILL_101_2_LONG".
            string tmpKeyName = $"SKILL_{id}_{level}_LONG";//技能長tip
            return MonoSingleton<LocalizationMGR>.Inst.GetLocalizedString(tmpKeyName);
        }
        
        /// <summary>
        /// 根據ID與等級來查找多語言資料表中的技能說明（簡短效果）
        /// </summary>
        /// <param name="id">技能的ID</param>
        /// <param name="level">技能的等級</param>
        /// <returns>技能說明</returns>
        public string FindShortTip(int id, int level)
        {
            // Same pattern with the _SHORT suffix; id 101 at level 2 gives "SKILL_101_2_SHORT".
            string tmpKeyName = $"SKILL_{id}_{level}_SHORT";//技能短tip
            return MonoSingleton<LocalizationMGR>.Inst.GetLocalizedString(tmpKeyName);
        }
    }

    /// <summary>
    /// 技能Tip資料表解析對應類別
    /// </summary>
    [Serializable]
    public class SkillTipParse
    {
        public SkillTipClass Setting;
    }
    
    /// <summary>
    /// 單一技能tip條目
    /// </summary>
    [Serializable]
    public class SkillTipClass
    {
        /// <summary>
        /// 技能ID
        /// </summary>
        public int SKILL_ID;

        /// <summary>
        /// 等級
        /// </summary>
        public int SKILL_LEVEL;

        /// <summary>
        /// 技能名稱
        /// </summary>
        public string SKILL_NAME;

        /// <summary>
        /// 技能名稱(英文)
        /// </summary>
        public string SKILL_NAME_EN;

        /// <summary>
        /// 技能短提示
        /// </summary>
        public string SHORT_TIP_DESCRIPTION;

        /// <summary>
        /// 技能短提示(英文)
        /// </summary>
        public string SHORT_TIP_DESCRIPTION_EN;

        /// <summary>
        /// 技能長提示
        /// </summary>
        public string LONG_TIP_DESCRIPTION;

        /// <summary>
        /// 技能長提示(英文)
        /// </summary>
        public string LONG_TIP_DESCRIPTION_EN;
    }
}
