using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 技能演出表
    /// </summary>
    public class SkillPerformanceTable : Singleton.Singleton<SkillPerformanceTable>
    {
        private Dictionary<string, SkillPerformanceClass> _performanceDict;
        private List<SkillPerformanceClass> _allPerformances;

        /// <summary>
        /// 儲存原始數據
        /// </summary>
        public void SaveData(string data)
        {
            // Empty data leaves whatever an earlier load built, or null before any load; only the
            // TableCheck entry is added.
            if (string.IsNullOrEmpty(data))
            {
                Singleton.Singleton<TableCheck>.Inst.CheckTableList.Add("SkillPerformance _ False");
                return;
            }
            // True is recorded before parsing, so it is logged even when no row has a usable
            // Setting.
            Singleton.Singleton<TableCheck>.Inst.CheckTableList.Add("SkillPerformance _ True");

            List<SkillPerformanceParse> tableDataList = TableJson.DeserializeList<SkillPerformanceParse>(data, "SkillPerformance");

            int listCount = tableDataList.Count;
            _allPerformances = new List<SkillPerformanceClass>(listCount);
            _performanceDict = new Dictionary<string, SkillPerformanceClass>(listCount);

            foreach (var item in tableDataList)
            {
                if (item?.Setting == null)
                    continue;

                SkillPerformanceClass performanceData = item.Setting;

                _allPerformances.Add(performanceData);

                // 使用 SKIN_ID + SKILL_ID 作為唯一識別鍵
                string uniqueKey = GetPerformanceKey(performanceData.SKIN_ID, performanceData.SKILL_ID);
                // A duplicate SKIN_ID and SKILL_ID pair overwrites here, so the last row wins,
                // while both rows stay in _allPerformances.
                _performanceDict[uniqueKey] = performanceData;
            }
        }
        
        /// <summary>
        /// 輔助方法：生成演出查詢鍵
        /// </summary>
        private string GetPerformanceKey(int skinID, int skillID)
        {
            // Skin 3 with skill 12 gives "3_12". The separator keeps (1, 23) and (12, 3) apart.
            return $"{skinID}_{skillID}";
        }

        /// <summary>
        /// 根據皮膚ID和技能ID查找演出資料
        /// </summary>
        /// <param name="skinID">角色皮膚ID</param>
        /// <param name="skillID">技能ID</param>
        /// <returns>技能演出資料，若不存在則返回null</returns>
        public SkillPerformanceClass FindDataBySkinAndSkillID(int skinID, int skillID)
        {
            string uniqueKey = GetPerformanceKey(skinID, skillID);
            // The null check makes lookups before any load return null instead of throwing.
            return _performanceDict != null && _performanceDict.TryGetValue(uniqueKey, out var performanceData) 
                ? performanceData 
                : null;
        }

        /// <summary>
        /// 獲取所有技能演出資料
        /// </summary>
        public List<SkillPerformanceClass> GetAllPerformances()
        {
            // Before any load this returns a new empty list on each call, so additions to it are
            // not kept. After a load it returns the stored list itself.
            return _allPerformances ?? new List<SkillPerformanceClass>();
        }
    }
    
    /// <summary>
    /// 對應資料表的解析
    /// </summary>
    [Serializable]
    public class SkillPerformanceParse
    {
        public int ID;  // 對應 JSON 中的 "ID" 欄位
        public SkillPerformanceClass Setting;  // 對應 JSON 中的 "Setting" 物件
    }

    /// <summary>
    /// 單一技能演出條目
    /// </summary>
    [Serializable]
    public class SkillPerformanceClass
    {
        /// <summary>
        /// 角色皮膚ID
        /// </summary>
        public int SKIN_ID;
        
        /// <summary>
        /// 技能ID
        /// </summary>
        public int SKILL_ID;
        
        /// <summary>
        /// 技能圖標
        /// </summary>
        public string SKILL_ICON;
        
        /// <summary>
        /// 技能吟唱特效
        /// </summary>
        public string CASTTIME_FX;
        
        /// <summary>
        /// 技能引導特效
        /// </summary>
        public string CHANNELING_FX;
        
        /// <summary>
        /// 技能發射動作
        /// </summary>
        public string SHOOT_ACT;
        
        /// <summary>
        /// 技能發射特效
        /// </summary>
        public string SHOOT_FX;
        
        /// <summary>
        /// 技能命中特效
        /// </summary>
        public string HIT_FX;
        
        /// <summary>
        /// 開啟角色特效
        /// </summary>
        public string ENABLE_CHARACTER_FX;
        
        /// <summary>
        /// 被護盾抵擋時特效
        /// </summary>
        public string HIT_SHIELD_FX;
        
        /// <summary>
        /// 被護盾抵擋時音效
        /// </summary>
        public string SOUND_HIT_SHIELD;
        
        /// <summary>
        /// 破護盾音效
        /// </summary>
        public string SOUND_BREAK_SHIELD;
        
        /// <summary>
        /// 施放動作音效
        /// </summary>
        public string SOUND_CASTTIME_ACT;
        
        /// <summary>
        /// 技能發射音效
        /// </summary>
        public string SOUND_SHOOT;
        
        /// <summary>
        /// 命中被護盾擋時音效
        /// </summary>
        public string SOUND_SHIELD;
        
        /// <summary>
        /// 命中非暴擊音效
        /// </summary>
        public string SOUND_HIT_NORMAL;
        
        /// <summary>
        /// 命中暴擊音效
        /// </summary>
        public string SOUND_HIT_STRIKE;
        
        /// <summary>
        /// 技能吟唱語音
        /// </summary>
        public string SOUND_VOICE;
    }
}
