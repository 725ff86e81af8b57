/*
 * Drives the beginner gift screen and its events through the shared game fixture, and records
 * every BeginnerGiftEvent, AnnouncementEvent and TipEvent this instance hears into its own lists.
 * Most tests call Open, which logs in a guest, subscribes, triggers the open event and waits for
 * the server's ProductList event before it returns the screen's transform. Close runs in a finally
 * block: it unsubscribes and reloads the item table from the server spec, so a test that overwrote
 * the table with the local Items JSON does not carry it into later tests. Engine work runs inside
 * G.Do, and time moves on through G.Run or G.RunUntil.
 */
using System.Collections.Generic;
using System.Linq;
using Lobby;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.Event;
using Utility.Localization;
using Xunit;

namespace ProgramTests
{
    /// <summary>
    /// The "Game" collection makes xUnit run these tests one at a time with the other classes in
    /// it, which matters because they all drive one engine host and one server through the fixture.
    /// </summary>
    [Collection("Game")]
    public class BeginnerGiftTests : IEventListener<BeginnerGiftEvent>, IEventListener<AnnouncementEvent>, IEventListener<TipEvent>
    {
        readonly GameFixture G;
        /// <summary>
        /// Holds events in trigger order; F1 reads them by index, so its assertions rely on each
        /// trigger adding exactly one entry.
        /// </summary>
        readonly List<BeginnerGiftEvent> gifts = new List<BeginnerGiftEvent>();
        readonly List<AnnouncementEvent> notes = new List<AnnouncementEvent>();
        /// <summary>
        /// Only the tip's text is kept, so the purchase test can compare the list directly with the
        /// localized string.
        /// </summary>
        readonly List<string> tips = new List<string>();
        public BeginnerGiftTests(GameFixture g) => G = g;
        void IEventListener<BeginnerGiftEvent>.OnEventTrigger(BeginnerGiftEvent e) => gifts.Add(e);
        void IEventListener<AnnouncementEvent>.OnEventTrigger(AnnouncementEvent e) => notes.Add(e);
        void IEventListener<TipEvent>.OnEventTrigger(TipEvent e) => tips.Add(e.Content);

        /// <summary>
        /// Three item settings in the table's JSON shape, which F3 loads with SaveData so that
        /// detail lookups by ITEM_NAME find them; F3 expects the SR entry to get the purple frame
        /// and the SSR entry the gold one, and the SR entry reuses the gold icon.
        /// </summary>
        const string Items = "[{\"Setting\":{\"ITEM_NAME\":\"金幣\",\"MESSAGE_ID\":\"9101\",\"TIP_ID\":9102,\"PRIZE_TYPE\":\"GoldCoin\",\"TARGET_ID\":\"0\",\"ICON\":\"icon_item_gold\"}},"
            + "{\"Setting\":{\"ITEM_NAME\":\"技能卡\",\"MESSAGE_ID\":\"9111\",\"TIP_ID\":9112,\"PRIZE_TYPE\":\"SkillCurrency\",\"TARGET_ID\":\"3\",\"RARITY\":\"SSR\",\"ICON\":\"icon_item_skill_card\"}},"
            + "{\"Setting\":{\"ITEM_NAME\":\"碎片\",\"MESSAGE_ID\":\"9111\",\"TIP_ID\":9112,\"PRIZE_TYPE\":\"Fragment\",\"TARGET_ID\":\"8\",\"RARITY\":\"SR\",\"ICON\":\"icon_item_gold\"}}]";

        const string Screen = "CanvasBeginnerGift";
        const string Tabs = Screen + "/LeftActor/TabScroll/TabContent";
        /// <summary>
        /// The "(Clone)" suffix marks a gift entry that is instantiated from a template at runtime,
        /// so this path exists only after the product list has built the screen.
        /// </summary>
        const string Gift = Screen + "/TopicScroll/Content/Layout/LobbyTopicGiftItem(Clone)";
        static string Loc(string key) => LocalizationMGR.Inst.GetLocalizedString(key);
        /// <summary>
        /// The ?.name makes this return null when the Image has no sprite; F3 uses that to see an
        /// icon that has not loaded yet.
        /// </summary>
        static string SpriteOf(Transform t, string path) => t.Find(path).GetComponent<Image>().sprite?.name;
        /// <summary>
        /// Unlike SpriteOf, this looks up the full path from the root and yields null when nothing
        /// is found there.
        /// </summary>
        static string Text(string path) => EngineHost.Find(path)?.GetComponent<Text>().text;

        /// <summary>A new guest opens the gift screen by its event (on a character's tab when given) and the server's product list lands.</summary>
        Transform Open(int characterId = 0)
        {
            G.LoginAsGuest();
            G.Do(() =>
            {
                EventMGR.Subscribe<BeginnerGiftEvent>(this);
                // A characterId of 0 picks the plain Open event, and any other id opens on that
                // tab; for example, Open(100001) triggers OpenCharacter with 100001.
                BeginnerGiftEvent.Trigger(characterId == 0 ? BeginnerGiftEventType.Open : BeginnerGiftEventType.OpenCharacter, characterId);
            });
            // The products come in a server reply, so the wait is on the ProductList event rather
            // than a fixed time; the 0.1 s run after it lets the screen build its tabs before the
            // transform is looked up.
            Assert.True(G.RunUntil(() => gifts.Exists(e => e.Type == BeginnerGiftEventType.ProductList)));
            G.Run(0.1f);
            return G.Do(() => EngineHost.Find(Screen).transform);
        }

        void Close() => G.Do(() =>
        {
            EventMGR.UnSubscribe<BeginnerGiftEvent>(this);
            EventMGR.UnSubscribe<TipEvent>(this);
            // Reloading the server's Items spec undoes F3's SaveData(Items), which would otherwise
            // leave the three local items as the whole table.
            ItemTable.Inst.SaveData(GameServer.Spec["Items"].ToString());
        });

        [Fact]
        public void F1_GiftEventResetsEveryFieldAndConstFormatsFallBack()
        {
            var products = JsonConvert.DeserializeObject<List<BeginnerGiftProductInfo>>("[{\"StoreID\":5,\"ItemPrice\":30,\"AndroidProductCode\":\"limited_time_pack_first\",\"EndTime\":1700000000000}]");
            G.Do(() =>
            {
                EventMGR.Subscribe<BeginnerGiftEvent>(this);
                // Four triggers with different payloads run back to back, so a field set by one
                // trigger must not carry into the next; unset fields are expected at "", 0 or
                // null.
                BeginnerGiftEvent.Trigger(BeginnerGiftEventType.PurchaseSucceed, "ord-1", 5);
                BeginnerGiftEvent.Trigger(BeginnerGiftEventType.ProductList, products);
                BeginnerGiftEvent.Trigger(BeginnerGiftEventType.OpenCharacter, 1003);
                BeginnerGiftEvent.TriggerItemDetail("金幣");
                EventMGR.UnSubscribe<BeginnerGiftEvent>(this);
            });
            Assert.Equal(("ord-1", 5, (object)null), (gifts[0].OrderID, gifts[0].GiftStoreID, (object)gifts[0].Products));
            Assert.Same(products, gifts[1].Products);
            // The ProductList event comes right after PurchaseSucceed("ord-1", 5), yet it must
            // read OrderID "" and GiftStoreID 0.
            Assert.Equal(("", 0, ""), (gifts[1].OrderID, gifts[1].GiftStoreID, gifts[1].ItemName));
            Assert.Equal((1003, (object)null), (gifts[2].CharacterID, (object)gifts[2].Products));
            Assert.Equal((BeginnerGiftEventType.ShowItemDetail, "金幣", 0), (gifts[3].Type, gifts[3].ItemName, gifts[3].CharacterID));
            // Checks that the JSON key maps onto AndroidProductCode when deserialized.
            Assert.Equal("limited_time_pack_first", products[0].AndroidProductCode);
            G.Do(() =>
            {
                // No translation of 7175 / 7147: the formats fall back, by locale for the buy text.
                Assert.Equal(LocalizationMGR.IsCjkLocale ? "只要 {0}" : "Only {0}", BeginnerGiftConst.FirstRechargeBuyLocalizedTextFormat);
                // The format puts the amount after "NT$ ": 30 becomes "NT$ 30".
                Assert.Equal("NT$ 30", string.Format(BeginnerGiftConst.RealMoneyPriceFormat, 30));
                Assert.Equal(Loc("7173"), BeginnerGiftConst.TitleTextFirstRecharge);
                // The non-empty check keeps the equality above from passing with both sides empty.
                Assert.NotEmpty(BeginnerGiftConst.TitleTextFirstRecharge);
                Assert.True(BeginnerGiftSectionIndex.IsCharacterSection(2) && !BeginnerGiftSectionIndex.IsCharacterSection(1));
            });
        }

        [Fact]
        public void F2_ScreenBuildsItsTabsFromTheServersProductsAndSwitches()
        {
            var t = Open(100001);
            try
            {
                var content = G.Do(() => t.Find("LeftActor/TabScroll/TabContent"));
                // the account owns 100001, not 100002: one character tab, shown first as asked
                Assert.Equal(new[] { "btn_Featured", "btn_Character(Clone)" }, G.Do(() => Enumerable.Range(0, content.childCount).Select(content.GetChild).Where(c => c.gameObject.activeSelf).Select(c => c.name).ToArray()));
                var character = G.Do(() => content.Find("btn_Character(Clone)/img_Character") as RectTransform);
                // The requested character tab uses its "on" base sprite and sits 12 units to the
                // right, which marks it as selected.
                Assert.Equal(("limited_time_pack_001_on_base", 12f), G.Do(() => (SpriteOf(character, "img_TabBase"), character.anchoredPosition.x)));
                // On a character gift, the buy text is the bare price 150 with no first-recharge
                // wording around it.
                Assert.Equal(G.Do(() => string.Format(BeginnerGiftConst.RealMoneyPriceFormat, 150)), G.Text(Gift + "/btn_Buy/txt_Buy"));

                // first recharge: the tab bounces out and settles at the selected offset; its title and buy text
                Assert.True(G.Tap(Screen + "/LeftActor/SwitchLayout/Layout/btn_FirstRecharge"));
                G.Run(0.1f);
                var first = G.Do(() => t.Find("LeftActor/SwitchLayout/Layout/btn_FirstRecharge/img_FirstRecharge") as RectTransform);
                // After 0.1 s the tab is past 17 (the resting 12 plus 5), so the bounce has
                // overshot.
                Assert.True(G.Do(() => first.anchoredPosition.x) > 12f + 5f);
                G.Run(0.4f);
                // After a further 0.4 s the tab is back at 12, to 2 decimal places.
                Assert.Equal(12f, G.Do(() => first.anchoredPosition.x), 2);
                // Selecting first recharge turns the character tab to its "off" sprite and returns
                // it to x 0, so only the selected tab stays offset.
                Assert.Equal(("limited_time_pack_first_on_base", "limited_time_pack_001_off_base", 0f), G.Do(() => (SpriteOf(first, "img_TabBase"), SpriteOf(character, "img_TabBase"), character.anchoredPosition.x)));
                Assert.Equal(new Vector2(-34f, 29f), G.Do(() => ((RectTransform)first.Find("img_TabBase")).anchoredPosition));
                Assert.Equal(G.Do(() => BeginnerGiftConst.TitleTextFirstRecharge), G.Text(Screen + "/img_title_box/txt_Title"));
                // The price comes from the server product of 30 and is wrapped in the buy format;
                // with the fallback format that reads "Only NT$ 30".
                Assert.Equal(G.Do(() => string.Format(BeginnerGiftConst.FirstRechargeBuyLocalizedTextFormat, string.Format(BeginnerGiftConst.RealMoneyPriceFormat, 30))), G.Text(Gift + "/btn_Buy/txt_Buy"));

                // two taps in one frame: the late loads of the first tab's sprites do not win over the second's
                G.Do(() => EngineHost.Tap(Tabs + "/btn_Character(Clone)") && EngineHost.Tap(Tabs + "/btn_Featured"));
                G.Run(0.1f);
                Assert.Equal(("limited_time_pack_001_off_base", "limited_time_pack_topic_on_icon"), G.Do(() => (SpriteOf(character, "img_TabBase"), SpriteOf(content, "btn_Featured/img_Featured/img_TabIcon"))));
                // The Featured tab wins: the title is key 7104 and the gift name is key 10002
                // followed by " x5000".
                Assert.Equal((Loc("7104"), Loc("10002") + " x5000"), G.Do(() => (Text(Screen + "/img_title_box/txt_Title"), Text(Gift + "/txt_NameCurrent"))));

                // the tab column stays at its base on a design-width screen; a tablet's wider canvas moves it to the left edge
                var left = G.Do(() => (RectTransform)t.Find("LeftActor"));
                Assert.Equal(0f, G.Do(() => left.anchoredPosition.x));
                G.Do(() => UnityEngine.Screen.SetResolution(1536, 2048, true));
                G.Run(0.05f);
                // Expected x is (1080 − canvas width) / 2, to 1 decimal; a canvas 1440 wide, for
                // example, gives −180, which moves the column 180 units left.
                Assert.Equal(G.Do(() => (1080f - ScreenMetrics.GetCanvasSize(t.GetComponent<CanvasScaler>()).x) / 2), G.Do(() => left.anchoredPosition.x), 1);
            }
            finally { G.Do(() => UnityEngine.Screen.SetResolution(1080, 1920, true)); Close(); }
        }

        [Fact]
        public void F2_APurchaseEndsUnpaidWithItsTip()
        {
            Open();
            try
            {
                G.Do(() => EventMGR.Subscribe<TipEvent>(this));
                Assert.True(G.Tap(Gift + "/btn_Buy"));
                Assert.True(G.RunUntil(() => gifts.Exists(e => e.Type == BeginnerGiftEventType.PurchaseFailed)));
                var failed = gifts.Find(e => e.Type == BeginnerGiftEventType.PurchaseFailed);
                // The failed event still names store 1001 and a non-empty order, so an order was
                // created before the purchase ended unpaid.
                Assert.Equal(1001, failed.GiftStoreID);
                Assert.NotEmpty(failed.OrderID);
                Assert.Equal(new[] { G.Do(() => Loc("162")) }, tips);
                // The non-empty check keeps an empty localized 162 from trivially matching an
                // empty tip.
                Assert.NotEmpty(tips[0]);
            }
            finally { Close(); }
        }

        [Fact]
        public void F3_AGiftsItemDetailShowsItsFrameAndIcon_IgnoresUnknown_DropsStaleIcon()
        {
            var t = Open();
            var d = G.Do(() => t.Find("ItemDetail"));
            string Icon() => G.Do(() => SpriteOf(d, "img_DetailFrame/img_DetailIcon"));
            try
            {
                // Tapping the gift's background opens the item detail for that gift's item.
                Assert.True(G.Tap(Gift + "/img_BG"));
                G.Run(0.1f);
                Assert.Equal((Loc("8183"), Loc("825"), Loc("10001"), Loc("10101"), "item_frame_blue"), G.Do(() => (Text(Screen + "/ItemDetail/txt_DetailTitle"),
                    Text(Screen + "/ItemDetail/txt_DetailCloseHint"), Text(Screen + "/ItemDetail/txt_DetailName"), Text(Screen + "/ItemDetail/txt_DetailTip"), SpriteOf(d, "img_DetailFrame"))));
                Assert.NotEmpty(Loc("10001"));
                G.Do(() =>
                {
                    ItemTable.Inst.SaveData(Items);
                    BeginnerGiftEvent.TriggerItemDetail("no such item");
                    // An unknown item name leaves the detail unchanged: the name is still the
                    // localized 10001.
                    Assert.Equal(Loc("10001"), Text(Screen + "/ItemDetail/txt_DetailName"));
                    BeginnerGiftEvent.TriggerItemDetail("碎片");
                    // The frame changes at once, while the icon is only checked after the 0.1 s
                    // run below.
                    Assert.Equal("item_frame_purple", SpriteOf(d, "img_DetailFrame"));
                });
                G.Run(0.1f);
                Assert.Equal("icon_item_gold", Icon());
                G.Do(() =>
                {
                    // The skill icon loads later: a close before it lands drops it.
                    BeginnerGiftEvent.TriggerItemDetail("技能卡");
                    Assert.Equal("item_frame_gold", SpriteOf(d, "img_DetailFrame"));
                    // The previous gold icon is cleared straight away, so a stale icon never shows
                    // under the new frame.
                    Assert.Null(SpriteOf(d, "img_DetailFrame/img_DetailIcon"));
                    EngineHost.Tap(Screen + "/ItemDetail/btn_DetailClose");
                    // Closing and then reactivating in the same frame leaves the detail visible,
                    // so the check below can tell whether the late load still set the icon.
                    d.gameObject.SetActive(true);
                });
                G.Run(0.1f);
                Assert.Null(Icon());
                G.Do(() => BeginnerGiftEvent.TriggerItemDetail("技能卡"));
                Assert.Equal("icon_item_skill_card", Icon());
                Assert.True(G.Tap(Screen + "/ItemDetail/btn_DetailClose"));
                // A tap on close deactivates the detail object itself.
                Assert.False(G.Do(() => d.gameObject.activeSelf));
            }
            finally { Close(); }
        }

        [Fact]
        public void F4_DetailSparkleMovesWithTimeAndPausesWhenHidden()
        {
            var t = Open();
            var detail = G.Do(() => t.Find("ItemDetail"));
            try
            {
                Assert.True(G.Tap(Gift + "/img_BG"));
                var stars = G.Do(() => detail.Find("StarField"));
                // The detail builds 9 stars and 14 twinkle children when it opens.
                Assert.Equal((9, 14), G.Do(() => (stars.childCount, detail.Find("img_DetailFrame/fx_Twinkle").childCount)));
                Vector2 Pos() => G.Do(() => ((RectTransform)stars.GetChild(3)).anchoredPosition);
                G.Run(0.1f);
                var a = Pos();
                G.Run(0.5f);
                // Star 3 moves over half a second while the detail is visible.
                Assert.NotEqual(a, Pos());
                // Alpha 0 hides the detail while leaving it active, which is the case the pause
                // must detect.
                G.Do(() => detail.GetComponent<CanvasGroup>().alpha = 0f);
                G.Run(0.1f);
                var c = Pos();
                G.Run(0.5f);
                Assert.Equal(c, Pos());
            }
            finally
            {
                // Alpha is restored in finally because the detail is reused by later tests on this
                // screen.
                G.Do(() => detail.GetComponent<CanvasGroup>().alpha = 1f);
                Close();
            }
        }

        [Fact]
        public void F5_TabFadeFollowsScrollUpToItsHeight()
        {
            var t = Open();
            try
            {
                var scroll = G.Do(() => t.Find("LeftActor/TabScroll").GetComponent<ScrollRect>());
                var mask = G.Do(() => scroll.GetComponent<RectMask2D>());
                // At the top of the scroll, the bottom padding w is −56, the full softness height.
                Assert.Equal((new Vector2Int(0, 56), new Vector4(-96f, 0f, 0f, -56f)), G.Do(() => (mask.softness, mask.padding)));
                // The scroll is moved 20 units from the top of the 500-unit range the test
                // assumes: 1 − 20/500 = 0.96.
                G.Do(() => scroll.verticalNormalizedPosition = 1f - 20f / 500f);
                // The padding follows the scroll: −56 + 20 = −36.
                Assert.Equal(-36f, G.Do(() => mask.padding.w), 2);
                G.Do(() => scroll.verticalNormalizedPosition = 0f);
                // At the bottom the padding is clamped at 0 instead of growing with the distance
                // scrolled.
                Assert.Equal(0f, G.Do(() => mask.padding.w));
            }
            finally { Close(); }
        }

        [Fact]
        public void F6_AnnouncementEventCarriesItsListOrNull()
        {
            var list = new List<AnnouncementInfo> { new AnnouncementInfo { ID = 1, Title = "Maintenance" } };
            G.Do(() =>
            {
                EventMGR.Subscribe<AnnouncementEvent>(this);
                AnnouncementEvent.Trigger(AnnouncementEventType.UpdateList, list);
                AnnouncementEvent.Trigger(AnnouncementEventType.Show);
                EventMGR.UnSubscribe<AnnouncementEvent>(this);
            });
            Assert.Same(list, notes[0].AnnouncementList);
            // An event triggered without a list carries null, not the earlier list.
            Assert.Equal((AnnouncementEventType.Show, (object)null), (notes[1].Type, (object)notes[1].AnnouncementList));
        }
    }
}
