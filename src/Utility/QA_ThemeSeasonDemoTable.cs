/*
 * Writes a one-season demo table into SeasonTable and marks it as injected. The start is set so
 * that now falls in the middle of the requested day. The end is 28 days after the start, or one
 * millisecond before now when ended is set.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// QA 主題季假資料：把一季 Demo 寫進季表（開季第 Day 天；Ended 時為已結束的季）。
    /// 注入後伺服器送來的季資料不再覆蓋（ThemeSeasonNet 看 IsInjected）。
    /// </summary>
    public static class QA_ThemeSeasonDemoTable
    {
        public const int DemoSeasonID = 9001;
        /// <summary>今天是開季第幾天（1 起算）</summary>
        public static int Day = 1;
        public static bool Ended;

        /// <summary>只在非正式環境可注入</summary>
        public static bool CanInject => QA_MonsterTest.IsAllowedEnvironment();

        public static bool IsInjected { get; private set; }

        public static void Inject(int day, bool ended)
        {
            long now = SeasonTime.NowMs();
            // Example: day 3 puts the start 2.5 days before now, so the current time falls halfway
            // through day 3.
            long start = now - (day - 1) * SeasonTime.MsPerDay - SeasonTime.MsPerDay / 2;
            // With ended set, the start stays as computed and only the end moves to just before
            // now.
            long end = ended ? now - 1 : start + 28 * SeasonTime.MsPerDay;
            // 季幣借用季表最後一季的（季幣要在物品表找得到）
            string coin = Singleton<SeasonTable>.Inst.GetAll().LastOrDefault()?.SEASON_COIN;
            var season = new SeasonClass { SEASON_ID = DemoSeasonID, SEASON_NAME = "QA Demo", START_TIME = start, END_TIME = end, SEASON_COIN = coin, LOBBY_BGM = "" };
            Singleton<SeasonTable>.Inst.SaveData(JsonConvert.SerializeObject(new List<SeasonParse> { new SeasonParse { ID = DemoSeasonID, Setting = season } }));
            // Set only after the table is saved; nothing shown here clears it.
            IsInjected = true;
            Debug.Log($"[QA] 主題季假資料：第 {day} 天{(ended ? "（已結束）" : "")}");
        }
    }
}
