// Stands in for the game server's battle service: a table against a bot opened on "user|ready" (with the match type and
// chapter keys of the request, or of the room that "room|pVE" opened before it), the replies to the battle requests
// (select/unselect card, release skill, reset, give up, emoji, quit), the hit and position-state pushes of that table and
// its result when it ends (give up, a fighter's HP down to 0, or the round's time up), then the quit of a table whose
// round end is left waiting. State is kept in memory per socket session.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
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
        /// <summary>When the power last refilled (epoch ms).</summary>
        public long PowerAt = NowBattleMs();

        /// <summary>Fills the power bar by percent; each full bar is one more power level, up to MaxPowerLevel.</summary>
        public void Charge(float percent)
        {
            PowerPercent += percent;
            for (; PowerPercent >= 100 && PowerLevel < MaxPowerLevel; PowerPercent -= 100) PowerLevel++;
            PowerPercent = Math.Min(100, PowerPercent);
        }

        /// <summary>The bar fills with time as well, PowerPercentPerSecond.</summary>
        public void Refill()
        {
            long now = NowBattleMs();
            Charge((now - PowerAt) * PowerPercentPerSecond / 1000f);
            PowerAt = now;
        }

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
        public int SceneID, MatchType;
        public string ChapterMainKey = "", ChapterCharacterKey = "";
        /// <summary>The round's length and its end on time (epoch ms).</summary>
        public long RoundMs, RoundEnd;
        /// <summary>The result is out: the table waits at its round end for the user to quit.</summary>
        public bool Ended;
        /// <summary>The club boss of a club day/week boss table (ClubDayBoss DAY_BOSS_ID, ClubWeekBosses WEEK_BOSS_ID).</summary>
        public long DayBossID, WeekBossID;
        public List<int> Skills = new List<int> { 101, 102, 103 };
        public readonly List<string> Emojis = new List<string> { "emoji_smile", "emoji_cry" };
    }

    /// <summary>Open tables by session.</summary>
    public static readonly Dictionary<Session, BattleTable> Tables = new Dictionary<Session, BattleTable>();
    /// <summary>Rooms opened by room|pVE, by session: the next user|ready opens their table.</summary>
    static readonly Dictionary<Session, JObject> Rooms = new Dictionary<Session, JObject>();
    static int roundSeq;
    /// <summary>Round length, the wait at a round end before the server quits the table, power refill; tests may change them.</summary>
    public static int RoundMs = 60000, RoundEndQuitMs = 15000, PowerPercentPerSecond = 50;
    const int MaxPowerLevel = 5;
    /// <summary>Rank score and pass-ticket state by account.</summary>
    static readonly Dictionary<string, int> Scores = new Dictionary<string, int>();
    static readonly Dictionary<string, PassState> Passes = new Dictionary<string, PassState>();
    const int PassExpDailyMax = 100, PassExpPerLevel = 50;
    /// <summary>Game types whose result moves no score.</summary>
    static readonly int[] NoPointTypes = { 4, 41, 6, 7, 9 };

    class PassState
    {
        public int Total, Today, Wins;
        public DateTime Day;
    }

    static long NowBattleMs() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    /// <summary>The session's table; one whose result is out only when asked for.</summary>
    static BattleTable TableOf(Session s, bool ended = false)
    {
        lock (Tables) return Tables.TryGetValue(s, out var t) && (ended || !t.Ended) ? t : null;
    }

    static JObject Reply(int e, string err, JObject extra = null)
    {
        var r = new JObject { ["e"] = e, ["IsOK"] = e == 0, ["s"] = "", ["ErrString"] = err };
        if (extra != null) r.Merge(extra);
        return r;
    }

    static void Push(Session s, string tm, JObject data) => s.Send(tm, data).Wait();

    /// <summary>Keeps the room that a room|pVE reply opened for the session's next user|ready.</summary>
    static JObject OpenRoom(Session s, JObject room)
    {
        if ((int)room["e"] == 0) lock (Tables) Rooms[s] = room;
        return room;
    }

    static void RegisterBattle()
    {
        Targets["user|ready"] = (s, d) =>
        {
            if (TableOf(s) != null) { Push(s, "user|ready", Reply(400201, "already at a table")); return; }
            JObject room;
            lock (Tables) { Rooms.TryGetValue(s, out room); Rooms.Remove(s); }
            var open = room ?? d;
            string account = s.Account;
            var t = new BattleTable
            {
                User = new Fighter { Account = account, NickName = account, CharacterID = (int?)room?["CharacterID"] ?? 1 },
                Bot = new Fighter { Account = "bot-" + account, NickName = "Bot", CharacterID = 2 },
                RoundID = ++roundSeq,
                MatchType = (int?)open["MatchType"] ?? 0,
                ChapterMainKey = (string)open["ChapterMainKey"] ?? "",
                ChapterCharacterKey = (string)open["ChapterCharacterKey"] ?? "",
                SceneID = (int?)(Spec["Scene"] as JArray)?.FirstOrDefault()?["SCENE_ID"] ?? 0,
                RoundMs = RoundMs,
                RoundEnd = NowBattleMs() + RoundMs,
            };
            if (room?["SkillList"] is JArray deck) t.Skills = deck.Select(x => (int)x).ToList();
            OpenClubBoss(t);
            lock (Tables) Tables[s] = t;
            Push(s, "remark|characterget", new JObject
            {
                ["CharacterID"] = t.User.CharacterID,
                ["EmojiSlots"] = new JArray(t.Emojis.Select(n => new JObject { ["TargetID"] = n, ["PrizeType"] = "Item", ["ItemName"] = n })),
            });
            Push(s, "user|ready", Reply(0, "", new JObject { ["UseSkills"] = new JArray { new JArray(t.Skills) } }));
            if (room == null) MatchPlayers(s, t);
            Push(s, "table|init", TableInit(t));
            DealCards(s, t.User);
            DealCards(s, t.Bot);
            _ = EndOnTime(s, t);
        };
        Targets["user|selectCard"] = (s, d) => SelectCard(s, d, true);
        Targets["user|unselectCard"] = (s, d) => SelectCard(s, d, false);
        Targets["user|releaseSkill"] = (s, d) =>
        {
            var t = TableOf(s);
            int skill = (int?)d["SkillID"] ?? 0;
            if (t == null) { Push(s, "user|releaseSkill", Reply(400210, "not at a table")); return; }
            if (!t.Skills.Contains(skill)) { Push(s, "user|releaseSkill", Reply(400228, "skill not ready")); return; }
            PushAddPower(s, t);
            if (t.User.PowerLevel < 1) { CancelSelection(s, t.User); Push(s, "user|releaseSkill", Reply(400227, "not enough power")); return; }
            ReleaseSkill(s, t);
            Push(s, "user|releaseSkill", Reply(0, ""));
            PushHit(s, t, t.User, t.Bot, skill, 2);
            if (t.Bot.HP <= 0) { EndTable(s, t, t.Bot); return; }
            PlayBotCard(s, t);
            PushHit(s, t, t.Bot, t.User, 201, 1);
            if (t.User.HP <= 0) EndTable(s, t, t.User);
        };
        Targets["user|reset"] = (s, d) =>
        {
            var t = TableOf(s, true);
            if (t == null) { Push(s, "user|reset", Reply(400230, "table not found")); return; }
            t.User.Refill();
            t.Bot.Refill();
            Push(s, "user|reset", Reply(0, "", new JObject
            {
                ["MatchType"] = t.MatchType, ["TableState"] = t.Ended ? "TableRoundEnd" : "TableRoundStart", ["SceneID"] = t.SceneID,
                ["ClubDayBossID"] = t.DayBossID, ["ClubWeekBossID"] = t.WeekBossID,
                ["TableInit"] = TableInit(t), ["TableFight"] = new JObject { ["OverTimeArgs"] = new JArray() },
                ["TableCardInfoPause"] = CardInfoPause(t),
                // the round's time: [1] as when the round began; the client turns it into the time left until [2]
                ["TablePosstate"] = PosState(t.User.Account, t.RoundMs, t.RoundMs, t.RoundEnd),
            }));
            // a live update sent right after the snapshot, with the time left now: the client holds it until the snapshot is applied
            if (!t.Ended) Push(s, "table|posState", PosState(t.User.Account, t.RoundMs, Math.Max(0, t.RoundEnd - NowBattleMs()), t.RoundEnd));
        };
        Targets["user|giveup"] = (s, d) =>
        {
            var t = TableOf(s);
            string account = (string)d["Account"] ?? "";
            if (t == null) { Push(s, "user|giveup", Reply(400240, "not at a table")); return; }
            if (account != t.User.Account) { Push(s, "user|giveup", Reply(400241, "not your seat")); return; }
            Push(s, "user|giveup", Reply(0, "", new JObject { ["s"] = account }));
            EndTable(s, t, t.User, true);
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
            lock (Tables) { Tables.Remove(s); Rooms.Remove(s); }
            Push(s, "user|quit", Reply(0, "", new JObject { ["s"] = (string)d["s"] ?? "" }));
        };
    }

    /// <summary>How long the match screen shows both players before the table opens; tests may change it.</summary>
    public static int MatchMs = 1500;

    /// <summary>A table matched on user|ready (not a room|pVE room): room|normalMatch brings both players (score, equipped
    /// title, match effect: the user's is the default one, 1) to the match screen; the table opens MatchMs later, its round
    /// counted from then.</summary>
    static void MatchPlayers(Session s, BattleTable t)
    {
        var players = new JArray();
        foreach (var f in new[] { t.User, t.Bot })
        {
            var p = f.ToJson();
            p["Score"] = ScoreOf(f.Account);
            p["TitleID"] = f == t.User ? LobbyOf(f.Account).EquippedTitle : 0;
            p["MatchEffectID"] = f == t.User ? 1 : 0;
            players.Add(p);
        }
        Push(s, "room|normalMatch", new JObject { ["Players"] = players });
        Task.Delay(MatchMs).Wait();
        t.RoundEnd = NowBattleMs() + t.RoundMs;
    }

    /// <summary>At the round's time the fighter with less HP loses; the same HP is a tie.</summary>
    static async Task EndOnTime(Session s, BattleTable t)
    {
        await Task.Delay((int)t.RoundMs);
        if (TableOf(s) == t) EndTable(s, t, t.User.HP == t.Bot.HP ? null : t.User.HP < t.Bot.HP ? t.User : t.Bot);
    }

    /// <summary>A table left waiting at its round end is dropped, and the user told so.</summary>
    static async Task QuitOnRoundEnd(Session s, BattleTable t)
    {
        await Task.Delay(RoundEndQuitMs);
        lock (Tables) { if (TableOf(s, true) != t) return; Tables.Remove(s); }
        Push(s, "user|quit", Reply(0, "", new JObject { ["s"] = "RoundEndTimeupQuit" }));
    }

    /// <summary>Ends the table and pushes table|result: the loser 0, the other 1 (no loser: both 2, a tie), with
    /// score, awards and pass-ticket EXP by result and the table's game type; giveUp: the user gave up.</summary>
    public static void EndTable(Session s, BattleTable t, Fighter loser, bool giveUp = false)
    {
        lock (Tables) { if (TableOf(s) != t) return; t.Ended = true; }
        var players = new JArray();
        foreach (var f in new[] { t.User, t.Bot })
        {
            int type = loser == null ? 2 : f == loser ? 0 : 1;
            int add = NoPointTypes.Contains(t.MatchType) ? 0 : new[] { -20, 30, 0 }[type];
            int score;
            lock (Scores) score = Scores[f.Account] = Math.Max(0, (Scores.TryGetValue(f.Account, out var v) ? v : 100) + add);
            var gold = Rows("Items").FirstOrDefault(r => (string)r["PRIZE_TYPE"] == "Gold");
            players.Add(new JObject
            {
                ["Account"] = f.Account, ["NickName"] = f.NickName, ["ResultType"] = type, ["HP"] = (int)f.HP,
                ["Score"] = score, ["AddScore"] = add,
                ["Awards"] = gold == null ? new JArray() : new JArray(new JObject { ["ItemName"] = gold["ITEM_NAME"], ["Count"] = new[] { 20, 100, 50 }[type] }),
                ["PassTickets"] = new JArray(PassTicket(f.Account, type)),
            });
        }
        ClubBossResult(t, players);
        Push(s, "table|result", new JObject { ["CurRoundCount"] = 1, ["MaxRoundCount"] = 1, ["Players"] = players });
        if (t.MatchType == RaceGroupMatchType) Push(s, "club|racegroupresult", RaceGroupResult(t.User.Account, loser == null ? 2 : loser == t.User ? 0 : 1, giveUp));
        _ = QuitOnRoundEnd(s, t);
    }

    /// <summary>The normal pass ticket after a result: today's EXP up to the daily cap, the level of all EXP, and a
    /// x1.5 bonus on a victory that follows a victory.</summary>
    static JObject PassTicket(string account, int type)
    {
        lock (Passes)
        {
            if (!Passes.TryGetValue(account, out var p)) Passes[account] = p = new PassState();
            if (p.Day != DateTime.UtcNow.Date) { p.Day = DateTime.UtcNow.Date; p.Today = 0; }
            float bonus = type == 1 && p.Wins > 0 ? 1.5f : 1f;
            p.Wins = type == 1 ? p.Wins + 1 : 0;
            int gain = Math.Min(PassExpDailyMax - p.Today, (int)(new[] { 10, 30, 20 }[type] * bonus));
            p.Today += gain;
            p.Total += gain;
            return new JObject { ["Type"] = 0, ["ExpLv"] = 1 + p.Total / PassExpPerLevel, ["ExpGained"] = p.Today, ["ExpDailyMax"] = PassExpDailyMax, ["ExpUpStateValue"] = bonus };
        }
    }

    static JObject TableInit(BattleTable t) => new JObject
    {
        ["e"] = 0, ["ErrString"] = "", ["RoundID"] = t.RoundID,
        ["ChapterMainKey"] = t.ChapterMainKey, ["ChapterCharacterKey"] = t.ChapterCharacterKey,
        ["Players"] = new JArray(t.User.ToJson(), t.Bot.ToJson()),
    };

    static JObject PosState(string account, long total, long remaining, long end) => new JObject
    {
        ["Players"] = new JArray(new JObject
        {
            ["Account"] = account,
            ["PosStateInfo"] = new JArray(new JObject { ["Status"] = new JArray(new JObject { ["TimeArgs"] = new JArray(total, remaining, end) }) }),
        }),
    };

    /// <summary>Pushes table|hit: attacker hits target in segments of 120 damage, the shield absorbing first; each
    /// segment fills the target's power bar by 10.</summary>
    public static void PushHit(Session s, BattleTable t, Fighter attacker, Fighter target, int skill, int segments)
    {
        target.Refill();
        var results = new JArray();
        for (int i = 0; i < segments; i++)
        {
            float hp = target.HP, shield = target.Shield, damage = 120, percent = target.PowerPercent;
            int level = target.PowerLevel;
            float absorbed = Math.Min(shield, damage);
            target.Shield -= absorbed;
            target.HP = Math.Max(0, target.HP - (damage - absorbed));
            target.Charge(10);
            results.Add(new JObject
            {
                ["BeforeHP"] = hp, ["AffterHP"] = target.HP, ["BeforeMaxHP"] = target.MaxHP, ["AffterMaxHP"] = target.MaxHP,
                ["BeforeShield"] = shield, ["AffterShield"] = target.Shield, ["BeforeTmpShield"] = -1, ["AffterTmpShield"] = -1,
                ["BeforePowerLevel"] = level, ["BeforePowerPercent"] = percent,
                ["AffterPowerLevel"] = target.PowerLevel, ["AffterPowerPercent"] = target.PowerPercent,
            });
        }
        long now = NowBattleMs();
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
