/*
 * Serializable shape of the event page reply: a map from mission ID to the player's progress,
 * claimed flag and count made today.
 */
using System;
using System.Collections.Generic;

namespace Utility
{
    /// <summary>活動頁回包：任務 ID → 玩家進度</summary>
    [Serializable]
    public class ThemeSeasonEventReply
    {
        /// <summary>
        /// A newly created reply holds an empty map, not null.
        /// </summary>
        public Dictionary<int, SeasonMissionProgress> Missions = new Dictionary<int, SeasonMissionProgress>();
    }

    /// <summary>單一任務的玩家進度</summary>
    [Serializable]
    public class SeasonMissionProgress
    {
        public int Progress;
        public bool Claimed;
        /// <summary>今日已計次數（DAILY_LIMIT 用）</summary>
        public int TodayCount;
    }
}
