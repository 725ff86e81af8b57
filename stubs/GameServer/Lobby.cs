// Stands in for the game server's lobby routes: the owned characters and their skills, owned skins and equipping them, buying a skin with fashion
// tickets, item counts, invite info, academy titles and renaming, the skin try-out room and the beginner gift products. State is kept in
// memory per account; a new account starts with what Data/lobby.json gives it.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public static partial class GameServer
{
    /// <summary>Data/lobby.json: what a new account starts with (NewAccount) and the beginner gift products (BeginnerGifts).</summary>
    static readonly JObject LobbyData = LoadData("lobby.json");

    /// <summary>The lobby state of one account.</summary>
    public class LobbyAccount
    {
        public string NickName = "Guest";
        public long SkinTickets = (long?)LobbyData["NewAccount"]?["SkinTickets"] ?? 0;
        public readonly HashSet<int> Skins = new HashSet<int>();
        /// <summary>character id → equipped skin id (the characters the account owns); a new account starts with two, in their default skins</summary>
        public readonly Dictionary<int, int> Characters = new Dictionary<int, int> { [100001] = 1001, [1] = 101 };
        public readonly HashSet<int> Titles = new HashSet<int>(LobbyData["NewAccount"]?["Titles"]?.ToObject<int[]>() ?? new int[0]);
        public int EquippedTitle;
    }

    /// <summary>The lobby state of each account, made on its first use; tests may set one up.</summary>
    public static readonly Dictionary<string, LobbyAccount> Lobbies = new Dictionary<string, LobbyAccount>();
    /// <summary>Names held by other accounts.</summary>
    public static readonly HashSet<string> TakenNames = new HashSet<string> { "Taken" };

    /// <summary>Rows of the store table for skin|buy: store id → (skin id, ticket price).</summary>
    public static readonly Dictionary<int, (int Skin, int Price)> SkinStore = new Dictionary<int, (int, int)>();

    static void RegisterLobby()
    {
        // skin|buy sells the ticket rows of the Store table
        foreach (var row in (Spec["Store"] as JArray ?? new JArray()).Where(r => (string)r["INTERFACE"] == "皮膚介面" && (string)r["PRICE_UNIT"] == "時裝卷"))
            SkinStore[(int)row["STORE_ID"]] = ((int)row["TARGET_ID"], (int)row["ITEM_PRICE"]);
        Targets["skin|list"] = (s, d) => _ = s.Send("skin|list", new JObject { ["Skins"] = new JArray(LobbyOf(s.Account).Skins.OrderBy(x => x)), ["s"] = d["s"] });
        Targets["skin|set"] = (s, d) =>
        {
            int character = (int?)d["CharacterID"] ?? 0, skin = (int?)d["SkinID"] ?? 0;
            var lobby = LobbyOf(s.Account);
            var ok = lobby.Characters.ContainsKey(character) && (lobby.Skins.Contains(skin) || IsDefaultSkin(character, skin));
            if (ok) lobby.Characters[character] = skin;
            _ = s.Send("skin|set", new JObject { ["IsOK"] = ok, ["CharacterID"] = character, ["SkinID"] = ok ? skin : 0, ["ErrString"] = ok ? "" : "skin not owned" });
        };
        Targets["skin|buy"] = (s, d) =>
        {
            var store = (int?)d["StoreID"] ?? 0;
            var lobby = LobbyOf(s.Account);
            var reply = new JObject { ["s"] = d["s"], ["StoreID"] = store };
            if (!SkinStore.TryGetValue(store, out var row)) reply["ErrString"] = "no such item";
            else if (lobby.Skins.Contains(row.Skin)) reply["ErrString"] = "already owned";
            else if (lobby.SkinTickets < row.Price) reply["ErrString"] = "not enough tickets";
            else
            {
                lobby.SkinTickets -= row.Price;
                lobby.Skins.Add(row.Skin);
                reply["IsOK"] = true;
            }
            reply["IsOK"] = reply["IsOK"] ?? false;
            reply["Amount"] = lobby.SkinTickets;
            _ = s.Send("skin|buy", reply);
        };
        Targets["prize|selftype"] = (s, d) =>
        {
            var items = new JArray();
            var lobby = LobbyOf(s.Account);
            foreach (var item in d["Items"] as JArray ?? new JArray())
            {
                var type = (string)item["PrizeType"];
                items.Add(new JObject { ["PrizeType"] = type, ["TargetID"] = item["TargetID"], ["Amount"] = type == "SkinTicket" ? lobby.SkinTickets : ClaimedItems(s.Account, type, (string)item["TargetID"]) });
            }
            _ = s.Send("prize|selftype", new JObject { ["Items"] = items, ["s"] = d["s"] });
        };
        Targets["invite|info"] = (s, d) => _ = s.Send("invite|info", new JObject { ["InviteCode"] = "I" + s.Account.Aggregate(17, (h, c) => h * 31 + c).ToString("X"), ["InviteCount"] = 0, ["Enable"] = ActivityOf(s.Account).InviteEnabled });
        Targets["title|list"] = (s, d) =>
        {
            var lobby = LobbyOf(s.Account);
            _ = s.Send("title|list", new JObject
            {
                ["IsSuccess"] = true,
                ["EquippedTitleID"] = lobby.EquippedTitle,
                // every title of the item table (rows of type TitleID)
                ["Titles"] = new JArray((Spec["Items"] as JArray ?? new JArray()).Select(r => r["Setting"]).Where(r => (string)r?["PRIZE_TYPE"] == "TitleID")
                    .Select(r => (int)r["TARGET_ID"]).Select(t => new JObject { ["TitleID"] = t, ["IsOwned"] = lobby.Titles.Contains(t) })),
            });
        };
        Targets["title|equip"] = (s, d) =>
        {
            var title = (int?)d["TitleID"] ?? 0;
            var lobby = LobbyOf(s.Account);
            var ok = title == 0 || lobby.Titles.Contains(title);
            if (ok) lobby.EquippedTitle = title;
            _ = s.Send("title|equip", new JObject { ["IsSuccess"] = ok, ["e"] = ok ? 0 : 1, ["ErrString"] = ok ? "" : "title not owned", ["EquippedTitleID"] = lobby.EquippedTitle });
        };
        // the beginner gift products on sale now; a character's gift only for an account that owns the character
        Targets["beginnerGift|list"] = (s, d) =>
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            var lobby = LobbyOf(s.Account);
            _ = s.Send("beginnerGift|list", new JObject
            {
                ["Products"] = new JArray((LobbyData["BeginnerGifts"] as JArray ?? new JArray()).Where(p => ((long?)p["StartTime"] ?? 0) <= now && now < ((long?)p["EndTime"] ?? long.MaxValue)
                    && ((int?)p["ConditionTargetID"] ?? 0) is var c && (c == 0 || lobby.Characters.ContainsKey(c)))),
            });
        };
        Targets["room|pVE"] = (s, d) => _ = s.Send("room|pVE", OpenRoom(s, TryOutRoom(LobbyOf(s.Account), d)));
        Targets["user|rename"] = (s, d) =>
        {
            var name = ((string)d["NickName"] ?? "").Trim();
            var lobby = LobbyOf(s.Account);
            var ok = name.Length > 0 && !TakenNames.Contains(name);
            if (ok) lobby.NickName = name;
            _ = s.Send("user|rename", new JObject { ["IsOK"] = ok, ["NickName"] = lobby.NickName, ["ErrString"] = ok ? "" : "name taken" });
        };
    }

    /// <summary>The lobby state of an account (made on first use).</summary>
    public static LobbyAccount LobbyOf(string account)
    {
        lock (Lobbies)
        {
            if (!Lobbies.TryGetValue(account, out var lobby)) Lobbies[account] = lobby = new LobbyAccount();
            return lobby;
        }
    }

    /// <summary>character|list: the characters the account owns and the skin each wears.</summary>
    static JObject CharacterList(LobbyAccount lobby) => new JObject
    {
        ["Characters"] = new JArray(lobby.Characters.Select(c => new JObject { ["CharacterID"] = c.Key, ["SkinID"] = c.Value })),
    };

    /// <summary>skill|list: per owned character, its skills in the Skill table.</summary>
    static JObject SkillList(LobbyAccount lobby) => new JObject
    {
        ["Skills"] = new JArray(lobby.Characters.Keys.Select(c => new JObject
        {
            ["CharacterID"] = c,
            ["Datas"] = new JArray((Spec["Skills"] as JArray ?? new JArray()).Where(r => (int?)r["Setting"]?["CHARACTER_ID"] == c)
                .Select(r => (int)r["Setting"]["SKILL_ID"]).Distinct().Select(id => new JObject { ["ID"] = id })),
        })),
    };

    /// <summary>A skin try-out: a single PvE fight (match type 2, the character's chapter) with one of the character's skins, owned or not, and a full deck.</summary>
    static JObject TryOutRoom(LobbyAccount lobby, JObject d)
    {
        int character = (int?)d["CharacterID"] ?? 0, skin = (int?)d["SkinID"] ?? 0;
        var deck = (d["SkillList"] as JArray)?.Select(x => (int)x).ToList() ?? new List<int>();
        var row = (Spec["Character"] as JArray)?.FirstOrDefault(r => (int?)r["CHARACTERS_ID"] == character);
        string err = (int?)d["MatchType"] != 2 ? "no such match"
            : !lobby.Characters.ContainsKey(character) ? "character not owned"
            : row?["CHARACTERS_SKINS"]?.Any(x => (int)x == skin) != true ? "no such skin"
            : deck.Count == 0 || deck.Any(x => x <= 0) ? "deck incomplete" : "";
        return err != "" ? new JObject { ["e"] = 1, ["ErrString"] = err }
            : new JObject { ["e"] = 0, ["ErrString"] = "", ["MatchType"] = 2, ["ChapterCharacterKey"] = $"{character}", ["CharacterID"] = character, ["SkinID"] = skin, ["SkillList"] = new JArray(deck) };
    }

    /// <summary>The first skin in a character's row of the Character table is its default.</summary>
    static bool IsDefaultSkin(int character, int skin)
    {
        var rows = Spec["Character"] as JArray;
        var row = rows?.FirstOrDefault(r => (int?)r["CHARACTERS_ID"] == character);
        return row != null && (int?)row["CHARACTERS_SKINS"]?.First == skin;
    }
}
