// Stands in for the game server's theme-season part: season activity info (claimable red dots and
// the season tables in the server's PascalCase fields), story list, mini-game records, team-vs and
// pass-ticket info, all answered from Data/spec.json and the in-memory state below, kept per account
// (also the newbie-training and invite flags and the items that claimed missions gave).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

public static partial class GameServer
{
    /// <summary>The activity state of one account.</summary>
    public class ActivityAccount
    {
        /// <summary>Missions already claimed (their events are no longer claimable).</summary>
        public readonly HashSet<int> ClaimedMissions = new HashSet<int>();
        /// <summary>A new account is in newbie training (system|condition): the newbie camp is open to it.</summary>
        public bool NewbieTraining = true;
        /// <summary>The invite event is open to the account (invite|info Enable).</summary>
        public bool InviteEnabled = true;
        /// <summary>Its side in a team-vs event, given on its first ask.</summary>
        public string Team;
    }

    /// <summary>The activity state of each account, made on its first use; tests may set one up.</summary>
    public static readonly Dictionary<string, ActivityAccount> AccountActivities = new Dictionary<string, ActivityAccount>();
    /// <summary>The server's clock in epoch ms; null = the machine's clock.</summary>
    public static long? ClockMs;

    static void RegisterThemeSeason()
    {
        Targets["seasonactivity|info"] = (s, d) => _ = s.Send("seasonactivity|info", SeasonInfo(ActivityOf(s.Account), d));
        Targets["seasonactivity|storyList"] = (s, d) => _ = s.Send("seasonactivity|storyList", new JObject
        {
            ["Stories"] = new JArray(Rows("Seasons").Where(r => Ms(r["START_TIME"]) <= NowMs() && !string.IsNullOrEmpty((string)r["EXTRA_STORY_KEY"]))
                .Select(r => r["EXTRA_STORY_KEY"]))
        });
        Targets["seasonactivity|minigameList"] = (s, d) => _ = s.Send("seasonactivity|minigameList", new JObject
        {
            ["Levels"] = new JArray(Rows("MiniGameLevels").Select(r => new JObject { ["MiniGameLevelID"] = r["MINIGAME_LEVEL_ID"], ["BestScore"] = 0 }))
        });
        Targets["seasonactivity|teamvsCurrent"] = (s, d) => _ = s.Send("seasonactivity|teamvsCurrent", new JObject { ["Current"] = TeamVsCurrent(ActivityOf(s.Account)) });
        Targets["passticket|info"] = (s, d) => _ = s.Send("passticket|info", new JObject
        {
            ["PassTickets"] = new JArray(Rows("PassTickets").Where(InPeriod).Select(r => r["PASS_TICKET_ID"])),
            ["s"] = d["s"]
        });
    }

    /// <summary>seasonactivity|info: the source comes back as s; a red-dot request gets only the claimable sets.</summary>
    static JObject SeasonInfo(ActivityAccount activity, JObject request)
    {
        var source = (string)request["s"] ?? "";
        var openEvents = Rows("SeasonEvents").Where(r => InRange(Ms(r["OPEN_TIME"]), Ms(r["END_TIME"]))).ToList();
        var claimableEvents = openEvents.Where(e => Rows("SeasonMissions")
            .Any(m => (int)m["EVENT_ID"] == (int)e["EVENT_ID"] && !activity.ClaimedMissions.Contains((int)m["EVENT_MISSION_ID"]))).ToList();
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
        // the milestone parameters (KeySetting) of each milestone event
        var milestone = Spec["KeySetting"]?["SeasonEventMilestoneSetting"] as JObject;
        reply["EventMilestones"] = Pascal(Rows("SeasonEvents").Where(e => milestone != null && (string)e["TEMPLATE_TYPE"] == "EVENT_MILESTONE")
            .Select(e => { var row = (JObject)milestone.DeepClone(); row["EVENT_ID"] = e["EVENT_ID"]; return row; }));
        return reply;
    }

    /// <summary>The open TEAM_VS event and the account's side in it (a new side goes to the smaller team); null when none is open.</summary>
    static JObject TeamVsCurrent(ActivityAccount activity)
    {
        var ev = Rows("SeasonEvents").FirstOrDefault(r => (string)r["TEMPLATE_TYPE"] == "TEAM_VS" && InRange(Ms(r["OPEN_TIME"]), Ms(r["END_TIME"])));
        if (ev == null) return null;
        lock (AccountActivities)
            activity.Team ??= AccountActivities.Values.Count(a => a.Team == "Red") <= AccountActivities.Values.Count(a => a.Team == "White") ? "Red" : "White";
        return new JObject { ["EventID"] = ev["EVENT_ID"], ["Team"] = activity.Team };
    }

    /// <summary>The activity state of an account (made on first use).</summary>
    public static ActivityAccount ActivityOf(string account)
    {
        lock (AccountActivities)
        {
            if (!AccountActivities.TryGetValue(account, out var activity)) AccountActivities[account] = activity = new ActivityAccount();
            return activity;
        }
    }

    /// <summary>The count of an item that the account's claimed missions gave (their ITEM_NAME looked up in the Items table, times QUANTITY).</summary>
    static long ClaimedItems(string account, string prizeType, string targetId)
    {
        var name = (string)Rows("Items").FirstOrDefault(r => (string)r["PRIZE_TYPE"] == prizeType && (string)r["TARGET_ID"] == targetId)?["ITEM_NAME"];
        var claimed = ActivityOf(account).ClaimedMissions;
        return name == null ? 0 : Rows("SeasonMissions").Where(m => claimed.Contains((int)m["EVENT_MISSION_ID"]) && (string)m["ITEM_NAME"] == name).Sum(m => (long?)m["QUANTITY"] ?? 0);
    }

    /// <summary>The account's total score, which the battle results move (a new account has 100).</summary>
    static int ScoreOf(string account)
    {
        lock (Scores) return Scores.TryGetValue(account, out var score) ? score : 100;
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
