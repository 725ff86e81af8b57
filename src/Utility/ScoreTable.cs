/*
 * Holds score-band rows parsed from the "Score" table text and maps a player's score to the band
 * that contains it. SaveData must run first: it records a load marker with TableCheck, then fills
 * the list that FindDataByScore scans in stored order and GetAllScores exposes. Before any
 * successful load, lookups return null or an empty list.
 */
using System.Collections.Generic;
using Utility.Singleton;

namespace Utility
{
    /// <summary>積分區間表。</summary>
    public class ScoreTable : Singleton<ScoreTable>
    {
        private List<ScoreClass> _allScores;
        
        public void SaveData(string data)
        {
            // Empty input records a False marker and returns without touching _allScores, so a
            // previously loaded list stays in place.
            if (string.IsNullOrEmpty(data))
            {
                Singleton<TableCheck>.Inst.CheckTableList.Add("Score _ False");
                return;
            }
            
            Singleton<TableCheck>.Inst.CheckTableList.Add("Score _ True");
            
            var parseList = TableJson.DeserializeList<ScoreParse>(data, "Score");
            int count = parseList.Count;
            _allScores = new List<ScoreClass>(count);
            foreach (var parse in parseList)
            {
                // Entries whose wrapper or Setting is null are skipped, so the list can end up
                // shorter than count.
                if (parse?.Setting == null) continue;
                _allScores.Add(parse.Setting);
            }
        }
        
        /// <summary>依玩家積分尋找所在積分區間的設定</summary>
        /// <param name="score">玩家當前積分</param>
        /// <returns>對應的 ScoreClass, 若 score 超出所有區間會回起始最高的區間;否則回傳 null</returns>
        public ScoreClass FindDataByScore(int score)
        {
            if (_allScores == null || _allScores.Count == 0) return null;
            
            ScoreClass highest = null;
            foreach (var data in _allScores)
            {
                // The first row in list order whose [SCORE_START, SCORE_END) range contains score
                // is returned, and SCORE_END -1 means no upper bound, so table order decides
                // between overlapping rows.
                if (data.SCORE_START <= score)
                {
                    if (data.SCORE_END == -1 || score < data.SCORE_END)
                        return data;
                }
                // highest is left holding the row with the greatest SCORE_START. With rows [0,100)
                // and [100,200), score 250 matches neither and returns the [100,200) row, while
                // score -5 returns null.
                if (highest == null || data.SCORE_START > highest.SCORE_START)
                    highest = data;
            }
            
            // 玩家 score 超出所有區間 → 回起始最高的區間
            if (highest != null && score >= highest.SCORE_START)
                return highest;
            return null;
        }
        
        /// <summary>
        /// When data is loaded, this returns the live list rather than a copy; otherwise it returns
        /// a fresh empty list.
        /// </summary>
        public List<ScoreClass> GetAllScores() => _allScores ?? new List<ScoreClass>();
    }
    
    [System.Serializable]
    public class ScoreParse
    {
        public ScoreClass Setting;
    }
    
    [System.Serializable]
    public class ScoreClass
    {
        public int SCORE_ID;
        public int SCORE_START;
        public int SCORE_END;       // -1 = 無上限
        public int SCORE_NAME;
        public string SCORE_ICON;
    }
}
