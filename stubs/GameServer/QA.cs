// Stands in for the game server's answers to the client's time request (system|time, the memory HUD's ping) and to the
// QA shortcuts: marking character-line chapters done, levelling up a character's skills (up to their top level in the Skill table), the activity list and an activity's exchange list;
// kept per account in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public static partial class GameServer
{
    /// <summary>Character-line chapters marked done per account ("chapter/id").</summary>
    public static readonly Dictionary<string, HashSet<string>> ChaptersDone = new Dictionary<string, HashSet<string>>();

    /// <summary>Skill levels per account ("character/skill" → level).</summary>
    public static readonly Dictionary<string, Dictionary<string, int>> SkillLevels = new Dictionary<string, Dictionary<string, int>>();
    /// <summary>Exchange lists per activity name: (exchange id, item, price).</summary>
    public static readonly Dictionary<string, List<(int Id, string Item, int Price)>> ActivityExchanges = new Dictionary<string, List<(int, string, int)>>
    {
        ["SP1"] = new List<(int, string, int)> { (1, "SkillCrystal", 50), (2, "FashionTicket", 120) },
    };

    /// <summary>The activities the server runs (activity|list): id and name; an exchange list is found by the name.</summary>
    public static readonly List<(int Id, string Name)> Activities = new List<(int, string)> { (7, "SP1") };

    static JObject ActivityList() => new JObject
    {
        ["List"] = new JArray(Activities.Select(a => new JObject { ["ActivityID"] = a.Id, ["Name"] = a.Name })),
    };

    /// <summary>A skill's top level: the highest SKILL_LEVEL of its rows in the Skill table (1 without rows).</summary>
    static int MaxSkillLevel(int id) => (Spec["Skills"] as JArray ?? new JArray()).Where(x => (int?)x["Setting"]?["SKILL_ID"] == id)
        .Select(x => (int?)x["Setting"]["SKILL_LEVEL"] ?? 1).DefaultIfEmpty(1).Max();

    static void RegisterQA()
    {
        Targets["character|skillLevelUp"] = (s, r) =>
        {
            var skills = (r["Skills"] as JArray)?.Select(x => (int)x["SkillID"]).ToList() ?? new List<int>();
            int character = (int?)r["CharacterID"] ?? 0;
            if (s.Account == null || character <= 0)
            {
                _ = s.Send("character|skillLevelUp", Code(ErrMissingField));
                return;
            }
            var reply = new JArray();
            lock (SkillLevels)
            {
                if (!SkillLevels.TryGetValue(s.Account, out var levels)) SkillLevels[s.Account] = levels = new Dictionary<string, int>();
                foreach (var id in skills)
                {
                    var key = character + "/" + id;
                    int from = levels.GetValueOrDefault(key, 1), max = MaxSkillLevel(id);
                    levels[key] = (bool?)r["IsMax"] == true ? max : System.Math.Min(max, from + 1);
                    reply.Add(new JObject { ["SkillID"] = id, ["FromLevel"] = from, ["Level"] = levels[key] });
                }
            }
            _ = s.Send("character|skillLevelUp", new JObject { ["e"] = 0, ["CharacterID"] = character, ["Skills"] = reply });
        };
        Targets["activity|exchangelist"] = (s, r) =>
        {
            if (s.Account == null || !ActivityExchanges.TryGetValue((string)r["Name"] ?? "", out var list))
            {
                _ = s.Send("activity|exchangelist", Code(ErrMissingField));
                return;
            }
            _ = s.Send("activity|exchangelist", new JObject
            {
                ["e"] = 0, ["ActivityID"] = r["ActivityID"], ["Name"] = r["Name"],
                ["List"] = new JArray(list.Select(x => new JObject { ["ID"] = x.Id, ["Item"] = x.Item, ["Price"] = x.Price })),
            });
        };
        Targets["chapter|characterDone"] = (s, r) =>
        {
            var ids = r["IDs"]?.Values<int>().ToList() ?? new List<int>();
            if (s.Account == null || string.IsNullOrEmpty((string)r["ChapterID"]) || ids.Count == 0)
            {
                _ = s.Send("chapter|characterDone", Code(ErrMissingField));
                return;
            }
            lock (ChaptersDone)
            {
                if (!ChaptersDone.TryGetValue(s.Account, out var done)) ChaptersDone[s.Account] = done = new HashSet<string>();
                foreach (var id in ids) done.Add((string)r["ChapterID"] + "/" + id);
            }
            _ = s.Send("chapter|characterDone", new JObject { ["e"] = 0, ["ChapterID"] = r["ChapterID"], ["IDs"] = new JArray(ids) });
        };
        Targets["system|time"] = (s, r) => _ = s.Send("system|time", new JObject { ["ServerTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() });
    }
}
