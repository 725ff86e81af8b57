// Stands in for the game server's card pools and power pushes at a battle table. Each side holds a hand of 16 cards (4
// columns of 4, row 0 at the bottom, each column packed from the bottom), dealt when the table opens (table|cardInfo). A select
// takes a card out into the selection and the cards above it fall one row (table|selectCard); an unselect drops it back onto
// its column (table|unselectCard). A released skill uses the selection and the empty slots get new cards (table|cardInfo);
// a release without power cancels the selection (table|cancelSelect). The bot's answer plays one card of its own hand the same
// way. The fighters' power bars: what the refill added (table|addPower) and what a released skill took (table|skillRelease).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

public static partial class GameServer
{
    const int HandSlots = 16, HandColumns = 4, CardAttributes = 5;

    /// <summary>A fighter's hand: the card attribute in each slot (null: empty), and the selected cards with the slot each left.</summary>
    class CardHand
    {
        public readonly int?[] Slots = new int?[HandSlots];
        public readonly List<(int Slot, int Attribute)> Selection = new List<(int, int)>();
    }

    static readonly ConditionalWeakTable<Fighter, CardHand> Hands = new ConditionalWeakTable<Fighter, CardHand>();

    static CardHand HandOf(Fighter f) => Hands.GetValue(f, _ => new CardHand());

    /// <summary>Ends the selection (used by a skill) and fills every empty slot with a new card: pushes the hand.</summary>
    static void DealCards(Session s, Fighter f)
    {
        var hand = HandOf(f);
        hand.Selection.Clear();
        for (int i = 0; i < HandSlots; i++) hand.Slots[i] ??= Random.Shared.Next(CardAttributes);
        Push(s, "table|cardInfo", HandJson(f));
    }

    /// <summary>user|selectCard takes the card at PosID; user|unselectCard returns the selected card that left PosID. The reply
    /// lists the slots that the selected cards left.</summary>
    static void SelectCard(Session s, JObject d, bool select)
    {
        string tm = select ? "user|selectCard" : "user|unselectCard";
        var t = TableOf(s);
        int pos = (int?)d["PosID"] ?? -1;
        if (t == null) { Push(s, tm, Reply(400210, "not at a table")); return; }
        var hand = HandOf(t.User);
        int picked = hand.Selection.FindIndex(c => c.Slot == pos);
        if (pos < 0 || pos >= HandSlots || select && hand.Slots[pos] == null) { Push(s, tm, Reply(400211, "no card at " + pos)); return; }
        if (!select && picked < 0) { Push(s, tm, Reply(400220, "card not selected")); return; }
        var moves = select ? TakeCard(hand, pos) : ReturnCard(hand, picked);
        PushAddPower(s, t);
        Push(s, tm, Reply(0, "", new JObject { ["PosIDs"] = new JArray(hand.Selection.Select(c => c.Slot)) }));
        Push(s, select ? "table|selectCard" : "table|unselectCard", MovesJson(t.User, moves));
    }

    /// <summary>The card at pos goes to the selection; each card above it in its column falls one row.</summary>
    static List<(int From, int To)> TakeCard(CardHand hand, int pos)
    {
        hand.Selection.Add((pos, hand.Slots[pos].Value));
        hand.Slots[pos] = null;
        var moves = new List<(int, int)>();
        for (int q = pos + HandColumns; q < HandSlots && hand.Slots[q] != null; q += HandColumns)
        {
            hand.Slots[q - HandColumns] = hand.Slots[q];
            hand.Slots[q] = null;
            moves.Add((q, q - HandColumns));
        }
        return moves;
    }

    /// <summary>The selected card drops from the top of its column to the column's lowest empty slot (a column that lost a
    /// card to the selection has one).</summary>
    static List<(int From, int To)> ReturnCard(CardHand hand, int picked)
    {
        var card = hand.Selection[picked];
        hand.Selection.RemoveAt(picked);
        int column = card.Slot % HandColumns, to = column;
        while (hand.Slots[to] != null) to += HandColumns;
        hand.Slots[to] = card.Attribute;
        return new List<(int, int)> { (HandSlots - HandColumns + column, to) };
    }

    /// <summary>A release that fails gives the selection back: every selected card drops back onto its column.</summary>
    static void CancelSelection(Session s, Fighter f)
    {
        var hand = HandOf(f);
        if (hand.Selection.Count == 0) return;
        var moves = new List<(int From, int To)>();
        while (hand.Selection.Count > 0) moves.AddRange(ReturnCard(hand, hand.Selection.Count - 1));
        Push(s, "table|cancelSelect", MovesJson(f, moves));
    }

    /// <summary>The user's skill takes a power level (table|skillRelease) and uses the selected cards: the hand is dealt again.</summary>
    static void ReleaseSkill(Session s, BattleTable t)
    {
        var f = t.User;
        int level = f.PowerLevel--;
        Push(s, "table|skillRelease", new JObject
        {
            ["Players"] = new JArray(new JObject { ["Account"] = f.Account, ["State"] = "", ["SkillRelease"] = PowerChange(level, f.PowerPercent, f) }),
        });
        DealCards(s, f);
    }

    /// <summary>The bot's answer plays its first card: the card leaves (its column falls), then its hand is dealt again.</summary>
    static void PlayBotCard(Session s, BattleTable t)
    {
        var hand = HandOf(t.Bot);
        int slot = Array.FindIndex(hand.Slots, a => a != null);
        if (slot < 0) return;
        Push(s, "table|selectCard", MovesJson(t.Bot, TakeCard(hand, slot)));
        DealCards(s, t.Bot);
    }

    /// <summary>Refills both power bars and pushes table|addPower with what each gained since it was last counted.</summary>
    static void PushAddPower(Session s, BattleTable t)
    {
        var players = new JArray();
        foreach (var f in new[] { t.User, t.Bot })
        {
            int level = f.PowerLevel;
            float percent = f.PowerPercent;
            f.Refill();
            if (level == f.PowerLevel && percent == f.PowerPercent) continue;
            players.Add(new JObject { ["Account"] = f.Account, ["AddResult"] = new JArray(PowerChange(level, percent, f)) });
        }
        if (players.Count > 0) Push(s, "table|addPower", new JObject { ["Players"] = players });
    }

    static JObject PowerChange(int level, float percent, Fighter after) => new JObject
    {
        ["BeforePowerLevel"] = level, ["BeforePowerPercent"] = percent,
        ["AffterPowerLevel"] = after.PowerLevel, ["AffterPowerPercent"] = after.PowerPercent,
    };

    /// <summary>Both hands, for the reset snapshot.</summary>
    static JObject CardInfoPause(BattleTable t) => new JObject { ["CardInfos"] = new JArray(HandJson(t.User), HandJson(t.Bot)) };

    static JObject HandJson(Fighter f) => new JObject
    {
        ["Account"] = f.Account,
        ["CardList"] = new JArray(HandOf(f).Slots.Select((a, i) => a == null ? JValue.CreateNull()
            : (JToken)new JObject { ["PosID"] = i, ["AttributesType"] = a, ["IsNormal"] = true })),
    };

    static JObject MovesJson(Fighter f, List<(int From, int To)> moves)
    {
        var json = HandJson(f);
        json["MoveCardList"] = new JArray(moves.Select(m => m.To));
        json["isMoveCardList"] = new JArray(moves.Select(m => m.From));
        return json;
    }
}
