using System.Collections.Generic;
using Lobby;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Utility;
using Utility.Event;
using Utility.Localization;
using Xunit;

namespace ProgramTests
{
    [Collection("Game")]
    public class BeginnerGiftTests : IEventListener<BeginnerGiftEvent>, IEventListener<AnnouncementEvent>
    {
        readonly GameFixture G;
        readonly List<BeginnerGiftEvent> gifts = new List<BeginnerGiftEvent>();
        readonly List<AnnouncementEvent> notes = new List<AnnouncementEvent>();
        public BeginnerGiftTests(GameFixture g) => G = g;
        void IEventListener<BeginnerGiftEvent>.OnEventTrigger(BeginnerGiftEvent e) => gifts.Add(e);
        void IEventListener<AnnouncementEvent>.OnEventTrigger(AnnouncementEvent e) => notes.Add(e);

        const string Items = "[{\"Setting\":{\"ITEM_NAME\":\"金幣\",\"MESSAGE_ID\":\"9101\",\"TIP_ID\":9102,\"PRIZE_TYPE\":\"GoldCoin\",\"TARGET_ID\":\"0\",\"ICON\":\"icon_item_gold\"}},"
            + "{\"Setting\":{\"ITEM_NAME\":\"技能卡\",\"MESSAGE_ID\":\"9111\",\"TIP_ID\":9112,\"PRIZE_TYPE\":\"SkillCurrency\",\"TARGET_ID\":\"3\",\"RARITY\":\"SSR\",\"ICON\":\"icon_item_skill_card\"}},"
            + "{\"Setting\":{\"ITEM_NAME\":\"碎片\",\"MESSAGE_ID\":\"9111\",\"TIP_ID\":9112,\"PRIZE_TYPE\":\"Fragment\",\"TARGET_ID\":\"8\",\"RARITY\":\"SR\",\"ICON\":\"icon_item_gold\"}}]";

        GameObject Spawn(string key) => G.Do(() => Addressables.InstantiateAsync(key).WaitForCompletion());
        static string Loc(string key) => LocalizationMGR.Inst.GetLocalizedString(key);
        static string SpriteOf(Transform t, string path) => t.Find(path).GetComponent<Image>().sprite?.name;

        [Fact]
        public void F1_GiftEventResetsEveryFieldAndConstFormatsFallBack()
        {
            var products = JsonConvert.DeserializeObject<List<BeginnerGiftProductInfo>>("[{\"StoreID\":5,\"ItemPrice\":30,\"AndroidProductCode\":\"limited_time_pack_first\",\"EndTime\":1700000000000}]");
            G.Do(() =>
            {
                EventMGR.Subscribe<BeginnerGiftEvent>(this);
                BeginnerGiftEvent.Trigger(BeginnerGiftEventType.PurchaseSucceed, "ord-1", 5);
                BeginnerGiftEvent.Trigger(BeginnerGiftEventType.ProductList, products);
                BeginnerGiftEvent.Trigger(BeginnerGiftEventType.OpenCharacter, 1003);
                BeginnerGiftEvent.TriggerItemDetail("金幣");
                EventMGR.UnSubscribe<BeginnerGiftEvent>(this);
            });
            Assert.Equal(("ord-1", 5, (object)null), (gifts[0].OrderID, gifts[0].GiftStoreID, (object)gifts[0].Products));
            Assert.Same(products, gifts[1].Products);
            Assert.Equal(("", 0, ""), (gifts[1].OrderID, gifts[1].GiftStoreID, gifts[1].ItemName));
            Assert.Equal((1003, (object)null), (gifts[2].CharacterID, (object)gifts[2].Products));
            Assert.Equal((BeginnerGiftEventType.ShowItemDetail, "金幣", 0), (gifts[3].Type, gifts[3].ItemName, gifts[3].CharacterID));
            Assert.Equal("limited_time_pack_first", products[0].AndroidProductCode);
            G.Do(() =>
            {
                // No translation of 7175 / 7147: the formats fall back, by locale for the buy text.
                Assert.Equal(LocalizationMGR.IsCjkLocale ? "只要 {0}" : "Only {0}", BeginnerGiftConst.FirstRechargeBuyLocalizedTextFormat);
                Assert.Equal("NT$ 30", string.Format(BeginnerGiftConst.RealMoneyPriceFormat, 30));
                Assert.Equal(Loc("7173"), BeginnerGiftConst.TitleTextFirstRecharge);
                Assert.NotEmpty(BeginnerGiftConst.TitleTextFirstRecharge);
                Assert.True(BeginnerGiftSectionIndex.IsCharacterSection(2) && !BeginnerGiftSectionIndex.IsCharacterSection(1));
            });
        }

        [Fact]
        public void F2_TabColumnSwitchesLoadsLayersBouncesAndBuildsCharacterTabs()
        {
            var root = Spawn("BeginnerGiftLeftActor");
            var actor = root.GetComponent<BeginnerGiftLeftActor>();
            var selected = new List<int>();
            G.Do(() =>
            {
                actor.Initialize();
                actor.OnTabSelected = selected.Add;
                actor.SetCharacterTabs(new List<BeginnerGiftCharacterSection>
                {
                    new BeginnerGiftCharacterSection { SectionIndex = 2, CharacterId = 1002 },
                    new BeginnerGiftCharacterSection { SectionIndex = 3, CharacterId = 2005 },
                }, id => "C" + id);
                actor.SwitchTab(3);
                actor.SwitchTab(0);
            });
            G.Run(0.1f);
            var content = root.transform.Find("TabScroll/TabContent");
            G.Do(() =>
            {
                var first = root.transform.Find("SwitchLayout/Layout/btn_FirstRecharge/img_FirstRecharge") as RectTransform;
                Assert.Equal("limited_time_pack_first_on_base", SpriteOf(first, "img_TabBase"));
                Assert.Equal(new Vector2(-34f, 29f), first.Find("img_TabBase").GetComponent<RectTransform>().anchoredPosition);
                Assert.Equal(new Vector2(12f, 0f), first.anchoredPosition);
                Assert.True(first.Find("img_TabLight").gameObject.activeSelf);
                Assert.Equal("limited_time_pack_first_off_icon", SpriteOf(content, "btn_Featured/img_Featured/img_TabIcon"));
                Assert.Equal(new[] { "btn_Character", "btn_Character(Clone)", "btn_Character(Clone)" }, new[] { content.GetChild(1).name, content.GetChild(2).name, content.GetChild(3).name });
                Assert.False(content.GetChild(1).gameObject.activeSelf);
                var tab2 = content.GetChild(3);
                Assert.Equal("C2005", tab2.Find("img_Character/txt_CharacterTitle").GetComponent<Text>().text);
                // The late "on" load of 005 (SwitchTab(3)) must not win over the later "off".
                Assert.Equal("limited_time_pack_005_off_base", SpriteOf(tab2, "img_Character/img_TabBase"));
                ColorUtility.TryParseHtmlString("#72380D", out var brown);
                Assert.Equal(brown, content.GetChild(2).Find("img_Character/txt_CharacterTitle").GetComponent<BoxOutline>().effectColor);
                Assert.Equal(Loc("7173"), root.transform.Find("txt_FirstRechargeTitle").GetComponent<Text>().text);
            });
            var tabPath = root.name + "/TabScroll/TabContent/btn_Character(Clone)";
            G.Do(() => actor.SwitchTab(2));
            Assert.True(G.Tap(tabPath));
            G.Run(0.1f);
            var img = G.Do(() => content.GetChild(2).Find("img_Character") as RectTransform);
            Assert.Equal(new[] { 2 }, selected);
            Assert.True(G.Do(() => img.anchoredPosition.x) > 12f + 5f);
            G.Run(0.4f);
            Assert.Equal(12f, G.Do(() => img.anchoredPosition.x), 2);
            G.Do(() =>
            {
                actor.UpdateTabVisibility(false, true);
                Assert.False(root.transform.Find("SwitchLayout/Layout/btn_FirstRecharge").gameObject.activeSelf);
                actor.SetCharacterTabs(null, null);
            });
            G.Run(0.05f);
            Assert.Equal(2, G.Do(() => content.childCount));
            G.Do(() => Object.Destroy(root));
        }

        [Fact]
        public void F3_ItemDetailShowsKnownItemFrameAndIcon_IgnoresUnknown_DropsStaleIcon()
        {
            G.Do(() => ItemTable.Inst.SaveData(Items));
            var root = Spawn("Lobbyitem_detail");
            var detail = root.GetComponent<BeginnerGiftItemDetail>();
            var t = root.transform;
            G.Do(() =>
            {
                detail.Initialize();
                Assert.False(root.activeSelf);
                detail.Show("金幣");
                Assert.True(root.activeSelf);
                Assert.Equal((Loc("8183"), Loc("825"), Loc("9101"), Loc("9102")), (Text(t, "txt_DetailTitle"), Text(t, "txt_DetailCloseHint"), Text(t, "txt_DetailName"), Text(t, "txt_DetailTip")));
                Assert.NotEmpty(Loc("9101"));
                Assert.Equal("item_frame_blue", SpriteOf(t, "img_DetailFrame"));
                detail.Show("no such item");
                Assert.Equal(Loc("9101"), Text(t, "txt_DetailName"));
                detail.Show("碎片");
                Assert.Equal("item_frame_purple", SpriteOf(t, "img_DetailFrame"));
            });
            G.Run(0.1f);
            Assert.Equal("icon_item_gold", G.Do(() => SpriteOf(t, "img_DetailFrame/img_DetailIcon")));
            G.Do(() =>
            {
                // The skill icon loads later: a Hide before it lands drops it.
                detail.Show("技能卡");
                Assert.Equal("item_frame_gold", SpriteOf(t, "img_DetailFrame"));
                Assert.Null(SpriteOf(t, "img_DetailFrame/img_DetailIcon"));
                detail.Hide();
                root.SetActive(true);
            });
            G.Run(0.1f);
            Assert.Null(G.Do(() => SpriteOf(t, "img_DetailFrame/img_DetailIcon")));
            G.Do(() => detail.Show("技能卡"));
            Assert.Equal("icon_item_skill_card", G.Do(() => SpriteOf(t, "img_DetailFrame/img_DetailIcon")));
            Assert.True(G.Tap(root.name + "/btn_DetailClose"));
            Assert.False(G.Do(() => root.activeSelf));
            G.Do(() => Object.Destroy(root));
        }

        static string Text(Transform t, string path) => t.Find(path).GetComponent<Text>().text;

        [Fact]
        public void F4_SparkleBuildsItsChildrenMovesWithTimeAndPausesWhenHidden()
        {
            var root = Spawn("Lobbyitem_detail");
            var stars = root.transform.Find("StarField");
            Assert.Equal((9, 14), G.Do(() => (stars.childCount, root.transform.Find("img_DetailFrame/fx_Twinkle").childCount)));
            Vector2 Pos() => G.Do(() => ((RectTransform)stars.GetChild(3)).anchoredPosition);
            G.Run(0.1f);
            var a = Pos();
            G.Run(0.5f);
            var b = Pos();
            Assert.NotEqual(a, b);
            G.Do(() => root.GetComponent<CanvasGroup>().alpha = 0f);
            G.Run(0.1f);
            var c = Pos();
            G.Run(0.5f);
            Assert.Equal(c, Pos());
            G.Do(() => Object.Destroy(root));
        }

        [Fact]
        public void F5_TabFadeFollowsScrollUpToItsHeight()
        {
            var root = Spawn("BeginnerGiftLeftActor");
            var scroll = G.Do(() => root.transform.Find("TabScroll").GetComponent<ScrollRect>());
            var mask = G.Do(() => scroll.GetComponent<RectMask2D>());
            G.Run(0.05f);
            Assert.Equal((new Vector2Int(0, 56), new Vector4(-96f, 0f, 0f, -56f)), G.Do(() => (mask.softness, mask.padding)));
            G.Do(() => scroll.verticalNormalizedPosition = 1f - 20f / 500f);
            Assert.Equal(-36f, G.Do(() => mask.padding.w), 2);
            G.Do(() => scroll.verticalNormalizedPosition = 0f);
            Assert.Equal(0f, G.Do(() => mask.padding.w));
            G.Do(() => Object.Destroy(root));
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
            Assert.Equal((AnnouncementEventType.Show, (object)null), (notes[1].Type, (object)notes[1].AnnouncementList));
        }
    }
}
