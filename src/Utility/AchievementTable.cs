/*
 * Loads achievement rows from JSON and keeps only their settings, sorted by their sort-order
 * field, for callers that want the whole list. Until SaveData has run with data, GetAllData
 * returns an empty list.
 */
using System.Collections.Generic;
using Game.AOT;
using Utility.Singleton;

namespace Utility
{
    public class AchievementTable : Singleton<AchievementTable>
    {
        private List<AchievementClass> _allAchievements;

        public void SaveData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                Singleton<TableCheck>.Inst.CheckTableList.Add("Achievement _ False");
                return;
            }

            Singleton<TableCheck>.Inst.CheckTableList.Add("Achievement _ True");

            var list = TableJson.DeserializeList<AchievementParse>(data, "Achievement");
            var count = list.Count;
            _allAchievements = new List<AchievementClass>(count);

            foreach (var item in list)
            {
                // Null rows and rows without settings are dropped, so neither the sort nor callers
                // ever see null entries.
                if (item?.Setting != null)
                {
                    _allAchievements.Add(item.Setting);
                }
            }

            // List.Sort is not stable, so rows with equal sort order can come out in any relative
            // order.
            _allAchievements.Sort((a, b) => a.ACHIEVEMENT_SORT_ORDER.CompareTo(b.ACHIEVEMENT_SORT_ORDER));
        }

        /// <summary>
        /// 取得所有成就資料
        /// </summary>
        public List<AchievementClass> GetAllData()
        {
            // Before a load, each call gets a new empty list. After a load, callers get the stored
            // list itself, so any change they make shows up in later calls.
            return _allAchievements ?? new List<AchievementClass>();
        }
    }

    [System.Serializable]
    public class AchievementParse
    {
        public int ID;
        public int Level;
        public AchievementClass Setting;
    }

    [System.Serializable]
    public class AchievementClass
    {
        public int ACHIEVEMENT_ID;
        public List<int> ACHIEVED_QUANTITY;
        public int ACHIEVEMENT_SORT_ORDER;
        public string CONDITION;
        public int NANE_ID;
        public string NAVIGATION_INTERFACE;
        public int QUANTITY;
        public string REWARD_ID;
        public int TRIGGER_ACHIEVEMENT;
    }
}
