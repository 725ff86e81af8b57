// Stands in for the game server's battle service: a table against a bot opened on "user|ready", the replies to the
// battle requests (select/unselect card, release skill, reset, give up, emoji, quit), the hit and position-state
// pushes of that table and its result when it ends (give up, or a fighter's HP down to 0). State is kept in memory per socket session.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public static partial class GameServer
{
    public class Fighter
    {
        public string Account = "", NickName = "";
        public int CharacterID = 1;
        public float HP = 1000, MaxHP = 1000, Shield = 100, TmpShield = -1;
        public int PowerLevel = 2;
        public float PowerPercent = 50;

        public JObject ToJson() => new JObject
        {
            ["Account"] = Account, ["NickName"] = NickName, ["CharacterID"] = CharacterID, ["SkillID"] = 0,
            ["HP"] = (int)HP, ["MaxHP"] = MaxHP, ["Shield"] = Shield, ["TmpShield"] = TmpShield,
            ["PowerLevel"] = PowerLevel, ["PowerPercent"] = PowerPercent,
        };
    }

    public class BattleTable
    {
        public Fighter User, Bot;
        public long RoundID;
        public int SceneID = 1001, MatchType = 1;
        public readonly List<int> Selected = new List<int>();
        public readonly List<int> Skills = new List<int> { 101, 102, 103 };
        public readonly List<string> Emojis = new List<string> { "emoji_smile", "emoji_cry" };
    }

    /// <summary>Open tables by session.</summary>
    public static readonly Dictionary<Session, BattleTable> Tables = new Dictionary<Session, BattleTable>();
    static int roundSeq;
    /// <summary>Rank score and today's pass-ticket EXP by account.</summary>
    static readonly Dictionary<string, int> Scores = new Dictionary<string, int>(), PassExp = new Dictionary<string, int>();
    const int PassExpDailyMax = 100;
    /// <summary>Game types whose result moves no score.</summary>
    static readonly int[] NoPointTypes = { 4, 41, 6, 7, 9 };

    static BattleTable TableOf(Session s) { lock (Tables) return Tables.TryGetValue(s, out var t) ? t : null; }

    static JObject Reply(int e, string err, JObject extra = null)
    {
        var r = new JObject { ["e"] = e, ["IsOK"] = e == 0, ["s"] = "", ["ErrString"] = err };
        if (extra != null) r.Merge(extra);
        return r;
    }

    static void Push(Session s, string tm, JObject data) => s.Send(tm, data).Wait();

    static void RegisterBattle()
    {
        Targets["user|ready"] = (s, d) =>
        {
            if (TableOf(s) != null) { Push(s, "user|ready", Reply(400201, "already at a table")); return; }
            string account = s.Account;
            var t = new BattleTable
            {
                User = new Fighter { Account = account, NickName = account },
                Bot = new Fighter { Account = "bot-" + account, NickName = "Bot", CharacterID = 2 },
                RoundID = ++roundSeq,
            };
            lock (Tables) Tables[s] = t;
            Push(s, "remark|characterget", new JObject
            {
                ["CharacterID"] = t.User.CharacterID,
                ["EmojiSlots"] = new JArray(t.Emojis.Select(n => new JObject { ["TargetID"] = n, ["PrizeType"] = "Item", ["ItemName"] = n })),
            });
            Push(s, "user|ready", Reply(0, "", new JObject { ["UseSkills"] = new JArray { new JArray(t.Skills) } }));
            Push(s, "table|init", TableInit(t));
        };
        Targets["user|selectCard"] = (s, d) => Push(s, "user|selectCard", Cards(s, d, true));
        Targets["user|unselectCard"] = (s, d) => Push(s, "user|unselectCard", Cards(s, d, false));
        Targets["user|releaseSkill"] = (s, d) =>
        {
            var t = TableOf(s);
            int skill = (int?)d["SkillID"] ?? 0;
            if (t == null) { Push(s, "user|releaseSkill", Reply(400210, "not at a table")); return; }
            if (!t.Skills.Contains(skill)) { Push(s, "user|releaseSkill", Reply(400228, "skill not ready")); return; }
            if (t.User.PowerLevel < 1) { Push(s, "user|releaseSkill", Reply(400227, "not enough power")); return; }
            t.User.PowerLevel--;
            Push(s, "user|releaseSkill", Reply(0, ""));
            PushHit(s, t, t.User, t.Bot, skill, 2);
            if (t.Bot.HP <= 0) { EndTable(s, t, t.Bot); return; }
            PushHit(s, t, t.Bot, t.User, 201, 1);
            if (t.User.HP <= 0) EndTable(s, t, t.User);
        };
        Targets["user|reset"] = (s, d) =>
        {
            var t = TableOf(s);
            if (t == null) { Push(s, "user|reset", Reply(400230, "table not found")); return; }
            long end = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + 5000;
            Push(s, "user|reset", Reply(0, "", new JObject
            {
                ["MatchType"] = t.MatchType, ["TableState"] = "TableRoundStart", ["SceneID"] = t.SceneID,
                ["TableInit"] = TableInit(t), ["TableFight"] = new JObject { ["OverTimeArgs"] = new JArray() },
                // [1] as when the state began; the client turns it into the time left until [2]
                ["TablePosstate"] = PosState(t.User.Account, 10000, 10000, end),
            }));
            // a live update sent right after the snapshot: the client holds it until the snapshot is applied
            Push(s, "table|posState", PosState(t.User.Account, 10000, 4000, end - 1000));
        };
        Targets["user|giveup"] = (s, d) =>
        {
            var t = TableOf(s);
            string account = (string)d["Account"] ?? "";
            if (t == null) { Push(s, "user|giveup", Reply(400240, "not at a table")); return; }
            if (account != t.User.Account) { Push(s, "user|giveup", Reply(400241, "not your seat")); return; }
            Push(s, "user|giveup", Reply(0, "", new JObject { ["s"] = account }));
            EndTable(s, t, t.User);
        };
        Targets["user|emoji"] = (s, d) =>
        {
            var t = TableOf(s);
            string name = (string)d["EmojiName"] ?? "";
            var key = new JObject { ["s"] = (string)d["s"] ?? "", ["EmojiName"] = name };
            if (t == null) Push(s, "user|emoji", Reply(400250, "not at a table", key));
            else if (!t.Emojis.Contains(name)) Push(s, "user|emoji", Reply(400251, "emoji not owned", key));
            else Push(s, "user|emoji", Reply(0, "", key));
        };
        Targets["user|quit"] = (s, d) =>
        {
            lock (Tables) Tables.Remove(s);
            Push(s, "user|quit", Reply(0, "", new JObject { ["s"] = (string)d["s"] ?? "" }));
        };
    }

    /// <summary>Closes the table and pushes table|result: the loser 0, the other 1 (no loser: both 2, a tie), with
    /// score, awards and pass-ticket EXP by result and the table's game type.</summary>
    public static void EndTable(Session s, BattleTable t, Fighter loser)
    {
        lock (Tables) { if (TableOf(s) != t) return; Tables.Remove(s); }
        var players = new JArray();
        foreach (var f in new[] { t.User, t.Bot })
        {
            int type = loser == null ? 2 : f == loser ? 0 : 1;
            int add = NoPointTypes.Contains(t.MatchType) ? 0 : type == 1 ? 30 : type == 0 ? -20 : 0;
            lock (Scores)
            {
                int score = Scores[f.Account] = Math.Max(0, (Scores.TryGetValue(f.Account, out var v) ? v : 100) + add);
                int had = PassExp.TryGetValue(f.Account, out var e) ? e : 0, exp = PassExp[f.Account] = Math.Min(PassExpDailyMax, had + 10 + 10 * type);
                players.Add(new JObject
                {
                    ["Account"] = f.Account, ["NickName"] = f.NickName, ["ResultType"] = type, ["HP"] = (int)f.HP,
                    ["Score"] = score, ["AddScore"] = add,
                    ["Awards"] = new JArray(new JObject { ["ItemName"] = "Gold", ["Count"] = new[] { 20, 100, 50 }[type] }),
                    ["PassTickets"] = new JArray(new JObject { ["Type"] = 0, ["ExpLv"] = 1, ["ExpGained"] = exp, ["ExpDailyMax"] = PassExpDailyMax, ["ExpUpStateValue"] = 1 }),
                });
            }
        }
        Push(s, "table|result", new JObject { ["CurRoundCount"] = 1, ["MaxRoundCount"] = 1, ["Players"] = players });
        if (t.MatchType == RaceGroupMatchType) Push(s, "club|racegroupresult", RaceGroupResult(t.User.Account, loser == null ? 2 : loser == t.User ? 0 : 1));
    }

    static JObject TableInit(BattleTable t) => new JObject
    {
        ["e"] = 0, ["ErrString"] = "", ["RoundID"] = t.RoundID,
        ["Players"] = new JArray(t.User.ToJson(), t.Bot.ToJson()),
    };

    static JObject Cards(Session s, JObject d, bool select)
    {
        var t = TableOf(s);
        int pos = (int?)d["PosID"] ?? 0;
        if (t == null) return Reply(400210, "not at a table");
        if (pos < 1 || pos > 5) return Reply(400211, "no card at " + pos);
        if (select && t.Selected.Contains(pos)) return Reply(400212, "card already selected");
        if (!select && !t.Selected.Contains(pos)) return Reply(400220, "card not selected");
        if (select) t.Selected.Add(pos); else t.Selected.Remove(pos);
        return Reply(0, "", new JObject { ["PosIDs"] = new JArray(t.Selected) });
    }

    static JObject PosState(string account, long total, long remaining, long end) => new JObject
    {
        ["Players"] = new JArray(new JObject
        {
            ["Account"] = account,
            ["PosStateInfo"] = new JArray(new JObject { ["Status"] = new JArray(new JObject { ["TimeArgs"] = new JArray(total, remaining, end) }) }),
        }),
    };

    /// <summary>Pushes table|hit: attacker hits target in segments of 120 damage, the shield absorbing first.</summary>
    public static void PushHit(Session s, BattleTable t, Fighter attacker, Fighter target, int skill, int segments)
    {
        var results = new JArray();
        for (int i = 0; i < segments; i++)
        {
            float hp = target.HP, shield = target.Shield, damage = 120;
            float absorbed = Math.Min(shield, damage);
            target.Shield -= absorbed;
            target.HP = Math.Max(0, target.HP - (damage - absorbed));
            results.Add(new JObject
            {
                ["BeforeHP"] = hp, ["AffterHP"] = target.HP, ["BeforeMaxHP"] = target.MaxHP, ["AffterMaxHP"] = target.MaxHP,
                ["BeforeShield"] = shield, ["AffterShield"] = target.Shield, ["BeforeTmpShield"] = -1, ["AffterTmpShield"] = -1,
                ["BeforePowerLevel"] = target.PowerLevel, ["BeforePowerPercent"] = target.PowerPercent,
                ["AffterPowerLevel"] = target.PowerLevel, ["AffterPowerPercent"] = target.PowerPercent = Math.Min(100, target.PowerPercent + 10),
            });
        }
        long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var hit = target.ToJson();
        hit["HitMode"] = "Damage";
        hit["HitStatus"] = 0;
        hit["SkillHit"] = new JObject
        {
            ["SkillID"] = skill, ["ReleaseAccount"] = attacker.Account, ["HitIsEnd"] = true,
            ["TimeArgs"] = new JArray(300 * segments), ["TotalTimeArgs"] = new JArray(now, 300 * segments, now + 300 * segments),
            ["HitResult"] = results,
        };
        Push(s, "table|hit", new JObject { ["Players"] = new JArray(hit) });
    }
}
