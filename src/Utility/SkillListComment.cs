/*
 * Turns a skill-list packet into SkillListInfo, stores it in CacheData and hands the same object
 * to NewCharacterTool.SaveSkillList. Each SkillsObj groups the skill IDs belonging to one
 * character.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// skill|list 技能列表包：存入 CacheData.SkillListInfo
    /// </summary>
    public class SkillListComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            CacheData.Inst.SkillListInfo = data.ToObject<SkillListInfo>();
            NewCharacterTool.Inst.SaveSkillList(CacheData.Inst.SkillListInfo);
        }
    }

    [Serializable]
    public class SkillListInfo
    {
        /// <summary>
        /// A packet with no Skills field leaves this empty list in place instead of null.
        /// </summary>
        public List<SkillsObj> Skills = new List<SkillsObj>();
    }

    /// <summary>
    /// 一個角色擁有的技能
    /// </summary>
    [Serializable]
    public class SkillsObj
    {
        public int CharacterID;
        public List<SkillsInfo> Datas = new List<SkillsInfo>();
    }

    [Serializable]
    public class SkillsInfo
    {
        public int ID;
    }
}
