/*
 * Plays tables against the server's bot through the shared fixture. It checks that the player's
 * and the opponent's card pools show the dealt hands and reorder on select, unselect, reset and
 * skill release, and that the card creator's animations call back and settle. The constructor
 * subscribes to GameEvent and logs in a guest only when the web socket is closed; Dispose quits
 * any table and then unsubscribes. Quit, OpenTable and Send each trigger a GameRequestEvent, then
 * wait on a flag or an event count before giving the cards time to land. Later tests call the
 * creator directly on pools taken from the service locator, with slot lists built by Cards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameNormal;
using QUAMEDOR;
using UnityEngine;
using Utility;
using Utility.Event;
using Utility.Singleton;
using Xunit;

namespace ProgramTests
{
    [Collection("Game")]
    public class CardPoolTests : IDisposable, IEventListener<GameEvent>
    {
        readonly GameFixture G;
        /// <summary>
        /// Holds the GameEvents heard since the last OpenTable cleared the list; Dealt reads the
        /// latest TableCardInfo for an account from it.
        /// </summary>
        readonly List<GameEvent> events = new List<GameEvent>();

        public CardPoolTests(GameFixture g)
        {
            G = g;
            G.Do(() => EventMGR.Subscribe<GameEvent>(this));
            // A session left open by an earlier test is reused rather than logging in again.
            if (!G.Do(() => WebSocketService.Inst.IsOpen)) G.LoginAsGuest();
        }

        public void Dispose()
        {
            // Quitting leaves no table open for the next test class on the shared server.
            Quit();
            G.Do(() => EventMGR.UnSubscribe<GameEvent>(this));
        }

        void IEventListener<GameEvent>.OnEventTrigger(GameEvent e) => events.Add(e);

        /// <summary>Sends quit and waits for its reply (which clears IsFriendFight).</summary>
        void Quit()
        {
            G.Do(() =>
            {
                // Setting the flag first gives RunUntil something to wait on; the reply clearing
                // it is the sign that the quit landed, and without it the wait would pass at once.
                CacheData.Inst.IsFriendFight = true;
                GameRequestEvent.Trigger(GameRequestEventType.Quit, 0, "");
            });
            Assert.True(G.RunUntil(() => !CacheData.Inst.IsFriendFight));
        }

        /// <summary>Opens a table against the bot and lets both dealt hands drop in.</summary>
        void OpenTable()
        {
            Quit();
            // Clearing the list means the count below sees only this table's two hands, the
            // player's and the bot's.
            events.Clear();
            G.Do(() => GameRequestEvent.Trigger(GameRequestEventType.Ready, 1));
            Assert.True(G.RunUntil(() => events.Count(e => e.Type == GameEventType.TableCardInfo) == 2));
            G.Run(1f);
        }

        /// <summary>Sends a request, waits for the game event it brings, and lets the cards land.</summary>
        void Send(GameRequestEventType request, int id, GameEventType then)
        {
            // Counting first lets Send wait on an event type already raised, as in two SelectCard
            // requests in a row.
            int before = events.Count(e => e.Type == then);
            G.Do(() => GameRequestEvent.Trigger(request, id));
            Assert.True(G.RunUntil(() => events.Count(e => e.Type == then) > before), then + " not raised");
            G.Run(1f);
        }

        /// <summary>
        /// An empty slot is null in CardList, and the ?. keeps it as a null attribute.
        /// </summary>
        static int?[] Hand(TableCardInfo info) => info.CardList.Select(c => c?.AttributesType).ToArray();

        int?[] Dealt(string account) => Hand(events.Last(e => e.Type == GameEventType.TableCardInfo && e.TableCardInfo.Account == account).TableCardInfo);

        /// <summary>The attribute of the card each slot shows (null: closed).</summary>
        int?[] Shown(CanvasCardPool pool) => G.Do(() => Enumerable.Range(0, 16)
            .Select(i => Alpha(pool.TargetPool, i) == 1f ? pool.TargetPool.GetCard(i)?.AttributesType : null).ToArray());

        static float Alpha(TargetCardPoolCharacter pool, int slot) => pool.transform.GetChild(slot).GetComponent<CanvasGroup>().alpha;

        static T Pool<T>() where T : CanvasCardPool => MonoSingleton<GameNormalServiceLocator>.Inst.GetService<T>();

        /// <summary>
        /// Picks hand entries by slot; for example, At(hand, 2, 6) gives [hand[2], hand[6]].
        /// </summary>
        static int?[] At(int?[] hand, params int[] slots) => slots.Select(i => hand[i]).ToArray();

        [Fact]
        public void H6_OwnPoolShowsTheDealtHand_SelectAndUnselectReorderIt_ResetLaysTheSnapshot()
        {
            OpenTable();
            var pool = G.Do(() => Pool<CanvasUserCardPool>());
            var dealt = Dealt(G.Do(() => CacheData.Inst.Account));
            Assert.Equal(16, dealt.Count(a => a != null));
            Assert.Equal(dealt, Shown(pool));

            // the card at 2 leaves: the cards above it fall one row, the column's top slot closes
            Send(GameRequestEventType.SelectCard, 2, GameEventType.TableSelectCard);
            var shown = Shown(pool);
            // Slots 2, 6, 10 and 14 form one column with a stride of 4: 6, 10 and 14 move to 2, 6
            // and 10, and 14 closes.
            Assert.Equal(new[] { dealt[6], dealt[10], dealt[14], null }, At(shown, 2, 6, 10, 14));
            // Slots in other columns keep their dealt cards.
            Assert.Equal(At(dealt, 0, 1, 3, 15), At(shown, 0, 1, 3, 15));
            Assert.False(G.Do(() => pool.SelectCard.transform.GetChild(14).gameObject.activeSelf));

            // unselected, it drops back onto its column
            Send(GameRequestEventType.UnselectCard, 2, GameEventType.TableUnselectCard);
            shown = Shown(pool);
            // The unselected card comes back at the column's top slot 14, not at its old slot 2.
            Assert.Equal(new[] { dealt[6], dealt[10], dealt[14], dealt[2] }, At(shown, 2, 6, 10, 14));
            Assert.True(G.Do(() => pool.SelectCard.transform.GetChild(14).gameObject.activeSelf));

            // a reset lays the snapshot's hand in place
            Send(GameRequestEventType.Reset, 0, GameEventType.UserReset);
            // The reset here comes after the unselect, so the snapshot matches the pool as it
            // stood.
            Assert.Equal(shown, Shown(pool));
        }

        [Fact]
        public void H6_AReleaseWithoutPowerGivesTheSelectionBack()
        {
            OpenTable();
            var pool = G.Do(() => Pool<CanvasUserCardPool>());
            string account = G.Do(() => CacheData.Inst.Account);
            var dealt = Dealt(account);
            int refill = GameServer.PowerPercentPerSecond;
            // With no refill, a power level of 0 stays at 0 until the skill request; the static
            // value is restored in finally because the server is shared.
            GameServer.PowerPercentPerSecond = 0;
            try
            {
                // The Tables map is locked while this table's power is set; Single requires
                // exactly one table for this account.
                lock (GameServer.Tables) GameServer.Tables.Values.Single(t => t.User.Account == account).User.PowerLevel = 0;
                Send(GameRequestEventType.SelectCard, 2, GameEventType.TableSelectCard);
                Send(GameRequestEventType.SelectCard, 3, GameEventType.TableSelectCard);
                // Without power, the server answers skill 101 with TableCancelSelect instead of
                // releasing it.
                Send(GameRequestEventType.ReleaseSkill, 101, GameEventType.TableCancelSelect);
            }
            finally { GameServer.PowerPercentPerSecond = refill; }
            // Cards 6 and 7 have fallen into slots 2 and 3, and the two returned selections sit at
            // the top, 14 and 15.
            Assert.Equal(At(dealt, 6, 7, 2, 3), At(Shown(pool), 2, 3, 14, 15));
        }

        [Fact]
        public void H7_OpponentPoolShowsTheBotsHand_ItsPlayedCardReordersIt()
        {
            OpenTable();
            var pool = G.Do(() => Pool<CanvasEnemyCardPool>());
            string bot = G.Do(() => GameData.Inst.EnemyPlayerData.Account);
            var dealt = Dealt(bot);
            Assert.Equal(dealt, Shown(pool));

            // the bot answers a skill with its first card: column 0 falls one row, then its empty slot gets a new card
            G.Do(() => GameRequestEvent.Trigger(GameRequestEventType.ReleaseSkill, 101));
            // The bot's second TableCardInfo, after the deal, is its hand once it has played.
            Assert.True(G.RunUntil(() => events.Count(e => e.Type == GameEventType.TableCardInfo && e.TableCardInfo.Account == bot) == 2));
            G.Run(1f);
            var after = Dealt(bot);
            // Column 0 falls one row: the cards at 4, 8 and 12 end at 0, 4 and 8.
            Assert.Equal(At(dealt, 4, 8, 12), At(after, 0, 4, 8));
            Assert.Equal(after, Shown(pool));
        }

        static List<CardInfo> Cards(params int[] posIDs)
        {
            // Always 16 slots, null except at the given positions, with attribute p % 3; Cards(0,
            // 3, 4), for example, gives attributes 0, 0 and 1.
            var list = new List<CardInfo>(new CardInfo[16]);
            foreach (var p in posIDs) list[p] = new CardInfo { PosID = p, AttributesType = p % 3 };
            return list;
        }

        [Fact]
        public void H6_ChangedCardScalesInAndSettles_FinishInPlaceLandsItAtOnce()
        {
            int calls = 0;
            var pool = G.Do(() => Pool<CanvasUserCardPool>());
            var target = pool.TargetPool;
            var ani = G.Do(() => pool.CreateCard.transform.Find("cardCreateAni"));
            G.Do(() => pool.CreateCard.ChangeNormalCardAni(Cards(1, 6), target.gameObject, new List<int> { 6 }, () => calls++));
            G.Run(1f);
            // The change at slot 6 calls back once within a second and leaves the slot fully
            // visible.
            Assert.Equal(1, calls);
            Assert.Equal(1f, G.Do(() => Alpha(target, 6)));

            G.Do(() => pool.CreateCard.ChangeNormalCardAni(Cards(1, 6, 9), target.gameObject, new List<int> { 9 }, () => calls++));
            G.Run(0.05f);
            // Finishing 0.05 s into the animation lands slot 9 at once and empties the animation
            // layer without any further run.
            G.Do(() => pool.CreateCard.FinishInPlaceCardAni(Cards(1, 6, 9), target.gameObject));
            Assert.Equal(1f, G.Do(() => Alpha(target, 9)));
            Assert.Equal(0, G.Do(() => ani.childCount));
        }

        [Fact]
        public void H6_H7_EveryCardAnimationCallsBack_EmptiedAndSortedSlotsSettle()
        {
            int calls = 0;
            var enemy = G.Do(() => Pool<CanvasEnemyCardPool>());
            var e = enemy.CreateCard;
            var et = enemy.TargetPool.gameObject;
            G.Do(() =>
            {
                // nothing to scale in or drop: a change at an empty slot, a card removed
                e.ChangeNormalCardAni(Cards(1), et, new List<int> { 6 }, () => calls++);
                e.CreateNormalCardAni(Cards(1), Cards(1, 6), et, () => calls++);
                e.PlayCreateCardAni(Cards(1), Cards(1, 6), et, () => calls++);
            });
            // All three call back straight away, with no time run, since none of them has anything
            // to animate.
            Assert.Equal(3, calls);
            // a later list empties the slot of a falling card: the drop still calls back
            G.Do(() => { e.PlayCreateCardAni(Cards(4), Cards(), et, () => calls++); e.ChangeNormalCardAni(Cards(), et, new List<int>()); });
            G.Run(1f);
            Assert.Equal(4, calls);

            var user = G.Do(() => Pool<CanvasUserCardPool>());
            var u = user.CreateCard;
            var ut = user.TargetPool;
            G.Do(() =>
            {
                // Slot 4 is filled first so the drop has a card to take away.
                ut.SetCard(4, Cards(4)[4]);
                u.PlayCreateCardAni(Cards(4), Cards(), ut.gameObject, () => calls++);
                u.ChangeNormalCardAni(Cards(), ut.gameObject, new List<int>());
            });
            G.Run(1f);
            Assert.Equal(5, calls);
            // The new list is empty, so slot 4 ends closed.
            Assert.Equal(0f, G.Do(() => Alpha(ut, 4)));
            // a sort that moves the card at slot 0 lands it on its new slot
            G.Do(() => u.SortCardPool(new List<int> { 4 }, new List<int> { 0 }, Cards(4), ut.gameObject, () => calls++));
            G.Run(1f);
            // The sort calls back, and slot 4 ends visible.
            Assert.Equal((6, 1f), (calls, G.Do(() => Alpha(ut, 4))));
        }

        [Fact]
        public void H6_SameAttributeHighlight_GreysOthers()
        {
            var pool = G.Do(() => Pool<CanvasUserCardPool>());
            G.Do(() =>
            {
                foreach (var c in Cards(0, 3, 4).Where(c => c != null)) pool.TargetPool.SetCard(c.PosID, c);
                // Slot 0's attribute picks which cards stay coloured.
                pool.SetSameCardColor(0, true);
            });
            // 0 與 3 同屬性（0），4 不同
            Assert.False(G.Do(() => pool.TargetPool.IsGray(0)));
            Assert.False(G.Do(() => pool.TargetPool.IsGray(3)));
            Assert.True(G.Do(() => pool.TargetPool.IsGray(4)));
            // The highlight also records slot 0 as the selected index.
            Assert.Equal(0, G.Do(() => pool.SelectedIndex));
        }

        [Fact]
        public void H7_HiddenRowStaysHiddenInFlight_ResetClears()
        {
            var pool = G.Do(() => Pool<CanvasEnemyCardPool>());
            var creator = pool.CreateCard;
            var ani = G.Do(() => creator.transform.Find("cardCreateAni"));
            // Row 1 covers slots 4 to 7 with four slots to a row, so the card flying to 4 stays
            // hidden while the one for 0 shows.
            G.Do(() => { creator.SetHideLayer(1); creator.PlayCreateCardAni(Cards(0, 4), Cards(), pool.TargetPool.gameObject); });
            G.Run(0.1f);
            var alphas = G.Do(() => ani.GetComponentsInChildren<CardActor>().ToDictionary(a => a.index, a => a.GetComponent<CanvasGroup>().alpha));
            Assert.Equal(1f, alphas[0]);
            Assert.Equal(0f, alphas[4]);
            G.Do(() => { creator.ShowAll(); creator.ResetCardList(); });
            // ShowAll and ResetCardList together remove every card that is still in flight.
            Assert.Equal(0, G.Do(() => ani.childCount));
        }
    }
}
