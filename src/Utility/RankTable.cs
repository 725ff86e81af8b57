/*
 * Loads the ranked season table from JSON into a lookup by SEASON_ID, reports the result to
 * TableCheck, and answers whether a season is open at a given time. Empty input keeps the previous
 * data and records a failure. Otherwise the map is rebuilt, and a repeated SEASON_ID keeps the
 * last row.
 */
using System;
using System.Collections.Generic;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 排位賽季表：每季的開放期間（START_TIME 含、END_TIME 不含；END_TIME ≤ 0 為不結束）。
    /// </summary>
    public class RankTable : Singleton<RankTable>
    {
        private Dictionary<int, RankClass> _dictBySeason = new Dictionary<int, RankClass>();

        public void SaveData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                Singleton<TableCheck>.Inst.CheckTableList.Add("Rank _ False");
                return;
            }
            _dictBySeason = new Dictionary<int, RankClass>();
            foreach (var parse in TableJson.DeserializeList<RankParse>(data, "Rank"))
            {
                if (parse?.Setting != null)
                    _dictBySeason[parse.Setting.SEASON_ID] = parse.Setting;
            }
            Singleton<TableCheck>.Inst.CheckTableList.Add("Rank _ True");
        }

        public bool IsSeasonOpen(int seasonId, long nowMs)
        {
            // An unknown season counts as closed; a known one is checked with SeasonTime.InRange
            // against its start and end.
            return _dictBySeason.TryGetValue(seasonId, out var row)
                && SeasonTime.InRange(row.START_TIME, row.END_TIME, nowMs);
        }
    }

    [Serializable]
    public class RankParse
    {
        public RankClass Setting;
    }

    [Serializable]
    public class RankClass
    {
        public int SEASON_ID;
        [Newtonsoft.Json.JsonConverter(typeof(SeasonDateConverter))]
        public long START_TIME;
        [Newtonsoft.Json.JsonConverter(typeof(SeasonDateConverter))]
        public long END_TIME;
    }
}
