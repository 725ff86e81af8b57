/*
 * Loads the pass ticket table from JSON into a lookup by PASS_TICKET_ID and reports the load
 * result to TableCheck. Empty input keeps the previous data and records a failure. Otherwise the
 * dictionary is rebuilt, rows without Setting are skipped, and a later row with a repeated ID
 * replaces the earlier one.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 通行證表。
    /// </summary>
    public class PassTicketsTable : Singleton<PassTicketsTable>
    {
        private Dictionary<int, PassTicketConf> _dictByID = new Dictionary<int, PassTicketConf>();

        public void SaveData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                Singleton<TableCheck>.Inst.CheckTableList.Add("PassTickets _ False");
                return;
            }
            _dictByID = new Dictionary<int, PassTicketConf>();
            foreach (var parse in TableJson.DeserializeList<PassTicketParse>(data, "PassTickets"))
            {
                if (parse?.Setting != null)
                    _dictByID[parse.Setting.PASS_TICKET_ID] = parse.Setting;
            }
            Singleton<TableCheck>.Inst.CheckTableList.Add("PassTickets _ True");
        }

        /// <summary>
        /// An unknown ID returns null, so callers must check the result.
        /// </summary>
        public PassTicketConf FindDataByID(int id) => _dictByID.TryGetValue(id, out var row) ? row : null;
    }

    [Serializable]
    public class PassTicketParse
    {
        public PassTicketConf Setting;
    }

    [Serializable]
    public class PassTicketConf
    {
        public int PASS_TICKET_ID;
        /// <summary>綁定的主題賽季（0 = 一般通行證）</summary>
        [JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int SEASON_ID;
        [JsonConverter(typeof(SeasonDateConverter))]
        public long START_TIME;
        [JsonConverter(typeof(SeasonDateConverter))]
        public long END_TIME;

        public bool IsSeasonPass => SEASON_ID > 0;

        /// <summary>
        /// The period test passes the converted start and end times and the given millisecond clock
        /// to SeasonTime.InRange.
        /// </summary>
        public bool IsInPeriod(long nowMs) => SeasonTime.InRange(START_TIME, END_TIME, nowMs);
    }
}
