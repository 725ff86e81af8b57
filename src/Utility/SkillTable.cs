/*
 * Loads skill rows from JSON and indexes them three ways: by SKILL_ID keeping the first row seen,
 * by SKILL_ID and SKILL_LEVEL keeping the last row seen, and as per-SKILL_ID lists in table order.
 * These collections stay null until the first non-empty SaveData, and every lookup guards against
 * that by returning null or an empty list. The remaining classes hold integer and string constants
 * for skill type, special effect and rarity codes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 技能表
    /// </summary>
    public class SkillTable : Singleton.Singleton<SkillTable>
    {
        /// <summary>
        /// Holds the first row per SKILL_ID in table order; FindDataByID and FindDataByCharacter
        /// both return it.
        /// </summary>
        private Dictionary<int, SkillClass> _skillDictByID;
        private Dictionary<string, SkillClass> _skillDictByIDLevel;
        private Dictionary<int, List<SkillClass>> _skillListByID;
        /// <summary>
        /// Every non-null row in table order, duplicates included; FindDataByCharacter scans it.
        /// </summary>
        private List<SkillClass> _allSkills;

        /// <summary>
        /// 儲存原始數據
        /// </summary>
        public void SaveData(string data)
        {
            // Empty input records False and returns without touching the collections, so the
            // previous load, if any, stays in use.
            if (string.IsNullOrEmpty(data))
            {
                Singleton.Singleton<TableCheck>.Inst.CheckTableList.Add("Skill _ False");
                return;
            }

            // Recorded before parsing, so it only shows that the input was non-empty.
            Singleton.Singleton<TableCheck>.Inst.CheckTableList.Add("Skill _ True");

            List<SkillParse> tableDataList = TableJson.DeserializeList<SkillParse>(data, "Skill");


            int listCount = tableDataList.Count;

            // All four collections are rebuilt on every non-empty load; the capacities are only
            // sizing hints.
            _allSkills = new List<SkillClass>(listCount);
            _skillDictByID = new Dictionary<int, SkillClass>(listCount);
            _skillDictByIDLevel = new Dictionary<string, SkillClass>(listCount);
            _skillListByID = new Dictionary<int, List<SkillClass>>(listCount / 5);

            foreach (var item in tableDataList)
            {
                // Rows without a Setting are skipped and appear in no collection.
                if (item?.Setting == null)
                    continue;

                SkillClass skillData = item.Setting;

                _allSkills.Add(skillData);

                // 構建主字典（SKILL_ID 作為鍵）
                if (!_skillDictByID.ContainsKey(skillData.SKILL_ID))
                {
                    // Only the first row for an ID is stored; later rows with the same SKILL_ID do
                    // not replace it.
                    _skillDictByID[skillData.SKILL_ID] = skillData;
                }

                // 構建 SKILL_ID+SKILL_LEVEL 字典
                string uniqueKey = GetSkillKey(skillData.SKILL_ID, skillData.SKILL_LEVEL);
                // A repeated ID and level pair overwrites, so here the last such row wins, while
                // _skillDictByID keeps the first.
                _skillDictByIDLevel[uniqueKey] = skillData;

                // 構建列表快取
                if (!_skillListByID.ContainsKey(skillData.SKILL_ID))
                {
                    _skillListByID[skillData.SKILL_ID] = new List<SkillClass>();
                }
                // Every row for the ID is appended in table order, duplicates included.
                _skillListByID[skillData.SKILL_ID].Add(skillData);
            }
        }
        
        /// <summary>
        /// 輔助方法：生成技能查詢鍵
        /// </summary>
        private string GetSkillKey(int id, int level)
        {
            // Example: id 12 and level 3 give "12_3"; the underscore keeps pairs such as (1, 23)
            // and (12, 3) apart.
            return $"{id}_{level}";
        }

        /// <summary>
        /// 根據 ID 查找技能（返回第一個找到的技能資料）
        /// </summary>
        /// <param name="id">技能ID</param>
        /// <returns>技能資料，若不存在則返回null</returns>
        public SkillClass FindDataByID(int id)
        {
            return _skillDictByID != null && _skillDictByID.TryGetValue(id, out var skillData) ? skillData : null;
        }

        /// <summary>
        /// 根據 ID 和等級查找技能圖標
        /// </summary>
        /// <param name="id">技能ID</param>
        /// <param name="level">技能等級</param>
        /// <returns>技能圖標，若不存在則返回null</returns>
        public string FindMarkByIDLevel(int id, int level)
        {
            string uniqueKey = GetSkillKey(id, level);
            // Returns null when the pair is unknown, and also when that row's MARK is itself null.
            return _skillDictByIDLevel != null && _skillDictByIDLevel.TryGetValue(uniqueKey, out var skillData)
                ? skillData.MARK
                : null;
        }
        
        /// <summary>
        /// 根據 ID 和等級查找技能資料
        /// </summary>
        /// <param name="id">技能ID</param>
        /// <param name="level">技能等級</param>
        /// <returns>技能資料，若不存在則返回null</returns>
        public SkillClass FindDataByIDLevel(int id, int level)
        {
            string uniqueKey = GetSkillKey(id, level);
            return _skillDictByIDLevel != null && _skillDictByIDLevel.TryGetValue(uniqueKey, out var skillData)
                ? skillData
                : null;
        }

        /// <summary>
        /// 根據 ID 查找所有相關技能
        /// </summary>
        public List<SkillClass> FindDataByIDs(int id)
        {
            // A hit returns the cached list itself, so changes a caller makes show up in later
            // calls; a miss returns a new empty list each time.
            return _skillListByID != null && _skillListByID.TryGetValue(id, out var list)
                ? list
                : new List<SkillClass>();
        }

        /// <summary>
        /// 根據角色 ID 查找該角色的所有技能（每個技能只返回一次）
        /// </summary>
        /// <param name="characterID">角色ID</param>
        /// <returns>該角色的所有技能列表</returns>
        public List<SkillClass> FindDataByCharacter(int characterID)
        {
            // Result order follows the first appearance of each SKILL_ID in the table. The record
            // added is the first row stored for that SKILL_ID, which is not necessarily the row
            // whose CHARACTER_ID matched.
            var result = new List<SkillClass>();
            if (_allSkills == null)
                return result;

            // 收集該角色不重複的技能 ID
            var skillIDs = new HashSet<int>();
            foreach (var skill in _allSkills)
            {
                // HashSet.Add returns false for an ID already seen, so each SKILL_ID is added only
                // once.
                if (skill != null && skill.CHARACTER_ID == characterID && skillIDs.Add(skill.SKILL_ID))
                {
                    // 使用字典中該技能的第一個記錄
                    result.Add(_skillDictByID != null && _skillDictByID.TryGetValue(skill.SKILL_ID, out var skillData) ? skillData : skill);
                }
            }

            return result;
        }
    }
    
    /// <summary>
    /// 對應資料表的解析
    /// </summary>
    [Serializable]
    public class SkillParse
    {
        public int ID;  // 對應 JSON 中的 "ID" 欄位
        public int Level;  // 對應 JSON 中的 "Level" 欄位
        public SkillClass Setting;  // 對應 JSON 中的 "Setting" 物件
    }

    [Serializable]
    public class SkillClass
    {
        public int CHARACTER_ID;
        
        public int ANTI_BREAK_VALUE;
        public int BASE_VALUE;
        public int CAST_TIME;
        /// <summary>
        /// The collections start out empty, so a newly constructed instance holds no null lists.
        /// </summary>
        public List<List<int>> CHANNELING_SKILL = new List<List<int>>();

        public List<int> ENEMY_ENERGY_FLUCTUATIONS = new List<int>();
        /// <summary>
        /// 技能配置圖標
        /// </summary>
        public string MARK;
        public int INTERRUPTION_VALUE;
        public string RARITY;
        public int SKILL_ID;
        public int SKILL_LEVEL;
        public List<int> SELF_ENERGY_FLUCTUATIONS = new List<int>();
        public int SKILL_RANK;
        public int SKILL_TYPE;
        /// <summary>
        /// 技能飛行時間
        /// </summary>
        public int FLIGHT_DURATION;
        public int ART_FLIGHT;
        public int CHANNELING_FLIGHT;
        public int ART_CHANNELING;
        /// <summary>
        /// 技能特殊效果（見 SkillSpecialEffect）
        /// </summary>
        public List<int> SPECIAL_EFFECT = new List<int>();
        
        /// <summary>
        /// 技能buff提示說明，因buff可能是多筆所以是List<List<String>>結構
        /// </summary>
        public List<List<string>> BUFF_TIP = new List<List<string>>();
    }

    /// <summary>
    /// 技能類型
    /// </summary>
    public class SkillType
    {
        /// <summary>
        /// 輸出
        /// </summary>
        public const int Attack = 10;
        /// <summary>
        /// 治癒
        /// </summary>
        public const int Recover = 20;
        /// <summary>
        /// 護盾
        /// </summary>
        public const int Shield = 21;
        public const int Raise_Shield = 22;
        public const int StandUp_Shield = 23;
        public const int Recover_SwitchShields = 24;
    }

    public class SkillSpecialEffect
    {
        public const int Casting_Not_Interrupted = 1;
        public const int Reverse_Casting_Not_Interrupted = 2;
        public const int Actively_Terminate_Casting = 3;
        public const int Reverse_Casting_Buff_OneTime = 4;
        public const int Immunity_Additional_NegativeBuffs = 5;
        public const int Immune_BuffHit_RateEffect = 6;
        /// <summary>
        /// 顯示無敵特效
        /// </summary>
        public const int Invincibility_Display = 7;
    }
    
    /// <summary>
    /// 技能稀有度
    /// </summary>
    public class SkillRarity
    {
        public const string R = "R";
        public const string SR = "SR";
        public const string SSR = "SSR";
    }
}
