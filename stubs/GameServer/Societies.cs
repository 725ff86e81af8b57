// Stands in for the game server's club (societies) routes: week-boss milestone records and week-boss ranks,
// answered from Data/societies.json and the week of the server clock.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

public static partial class GameServer
{
    /// <summary>The club's week-boss state (Data/societies.json); tests may change it.</summary>
    public static JObject Societies = LoadData("societies.json");

    const long WeekMs = 7L * 24 * 3600 * 1000;
    // 1970-01-05 was a Monday: weeks start on Monday 00:00 UTC
    const long MondayOffsetMs = 4L * 24 * 3600 * 1000;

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
}
