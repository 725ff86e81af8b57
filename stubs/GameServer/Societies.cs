// Stands in for the game server's club (societies) routes: week-boss milestone records and week-boss ranks,
// answered from Data/societies.json and the week of the server clock; and the race-group result pushed when a
// club race-group table ends, from the race data there and the account's round kept in memory.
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

    /// <summary>club|racegroupresult for a race-group run of the account ended with resultType (0 lose, 1 win, 2 tie):
    /// a run with runs left moves the data's metres for the result and adds at least the daily floor to the club;
    /// the club's rank is its place among the group's other clubs by net metres.</summary>
    public static JObject RaceGroupResult(string account, int resultType)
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
                ["Outcome"] = resultType == 1 ? 1 : resultType == 0 ? 2 : 3, ["Pace"] = race["Pace"] ?? 0,
                ["MatchM"] = m, ["ContribDelta"] = contrib,
                ["RoundNetBefore"] = before.Net, ["RoundNetAfter"] = after.Net, ["RoundContribAfter"] = after.Contrib,
                ["ClubRankBefore"] = Rank(before.Net), ["ClubRankAfter"] = Rank(after.Net), ["IsRankChanged"] = Rank(before.Net) != Rank(after.Net),
                ["RunsLeft"] = runs - after.Runs, ["IsValid"] = valid, ["RunRefunded"] = false,
                ["MedalAdd"] = valid && resultType == 1 ? (long?)race["MedalPerWin"] ?? 0 : 0,
            };
        }
    }
}
