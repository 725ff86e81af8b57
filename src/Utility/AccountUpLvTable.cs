/*
 * Parses the account level table from JSON and answers lookups against it. SaveData must run
 * first: it fills a list in table order, a dictionary keyed by row ID, and the highest ID seen.
 * Before any load, the lookups return null or an empty string. The max-level check compares
 * against the highest ID. The system-unlock lookup returns the first row in table order that lists
 * a given system. The icon lookup picks the row with the largest score threshold not above a given
 * total.
 */
using System.Collections.Generic;
using Game.AOT;
using Utility.Singleton;

namespace Utility
{
    public class AccountUpLvTable : Singleton<AccountUpLvTable>
    {
        /// <summary>
        /// Keyed by row ID. If an ID repeats, the later row wins here, while both rows stay in the
        /// list.
        /// </summary>
        private Dictionary<int, AccountUpLvParse> _accountLevelDict;
        private List<AccountUpLvParse> _allLevels;
        public List<AccountUpLvParse> AccountUpLvParses => _allLevels;
        /// <summary>
        /// Largest ID among loaded rows. It is 0 before any load and stays 0 after loading an empty
        /// list.
        /// </summary>
        private int _maxLevel;

        /// <summary>
        /// 解析帳號升等表 JSON
        /// </summary>
        public void SaveData(string data)
        {
            // An empty payload records a failed check entry and returns early, so any previously
            // loaded data stays in place.
            if (string.IsNullOrEmpty(data))
            {
                Singleton<TableCheck>.Inst.CheckTableList.Add("AccountUpLv _ False");
                return;
            }
            Singleton<TableCheck>.Inst.CheckTableList.Add("AccountUpLv _ True");

            var list = TableJson.DeserializeList<AccountUpLvParse>(data, "AccountUpLv");
            var count = list.Count;
            // Both collections are rebuilt from scratch on each call, so a reload replaces the
            // data rather than merging into it.
            _allLevels = new List<AccountUpLvParse>(count);
            _accountLevelDict = new Dictionary<int, AccountUpLvParse>(count);
            _maxLevel = 0;

            foreach (var accountLevel in list)
            {
                _allLevels.Add(accountLevel);
                _accountLevelDict[accountLevel.ID] = accountLevel;

                // The maximum comes from the IDs, not from list position, so unsorted rows still
                // yield the true top level.
                if (accountLevel.ID > _maxLevel)
                {
                    _maxLevel = accountLevel.ID;
                }
            }
        }

        public AccountUpLvParse FindDataByID(int id)
        {
            if (_accountLevelDict != null && _accountLevelDict.TryGetValue(id, out var parse))
            {
                return parse;
            }

            return null;
        }

        /// <summary>
        /// 判斷是否已滿級
        /// </summary>
        public bool IsMaxLevel(int level)
        {
            // This is exact equality, so a level above the max returns false. Before loading,
            // level 0 returns true because _maxLevel is still 0.
            return level == _maxLevel;
        }
        
        /// <summary>
        /// 哪一種等級開啟什麼系統
        /// </summary>
        public AccountUpLvSet FindEnableSystemScore(string target)
        {
            AccountUpLvSet matchedSet = null;
            // Returns the first match in table order, or null when no row lists the target or the
            // table is not loaded.
            if (_allLevels == null)
            {
                return null;
            }

            foreach (var item in _allLevels)
            {
                if (item.Setting.ENABLE_SYSTEM.Contains(target))
                {
                    matchedSet = item.Setting;
                    break;
                }
            }

            return matchedSet;
        }
        
        /// <summary>
        /// 根据總積分查找對應的圖標，積分向下取最近的等級
        /// </summary>
        /// <param name="score">總積分</param>
        /// <returns>對應的 SCORE_ICON 字符串，若找不到返回空字符串</returns>
        public string FindScoreIcon(int score)
        {
            if (_allLevels == null || _allLevels.Count == 0)
            {
                return "";
            }
            
            AccountUpLvParse matchedLevel = null;
            foreach (var item in _allLevels)
            {
                // Example: thresholds 0, 100 and 300 with score 250 match 0 and 100, and 100 wins
                // as the larger. A score below every threshold leaves no match and ends in an
                // empty string.
                if (item.Setting.SCORE_SUM <= score)
                {
                    // The strict comparison keeps the earliest row in table order when two rows
                    // share the same threshold.
                    if (matchedLevel == null || item.Setting.SCORE_SUM > matchedLevel.Setting.SCORE_SUM)
                    {
                        matchedLevel = item;
                    }
                }
            }
            
            if (matchedLevel == null)
            {
                return "";
            }
            
            return matchedLevel.Setting.SCORE_ICON;
        }
    }

    /// <summary>
    /// One table row: a level ID paired with its settings.
    /// </summary>
    [System.Serializable]
    public class AccountUpLvParse
    {
        public int ID;
        public AccountUpLvSet Setting;
    }

    [System.Serializable]
    public class AccountUpLvSet
    {
        public List<string> ENABLE_SYSTEM;  // 開啟系統
        public int SCORE_LV; // 經驗值表ID
        public int SCORE_SUM; // 總積分
        public int PRIZE_ID; // 獎勵ID
        public string SCORE_ICON; // Icon
    }
}
