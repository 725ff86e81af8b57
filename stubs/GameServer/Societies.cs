// Stands in for the game server's club (societies) routes: week-boss milestone records and week-boss ranks,
// answered from Data/societies.json and the week of the server clock; the race-group result pushed when a
// club race-group table ends, from the race data there and the account's round kept in memory; and the club
// day/week boss tables: the boss that a table fights and the damage, grade and medals of its result.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public static partial class GameServer
{
    /// <summary>The club's week-boss state (Data/societies.json); tests may change it.</summary>
    public static JObject Societies = LoadData("societies.json");

    const long WeekMs = 7L * 24 * 3600 * 1000;
    // 1970-01-05 was a Monday: weeks start on Monday 00:00 UTC
    const long MondayOffsetMs = 4L * 24 * 3600 * 1000;

    /// <summary>Match type of a club race-group table (CardGameTypeEnum.ClubRaceGroup).</summary>
    public const int RaceGroupMatchType = 8;
    /// <summary>Each account's race-group round: net metres, contribution to its club, runs played.</summary>
    static readonly Dictionary<string, (long Net, long Contrib, int Runs)> RaceRounds = new Dictionary<string, (long, long, int)>();

    static void RegisterSocieties()
    {
        Targets["club|weekbossprizegetrecord"] = (s, d) => _ = s.Send("club|weekbossprizegetrecord", WeekBossRecord((string)d["SourceKey"]));
        Targets["club|weekbossrank"] = (s, d) => _ = s.Send("club|weekbossrank", WeekBossRank((int?)d["RankType"] ?? 0, (int?)d["WeekOffset"] ?? 0));
    }

    /// <summary>Number of the current week (1-based) and the ms its settlement falls on.</summary>
    static (long id, long end) CurrentWeek()
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - MondayOffsetMs;
        long id = now / WeekMs + 1;
        return (id, id * WeekMs + MondayOffsetMs);
    }

    static JObject WeekBossRecord(string sourceKey)
    {
        var boss = (JObject)Societies["WeekBoss"] ?? new JObject();
        var (id, end) = CurrentWeek();
        var received = (boss["PrevReceived"] as JArray ?? new JArray()).Select(t => (int)t).ToList();
        JArray Tiers(bool prev) => new JArray((boss["Tiers"] as JArray ?? new JArray()).Select(t =>
        {
            var tier = (JObject)t.DeepClone();
            tier["Received"] = prev && received.Contains((int)tier["Tier"]);
            return tier;
        }));
        return new JObject
        {
            ["SourceKey"] = sourceKey ?? "",
            ["WeekID"] = id,
            ["EndTime"] = end,
            ["Settled"] = false,
            ["TargetCleared"] = (bool?)boss["TargetCleared"] ?? false,
            ["MyDamage"] = (long?)boss["MyDamage"] ?? -1,
            ["Tiers"] = Tiers(false),
            ["Prev"] = new JObject
            {
                ["WeekID"] = id - 1,
                ["EndTime"] = end - WeekMs,
                ["Settled"] = true,
                ["TargetCleared"] = (bool?)boss["PrevTargetCleared"] ?? false,
                ["MyDamage"] = (long?)boss["PrevDamage"] ?? -1,
                ["Tiers"] = Tiers(true),
            },
        };
    }

    static JObject WeekBossRank(int rankType, int weekOffset)
    {
        var boss = (JObject)Societies["WeekBoss"] ?? new JObject();
        bool prev = weekOffset > 0;
        return new JObject
        {
            ["RankType"] = rankType,
            ["WeekOffset"] = weekOffset,
            ["WeekID"] = CurrentWeek().id - weekOffset,
            ["MyTargetCleared"] = (bool?)boss[prev ? "PrevTargetCleared" : "TargetCleared"] ?? false,
            ["MyDamage"] = (long?)boss[prev ? "PrevDamage" : "MyDamage"] ?? 0,
        };
    }

    /// <summary>club|racegroupresult for a race-group run of the account ended with resultType (0 lose, 1 win, 2 tie; a
    /// give-up is outcome 6, the self-forfeit, counted as a loss):
    /// a run with runs left moves the data's metres for the result and adds at least the daily floor to the club;
    /// the club's rank is its place among the group's other clubs by net metres.</summary>
    public static JObject RaceGroupResult(string account, int resultType, bool giveUp = false)
    {
        var race = (JObject)Societies["RaceGroup"] ?? new JObject();
        var others = (race["OtherClubsNetM"] as JArray ?? new JArray()).Select(x => (long)x).ToList();
        int Rank(long net) => 1 + others.Count(o => o > net);
        int runs = (int?)race["Runs"] ?? 0;
        lock (RaceRounds)
        {
            var before = RaceRounds.TryGetValue(account, out var r) ? r : default;
            bool valid = before.Runs < runs;
            long m = valid ? (long?)race["MatchM"]?[resultType] ?? 0 : 0;
            long contrib = valid ? Math.Max(m, (long?)race["DailyFloorM"] ?? 0) : 0;
            var after = valid ? (Net: before.Net + m, Contrib: before.Contrib + contrib, Runs: before.Runs + 1) : before;
            RaceRounds[account] = after;
            return new JObject
            {
                ["Outcome"] = giveUp ? 6 : resultType == 1 ? 1 : resultType == 0 ? 2 : 3, ["Pace"] = race["Pace"] ?? 0,
                ["MatchM"] = m, ["ContribDelta"] = contrib,
                ["RoundNetBefore"] = before.Net, ["RoundNetAfter"] = after.Net, ["RoundContribAfter"] = after.Contrib,
                ["ClubRankBefore"] = Rank(before.Net), ["ClubRankAfter"] = Rank(after.Net), ["IsRankChanged"] = Rank(before.Net) != Rank(after.Net),
                ["RunsLeft"] = runs - after.Runs, ["IsValid"] = valid, ["RunRefunded"] = false,
                ["MedalAdd"] = valid && resultType == 1 ? (long?)race["MedalPerWin"] ?? 0 : 0,
            };
        }
    }

    /// <summary>Match types of club day-boss and week-boss tables (Ixveto_CardGameEnum.ECardGame).</summary>
    public const int ClubDayBossMatchType = 6, ClubWeekBossMatchType = 7;

    /// <summary>A club boss table fights the club's boss of the day or of the week (Data/societies.json): the bot takes
    /// the HP of the boss's monster, and a week boss its scene, from the tables.</summary>
    static void OpenClubBoss(BattleTable t)
    {
        bool day = t.MatchType == ClubDayBossMatchType;
        if (!day && t.MatchType != ClubWeekBossMatchType) return;
        long id = (long?)Societies["ClubBoss"]?[day ? "DayBossID" : "WeekBossID"] ?? 0;
        var boss = day ? DayBoss(id) : Rows("ClubWeekBosses").FirstOrDefault(r => (long?)r["WEEK_BOSS_ID"] == id);
        if (day) t.DayBossID = id; else t.WeekBossID = id;
        var monster = (Spec["Monster"] as JArray ?? new JArray()).FirstOrDefault(m => (int?)m["MONSTER_ID"] == (int?)boss?["MONSTER_ID"]);
        if (monster != null) t.Bot.HP = t.Bot.MaxHP = (float)monster["MONSTER_HP"];
        t.SceneID = (int?)boss?["SCENE_ID"] ?? t.SceneID;
    }

    static JToken DayBoss(long id) => (Spec["ClubDayBoss"] as JArray ?? new JArray()).FirstOrDefault(r => (long?)r["DAY_BOSS_ID"] == id);

    /// <summary>The result of a club boss table: the user's damage to the boss's HP; at a day boss also the grade of the
    /// boss's HP left (in ten-thousandths, rounded up) against the data's thresholds, C up to S, and the boss's club
    /// medals for that grade (its MEDAL_REWARD) as the awards, none without a grade.</summary>
    static void ClubBossResult(BattleTable t, JArray players)
    {
        if (t.MatchType != ClubDayBossMatchType && t.MatchType != ClubWeekBossMatchType) return;
        var user = players.First(p => (string)p["Account"] == t.User.Account);
        user["StatisticsTotalDmgAtkValue"] = (long)(t.Bot.MaxHP - t.Bot.HP);
        if (t.MatchType != ClubDayBossMatchType) return;
        var club = Societies["ClubBoss"] ?? new JObject();
        long left = ((long)t.Bot.HP * 10000 + (long)t.Bot.MaxHP - 1) / (long)t.Bot.MaxHP;
        int rank = (club["GradeHpPct"] as JArray ?? new JArray()).Count(p => left <= (int)p);
        var medals = DayBoss(t.DayBossID)?["MEDAL_REWARD"] as JArray;
        user["ClubDailyBoss"] = new JObject { ["Grade"] = rank > 0 ? "CBAS".Substring(rank - 1, 1) : "" };
        user["Awards"] = rank > 0 && medals != null
            ? new JArray(new JObject { ["ItemName"] = club["MedalName"], ["Count"] = medals[rank - 1] }) : new JArray();
    }
}
