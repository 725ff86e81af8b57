/*
 * Drives the lobby's wardrobe, rename and title screens end to end through a shared GameFixture:
 * engine calls go through its Do, Run lets time pass, and RunUntil waits for a condition and
 * reports whether it held. GameServer holds the fake server's data, which the client reads back.
 * Login seeds one character with three skins and one store row for skin 1002, then overwrites the
 * client tables and caches to match. OpenWardrobe is meant to follow it and waits for the skin and
 * ticket sync. The E4 and E12 tests call the resolver and a store facade directly, with no
 * screens.
 */
using System.Collections.Generic;
using System.Linq;
using Lobby;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.Event;
using Utility.Singleton;
using Xunit;

namespace ProgramTests
{
    /// <summary>
    /// Sharing the xUnit collection named Game runs these tests one after another on the same
    /// GameFixture. State left by one test, such as an open socket, owned skins or an equipped
    /// title, is still there in the next, so Login resets what these tests read.
    /// </summary>
    [Collection("Game")]
    public class LobbyWardrobeTests : IEventListener<TipEvent>
    {
        /// <summary>
        /// The only character Login seeds into the server spec, the client tables and the caches;
        /// every wardrobe event and assertion uses this id.
        /// </summary>
        const int Char = 100001;
        readonly GameFixture G;
        /// <summary>
        /// Filled only while this instance is subscribed to TipEvent, which happens only around the
        /// final button tap in E3_E4.
        /// </summary>
        readonly List<string> tips = new List<string>();
        public LobbyWardrobeTests(GameFixture g) => G = g;
        void IEventListener<TipEvent>.OnEventTrigger(TipEvent e) => tips.Add(e.Content);

        static string L(string key) => Utility.Localization.LocalizationMGR.Inst.GetLocalizedString(key);
        static string F(string tw, string en) => FallbackText.Get("", tw, tw, en);
        static bool Active(string path) => EngineHost.Find(path) != null;
        /// <summary>
        /// Null when the button label is not found. The ?. guards only Find, so a found object
        /// without a Text component would throw.
        /// </summary>
        static string ActionText() => EngineHost.Find("CanvasSetSkin/Swtich/btn_SetSkin/txt_SetSkinitem")?.GetComponent<Text>().text;
        string Action() => G.Do(ActionText);
        /// <summary>The skin the lobby background shows on the character.</summary>
        static string Shown() => MonoSingleton<LobbyServiceLocator>.Inst.GetService<CanvasBackground>().transform.Find("Character/spineCharacter").GetComponent<Spine.Unity.SkeletonGraphic>().skeletonDataAsset?.name;
        /// <summary>
        /// Takes the active MessageBox components under CanvasMessageBox and skips the one whose
        /// object is named MessageBox. Of the rest it takes the last in hierarchy order. It returns
        /// null when no other box is open, which is what Assert.Null(Box()) relies on.
        /// </summary>
        static MessageBox OpenBox() => EngineHost.Find("CanvasMessageBox")?.GetComponentsInChildren<MessageBox>(false).LastOrDefault(b => b.name != "MessageBox");
        static string BoxText() => OpenBox()?.transform.Find("txt_Content").GetComponent<Text>().text;
        string Box() => G.Do(BoxText);
        /// <summary>
        /// Calls the button's ClickEvent handler directly with a null event instead of going
        /// through G.Tap. It throws if no box is open.
        /// </summary>
        void TapBox(string button) => G.Do(() => OpenBox().transform.Find(button).GetComponent<Utility.UI.ClickEvent>().OnPointerClick(null));

        /// <summary>Account with character 100001 (skins 1001 default, 1002 buyable for 300, 1003 no route); socket open.
        /// Without tickets a new account, with the tickets and titles its data gives it.</summary>
        void Login(long? tickets = null)
        {
            // A fresh login's pushes (character list, self info) land before the state below is set.
            if (tickets == null || !G.Do(() => MonoSingleton<WebSocketService>.Inst.IsOpen)) G.LoginAsGuest();
            // The spec is replaced after the login so that only character 100001, with skins 1001
            // to 1003, exists in this test, whatever an earlier test stored.
            GameServer.Spec["Character"] = JArray.Parse("[{\"CHARACTERS_ID\":100001,\"CHARACTERS_SKINS\":[1001,1002,1003]}]");
            var lobby = G.Lobby;
            // With no tickets given, the lobby keeps the account's own count. Otherwise the given
            // count is set. For example, Login(100) leaves fewer tickets than the 300 that skin
            // 1002 costs.
            lobby.SkinTickets = tickets ?? lobby.SkinTickets;
            // Clearing owned skins and equipping 1001 makes 1002 locked again even after E1 has
            // bought and equipped it.
            lobby.Skins.Clear();
            lobby.Characters[Char] = 1001;
            // Server row 12 sells 1002 for 300 tickets, matching the client StoreTable row below.
            // In E1, 500 − 300 leaves the 200 that is asserted.
            GameServer.SkinStore[12] = (1002, 300);
            // The client tables and caches are overwritten inside Do so the screens read the same
            // data as the spec. Skin 1003 gets no store row, which is why it has no acquire route
            // in E3_E4.
            G.Do(() =>
            {
                CharacterTable.Inst.SaveData(GameServer.Spec["Character"].ToString());
                // Skin 1002 gets source tip 8608, which E1 checks; 1001 and 1003 share 8607, which
                // E3_E4 checks on skin_2.
                SkinTable.Inst.SaveData("[{\"SKIN_ID\":1001,\"SOURCE_TIP_ID\":8607},{\"SKIN_ID\":1002,\"SOURCE_TIP_ID\":8608},{\"SKIN_ID\":1003,\"SOURCE_TIP_ID\":8607}]");
                StoreTable.Inst.SaveData("[{\"STORE_ID\":12,\"INTERFACE\":\"皮膚介面\",\"TARGET_ID\":1002,\"PRICE_UNIT\":\"時裝卷\",\"ITEM_PRICE\":300,\"ON_SALE\":1}]");
                // The Guest nickname is what E10 expects prefilled in the rename field and offers
                // again as a new name.
                CacheData.Inst.SelfInfo = new SelfInfo { NickName = "Guest" };
                CacheData.Inst.CharacterListInfo = new CharacterListInfo { Characters = { new CharacterDataInfo { CharacterID = Char, SkinID = 1001 } } };
            });
        }

        void OpenWardrobe(bool waitSync = true)
        {
            G.Do(() =>
            {
                // The ticket count of -1 and the null skin list act as markers. The wait below
                // passes only once the fresh sync replies have replaced both.
                ItemTool.Inst.SetItem("SkinTicket", "0", -1);
                CacheData.Inst.SkinListInfo = null;
                // Setting skin 1001 before showing the skin set opens the wardrobe from the
                // equipped skin rather than a skin an earlier test left previewed.
                LobbyCharacterEvent.Trigger(LobbyCharacterEventType.SetCharacterSkin, characterID: Char, characterSkin: 1001);
                LobbyCharacterEvent.Trigger(LobbyCharacterEventType.ShowSkinSet);
            });
            // With waitSync false, the caller does this wait itself, as E1 does so that it can tap
            // before the replies arrive.
            if (waitSync) Assert.True(G.RunUntil(() => CacheData.Inst.SkinListInfo != null && ItemTool.Inst.GetItem("SkinTicket", "0") >= 0));
            if (waitSync) G.Run(0.8f);
        }

        void Close()
        {
            // Closing goes through the back event rather than a button, and the short run lets the
            // panel hide before callers check it.
            G.Do(() => BackEvent.Trigger(BackEventType.CloseCharacterSkin));
            G.Run(0.1f);
        }

        [Fact]
        public void E1_E2_E3_OpenPreviewBuyWithTicketsThenEquip()
        {
            // a new account: its tickets come from the server's account data
            Login();
            // Opening without waiting leaves the skin list and ticket count unset for the taps
            // that follow.
            OpenWardrobe(false);
            // a tap before the skin and ticket sync replies is swallowed
            G.Tap("CanvasSetSkin/Swtich/WardrobeScrollView/Viewport/Content/skin_1");
            G.Tap("CanvasSetSkin/Swtich/btn_SetSkin");
            // No purchase box opens, because the action tap came before the data it would price.
            Assert.Null(Box());
            Assert.True(G.RunUntil(() => CacheData.Inst.SkinListInfo != null && ItemTool.Inst.GetItem("SkinTicket", "0") >= 0));
            G.Run(0.8f);
            // The 500 tickets come from the new account's server data, because Login() set no
            // count.
            Assert.Equal(500, ItemTool.Inst.GetItem("SkinTicket", "0"));
            // the tapped skin is previewed on the character
            Assert.True(G.RunUntil(() => Shown() == "1002_FullBody"));
            // skin_0 and skin_1 follow the character's skin list, so they are 1001 (equipped) and
            // 1002 (locked).
            Assert.True(G.Do(() => Active("CanvasSetSkin/Swtich/WardrobeScrollView/Viewport/Content/skin_0/img_EquippedMark")));
            Assert.True(G.Do(() => Active("CanvasSetSkin/Swtich/WardrobeScrollView/Viewport/Content/skin_1/img_LockMark")));
            // A locked skin with a ticket offer shows its price, 300, on the action button, along
            // with the ticket icon.
            Assert.Equal("300", Action());
            Assert.True(G.Do(() => Active("CanvasSetSkin/Swtich/btn_SetSkin/img_BuyTicketIcon")));
            Assert.Equal(G.Do(() => SkinSourceText.SourceTip(8608)), G.Text("CanvasSetSkin/Swtich/img_SourceBox/txt_Source"));

            G.Tap("CanvasSetSkin/Swtich/btn_SetSkin");
            G.Run(0.1f);
            // The box quotes the current count of 500, and the not-enough text (key 727) is absent
            // because 500 covers 300.
            Assert.True(Box()?.Contains("500") == true, Box());
            Assert.DoesNotContain(G.Do(() => L("727")), Box());
            // The confirm and cancel labels are the texts of keys 71 and 14.
            Assert.Equal(G.Do(() => (L("71"), L("14"))), G.Do(() => (OpenBox().transform.Find("btn_Confirm/txt_Confirm").GetComponent<Text>().text, OpenBox().transform.Find("btn_Cancel/txt_Cancel").GetComponent<Text>().text)));
            TapBox("btn_Confirm");
            // Waits until the lobby owns 1002 and the action button has switched to its equip
            // label.
            Assert.True(G.RunUntil(() => G.Lobby.Skins.Contains(1002) && ActionText() == F("裝備", "Equip")));
            Assert.Equal(200, ItemTool.Inst.GetItem("SkinTicket", "0"));
            Assert.False(G.Do(() => Active("CanvasSetSkin/Swtich/WardrobeScrollView/Viewport/Content/skin_1/img_LockMark")));

            G.Tap("CanvasSetSkin/Swtich/btn_SetSkin");
            // The second tap on the now-owned skin equips it. The wait needs both the cached
            // character skin and the equipped label.
            Assert.True(G.RunUntil(() => CacheData.Inst.CharacterListInfo.Characters[0].SkinID == 1002 && ActionText() == F("已裝備", "Equipped")));
            Assert.Equal(1002, G.Lobby.Characters[Char]);
            Assert.True(G.Do(() => Active("CanvasSetSkin/Swtich/WardrobeScrollView/Viewport/Content/skin_1/img_EquippedMark")));
            Close();
            Assert.False(G.Do(() => Active("CanvasSetSkin/Swtich")));
        }

        [Fact]
        public void E3_E4_NotEnoughTicketsAndUnownedSourceBox()
        {
            // The socket from an earlier login is reused, with 100 tickets, which is below the 300
            // price.
            Login(100);
            OpenWardrobe();
            G.Tap("CanvasSetSkin/Swtich/WardrobeScrollView/Viewport/Content/skin_1");
            G.Tap("CanvasSetSkin/Swtich/btn_SetSkin");
            G.Run(0.1f);
            Assert.True(Box()?.Contains(G.Do(() => L("727"))) == true, Box());
            // With too few tickets, the box shows key 727 and keeps its confirm button disabled.
            Assert.False(G.Do(() => OpenBox().transform.Find("btn_Confirm").GetComponent<Button>().interactable));
            // the server would now sell it: only a buy sent on cancel could own it, which the next skin list shows
            G.Lobby.SkinTickets = 500;
            TapBox("btn_Cancel");
            // The cached list is nulled before the request so that the wait sees only the new
            // reply. Without 1002 in it, cancel sent no buy.
            G.Do(() => { CacheData.Inst.SkinListInfo = null; ClientSend.Inst.GetCharacterSkin(null, "test"); });
            Assert.True(G.RunUntil(() => CacheData.Inst.SkinListInfo != null));
            Assert.DoesNotContain(1002, CacheData.Inst.SkinListInfo.Skins);
            Assert.Null(Box());

            // no acquire route: dimmed button, source box with its tip; tapping shows the tip
            G.Tap("CanvasSetSkin/Swtich/WardrobeScrollView/Viewport/Content/skin_2");
            // skin_2 is 1003, which has no store row, so the source box shows its tip 8607.
            Assert.Equal(G.Do(() => L("8607")), G.Text("CanvasSetSkin/Swtich/img_SourceBox/txt_Source"));
            // The action button is dimmed to half alpha when no route exists.
            Assert.Equal(0.5f, G.Do(() => EngineHost.Find("CanvasSetSkin/Swtich/btn_SetSkin").GetComponent<CanvasGroup>().alpha));
            // The subscription and the finally block keep this instance from receiving tips after
            // the test ends and close the wardrobe even if the assertion fails.
            G.Do(() => EventMGR.Subscribe<TipEvent>(this));
            try
            {
                G.Tap("CanvasSetSkin/Swtich/btn_SetSkin");
                Assert.Contains(G.Do(() => L("8607")), tips);
            }
            finally
            {
                G.Do(() => EventMGR.UnSubscribe<TipEvent>(this));
                Close();
            }
            // leaving the wardrobe puts the equipped skin back on the character
            Assert.True(G.RunUntil(() => Shown() == "1001_FullBody"));
        }

        /// <summary>
        /// The defaults make an on-sale, ticket-priced big-skin row. The E4 assertions vary the
        /// price, the unit or the on-sale flag.
        /// </summary>
        static StoreClass Row(int id, int price, string unit = "時裝卷", int onSale = 1) =>
            new StoreClass { STORE_ID = id, ITEM_PRICE = price, PRICE_UNIT = unit, ON_SALE = onSale, ITEM_TARGET = StoreItemTarget.Skin_Big };

        [Fact]
        public void E4_AcquireResolutionOrderAndOffers()
        {
            // A shop row and a club row that would qualify if the buy check did not come first.
            var shop = Row(1, 0);
            var club = new StoreClass { STORE_ID = 2, PRICE_UNIT = "社團競速獎章", ITEM_TYPE = "競速獎章買資源" };
            // A ticket-priced row gives Buy even though shop and club offers are present. Changing
            // its unit in the next line stops it counting as a buy, and Shop wins instead.
            Assert.Equal(SkinAcquireType.Buy, SkinAcquireResolver.Decide(new[] { Row(9, 300) }, shop, club, "Pass", 5, 0).Type);
            Assert.Equal(SkinAcquireType.Shop, SkinAcquireResolver.Decide(new[] { Row(9, 300, "鑽石") }, shop, club, "Pass", 5, 0).Type);
            // With no buy or shop offer, the club row decides, and the result opens the club shop
            // on its Race tab.
            var c = SkinAcquireResolver.Decide(null, null, club, "Pass", 5, 0);
            Assert.Equal((SkinAcquireType.ClubShop, SocietiesShopTab.Race), (c.Type, c.ClubShopTab));
            // The navigation string comes back trimmed.
            Assert.Equal("Pass", SkinAcquireResolver.Decide(null, null, null, " Pass ", 5, 0).Navigation);
            // A blank or null navigation with nothing else gives None, and the tip id passed in,
            // 5, is carried through as SourceTipId.
            Assert.Equal((SkinAcquireType.None, 5), (SkinAcquireResolver.Decide(null, null, null, " ", 5, 0).Type, SkinAcquireResolver.Decide(null, null, null, null, 5, 0).SourceTipId));
            // lowest price, then lowest id; off-sale and expired rows never count
            Assert.Equal(5, SkinAcquireResolver.PickBuyOffer(new[] { Row(12, 300), Row(5, 300), Row(3, 200, onSale: 0), Row(4, 100) }.Where(r => r.STORE_ID != 4).Append(new StoreClass { STORE_ID = 2, ITEM_PRICE = 1, PRICE_UNIT = "時裝卷", ON_SALE = 1, END_TIME = 10 }), 20).STORE_ID);
            // a shop sale must be strictly cheaper than the buy price
            Assert.Null(SkinAcquireResolver.PickShopSaleOffer(new[] { Row(7, 300) }, 300, 0, null));
            // Against a buy price of 300, row 7 at 300 is not cheaper and row 8 at 250 is, so row
            // 8 is picked.
            Assert.Equal(8, SkinAcquireResolver.PickShopSaleOffer(new[] { Row(7, 300), Row(8, 250) }, 300, 0, null).STORE_ID);
            // Against a buy price of 0, the 250 row is not cheaper, so nothing is picked.
            Assert.Null(SkinAcquireResolver.PickShopSaleOffer(new[] { Row(8, 250) }, 0, 0, null));
        }

        [Fact]
        public void E10_RenameRefusesEmptyBannedAndTakenNames()
        {
            // Reuses the open socket; the 0 tickets play no part in renaming.
            Login(0);
            G.Do(() => CanvasAcademyRename.Open());
            G.Run(0.2f);
            // The field starts with the cached nickname that Login set.
            Assert.Equal("Guest", G.Do(() => EngineHost.Find("Cav_AcademyRename/ScaledContentWrapper/input_NickName").GetComponent<InputField>().text));
            // Types a name, confirms, waits for the box text to match, then dismisses the box so
            // the next attempt starts with none open.
            void Try(string name, string box)
            {
                G.Do(() => EngineHost.Find("Cav_AcademyRename/ScaledContentWrapper/input_NickName").GetComponent<InputField>().text = name);
                G.Tap("Cav_AcademyRename/ScaledContentWrapper/btn_Confirm");
                // A three-character expectation is a localization key, such as 450, 452 or 453.
                // Longer ones, such as the server's refusal, are compared as they are.
                var expected = G.Do(() => box.Length == 3 ? L(box) : box);
                Assert.True(G.RunUntil(() => BoxText() == expected), $"{name}: {Box()}");
                TapBox("btn_Confirm");
                G.Run(0.1f);
            }
            Try("  ", "450");
            Try("gmHelper", "452");
            Try("Guest", "453");
            Try("Taken", "name taken");
            // None of the refused attempts changed the cached nickname.
            Assert.Equal("Guest", CacheData.Inst.SelfInfo.NickName);
            G.Do(() => EngineHost.Find("Cav_AcademyRename/ScaledContentWrapper/input_NickName").GetComponent<InputField>().text = "Mina");
            G.Tap("Cav_AcademyRename/ScaledContentWrapper/btn_Confirm");
            // A rename that is accepted updates the cache and closes the panel. The fake server's
            // lobby record is checked next.
            Assert.True(G.RunUntil(() => CacheData.Inst.SelfInfo.NickName == "Mina" && !Active("Cav_AcademyRename/ScaledContentWrapper")));
            Assert.Equal("Mina", G.Lobby.NickName);
        }

        [Fact]
        public void E11_TitleLibraryListsTheAccountsTitlesEquipsOneAndShowsItsBadge()
        {
            const string Rows = "Cav_AcademyTitle/ScaledContentWrapper/Scroll/Content";
            // Child 0 is skipped, and the names of children 1 to 3 give the row order.
            string[] Order() => G.Do(() => Enumerable.Range(1, 3).Select(i => EngineHost.Find(Rows).transform.GetChild(i).name).ToArray());
            // a new account owns titles 101 and 102 by its data; 103 is only in the item table
            Login();
            // Stays -1 unless the panel's callback reports an equipped id.
            var equipped = -1;
            G.Do(() => CanvasAcademyTitle.Open(id => equipped = id));
            Assert.True(G.RunUntil(() => Active("Cav_AcademyTitle/ScaledContentWrapper")));
            // With nothing equipped, the rows follow title id order, and the unowned 103 is still
            // listed.
            Assert.Equal(new[] { "101", "102", "103" }, Order());
            Assert.Equal(G.Do(() => AcademyText.TitleNotOwned), G.Text(Rows + "/103/txt_State"));
            G.Tap(Rows + "/102");
            G.Tap("Cav_AcademyTitle/ScaledContentWrapper/btn_Confirm");
            Assert.True(G.RunUntil(() => equipped == 102));
            Assert.Equal(102, G.Lobby.EquippedTitle);
            Assert.False(G.Do(() => Active("Cav_AcademyTitle/ScaledContentWrapper")));

            // a list reply that arrives after the panel was reopened is dropped: only the latest fills;
            // the equipped title comes first and its badge stands where its name is
            G.Do(() => { CanvasAcademyTitle.Open(null); CanvasAcademyTitle.Open(null); });
            Assert.True(G.RunUntil(() => Active(Rows + "/102/img_TitleBadge")));
            // The extra run gives a late reply time to land, so a refill by it would change the
            // order checked next.
            G.Run(0.3f);
            // The equipped 102 moves ahead of 101; the others keep id order.
            Assert.Equal(new[] { "102", "101", "103" }, Order());
            Assert.Equal(G.Do(() => AcademyText.TitleEquipped), G.Text(Rows + "/102/txt_State"));
            // The badge sprite name and text are derived from the title id (102), and the name
            // text is hidden.
            Assert.Equal(("system_title_frame_102", G.Do(() => L("Title_102")), false), G.Do(() => (EngineHost.Find(Rows + "/102/img_TitleBadge").GetComponent<Image>().sprite?.name,
                EngineHost.Find(Rows + "/102/img_TitleBadge/txt_TitleBadge").GetComponent<Text>().text, Active(Rows + "/102/txt_Name"))));
            G.Tap("Cav_AcademyTitle/ScaledContentWrapper/btn_Cancel");

            // another account has its own titles: none equipped
            Login();
            G.Do(() => CanvasAcademyTitle.Open(null));
            Assert.True(G.RunUntil(() => Active("Cav_AcademyTitle/ScaledContentWrapper")));
            Assert.Equal(new[] { "101", "102", "103" }, Order());
            G.Tap("Cav_AcademyTitle/ScaledContentWrapper/btn_Cancel");
        }

        [Fact]
        public void E12_CharacterInfoPurchaseIsUnpaid()
        {
            bool? paid = null;
            var facade = (object)null;
            G.Do(() =>
            {
                // The facade is reached through reflection by its full name, created with
                // non-public constructors allowed, then driven in this order: detect provider,
                // buy, dispose.
                var t = typeof(CanvasSetSkin).Assembly.GetType("Lobby.CharacterInfoStoreFacade");
                facade = System.Activator.CreateInstance(t, true);
                t.GetMethod("DetectProviderType").Invoke(facade, null);
                t.GetMethod("BuyProduct").Invoke(facade, new object[] { "pack_1", 7, "order-1", (System.Action<bool>)(ok => paid = ok) });
                t.GetMethod("Dispose").Invoke(facade, null);
            });
            // Assert.False fails on null as well, so the callback must have been called, with
            // false, by the time Do returned.
            Assert.False(paid);
        }
    }

}
