// Stands in for the game server's theme-season part: season activity info (claimable red dots and
// the season tables in the server's PascalCase fields), story list, mini-game records and
// pass-ticket info, all answered from Data/spec.json and the in-memory state below.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

public static partial class GameServer
{
    /// <summary>Missions already claimed (their events are no longer claimable).</summary>
    public static readonly HashSet<int> ClaimedMissions = new HashSet<int>();
    /// <summary>The server's clock in epoch ms; null = the machine's clock.</summary>
    public static long? ClockMs;

    static void RegisterThemeSeason()
    {
        Targets["seasonactivity|info"] = (s, d) => _ = s.Send("seasonactivity|info", SeasonInfo(d));
        Targets["seasonactivity|storyList"] = (s, d) => _ = s.Send("seasonactivity|storyList", new JObject
        {
            ["Stories"] = new JArray(Rows("Seasons").Where(r => Ms(r["START_TIME"]) <= NowMs() && !string.IsNullOrEmpty((string)r["EXTRA_STORY_KEY"]))
                .Select(r => r["EXTRA_STORY_KEY"]))
        });
        Targets["seasonactivity|minigameList"] = (s, d) => _ = s.Send("seasonactivity|minigameList", new JObject
        {
            ["Levels"] = new JArray(Rows("MiniGameLevels").Select(r => new JObject { ["MiniGameLevelID"] = r["MINIGAME_LEVEL_ID"], ["BestScore"] = 0 }))
        });
        Targets["seasonactivity|teamvsCurrent"] = (s, d) => _ = s.Send("seasonactivity|teamvsCurrent", new JObject { ["Current"] = null });
        Targets["passticket|info"] = (s, d) => _ = s.Send("passticket|info", new JObject
        {
            ["PassTickets"] = new JArray(Rows("PassTickets").Where(InPeriod).Select(r => r["PASS_TICKET_ID"])),
            ["s"] = d["s"]
        });
    }

    /// <summary>seasonactivity|info: the source comes back as s; a red-dot request gets only the claimable sets.</summary>
    static JObject SeasonInfo(JObject request)
    {
        var source = (string)request["s"] ?? "";
        var openEvents = Rows("SeasonEvents").Where(r => InRange(Ms(r["OPEN_TIME"]), Ms(r["END_TIME"]))).ToList();
        var claimableEvents = openEvents.Where(e => Rows("SeasonMissions")
            .Any(m => (int)m["EVENT_ID"] == (int)e["EVENT_ID"] && !ClaimedMissions.Contains((int)m["EVENT_MISSION_ID"]))).ToList();
        var reply = new JObject
        {
            ["t"] = "seasonactivity", ["m"] = "info", ["s"] = source, ["e"] = 0, ["Now"] = NowMs(),
            ["SeasonClaimable"] = Flags(claimableEvents.Select(e => (int)e["SEASON_ID"])),
            ["EventClaimable"] = Flags(claimableEvents.Select(e => (int)e["EVENT_ID"])),
            ["PassTicketClaimable"] = Flags(Rows("PassTickets").Where(InPeriod).Select(r => (int)r["PASS_TICKET_ID"])),
        };
        if (source == "ThemeSeasonRedDot") return reply;
        reply["Seasons"] = Pascal(Rows("Seasons"));
        reply["Events"] = Pascal(Rows("SeasonEvents"));
        reply["MiniGameLevels"] = Pascal(Rows("MiniGameLevels"));
        reply["EventMilestones"] = new JArray();
        return reply;
    }

    /// <summary>The Setting objects of a spec table.</summary>
    static IEnumerable<JObject> Rows(string table) =>
        (Spec[table] as JArray ?? new JArray()).Select(r => r["Setting"] as JObject).Where(r => r != null);

    static JObject Flags(IEnumerable<int> ids)
    {
        var flags = new JObject();
        foreach (var id in ids.Distinct()) flags[id.ToString()] = true;
        return flags;
    }

    /// <summary>The server's own field names: SEASON_ID → SeasonId.</summary>
    static JArray Pascal(IEnumerable<JObject> rows) => new JArray(rows.Select(r => new JObject(r.Properties().Select(p =>
        new JProperty(string.Concat(p.Name.Split('_').Select(w => w.Length == 0 ? w : w.Substring(0, 1) + w.Substring(1).ToLowerInvariant())), p.Value)))));

    static long NowMs() => ClockMs ?? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    static bool InRange(long start, long end) => NowMs() >= start && (end <= 0 || NowMs() < end);

    static bool InPeriod(JObject row) => InRange(Ms(row["START_TIME"]), Ms(row["END_TIME"]));

    /// <summary>Table dates are "yyyy/M/d[ H:mm]" at UTC+8, or epoch ms.</summary>
    static long Ms(JToken token)
    {
        var text = (string)token ?? "";
        if (long.TryParse(text, out var ms)) return ms;
        return DateTime.TryParseExact(text, new[] { "yyyy/M/d", "yyyy/M/d H:mm" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
            ? new DateTimeOffset(d, TimeSpan.FromHours(8)).ToUnixTimeMilliseconds() : 0;
    }
}
