// Stands in for the game server's answers to the client's time request (system|time, the memory HUD's ping) and to the
// QA shortcuts that mark character-line chapters done, kept per account in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public static partial class GameServer
{
    /// <summary>Character-line chapters marked done per account ("chapter/id").</summary>
    public static readonly Dictionary<string, HashSet<string>> ChaptersDone = new Dictionary<string, HashSet<string>>();

    static void RegisterQA()
    {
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
