/*
 * Drives the running game through the shared GameFixture to check the wardrobe's skin try-out, the
 * achievement skin and texture lists, and the portrait bottom fade. Both try-out tests begin with
 * OpenWardrobe, which seeds the server spec and the client tables, opens the wardrobe and selects
 * its third skin. They end with Close in a finally block, so later tests in the Game collection do
 * not start on the match screen or with trial flags set. TipEvents reach tips only between the
 * subscribe in OpenWardrobe and the unsubscribe in Close. Show instantiates a list prefab, feeds
 * it items and reads back its visible rows, and the fade test builds its own viewport and image.
 */
using System.Collections.Generic;
using System.Linq;
using Lobby;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Utility;
using Utility.Event;
using Xunit;

namespace ProgramTests
{
    /// <summary>Skin try-out (E5), achievement outfit and texture lists (E7, E8), portrait bottom fade (E9).</summary>
    [Collection("Game")]
    public class LobbyCollectionTests : IEventListener<TipEvent>
    {
        /// <summary>
        /// The one character id used throughout; it matches the CHARACTERS_ID seeded into the
        /// server spec and the client character table.
        /// </summary>
        const int Char = 100001;
        readonly GameFixture G;
        /// <summary>
        /// xUnit builds a new test-class instance for each test, so this list starts empty in every
        /// test and collects that test's tips.
        /// </summary>
        readonly List<string> tips = new List<string>();
        public LobbyCollectionTests(GameFixture g) => G = g;
        void IEventListener<TipEvent>.OnEventTrigger(TipEvent e) => tips.Add(e.Content);

        static bool Active(string path) => EngineHost.Find(path) != null;

        /// <summary>Guest with character 100001 (skins 1001 equipped, 1002, 1003), its using deck from remark|characterget; wardrobe open.</summary>
        void OpenWardrobe(params int[] deck)
        {
            // The server spec is set before any login, so a login made below and the client
            // character table both see skins 1001, 1002 and 1003.
            GameServer.Spec["Character"] = JArray.Parse("[{\"CHARACTERS_ID\":100001,\"CHARACTERS_SKINS\":[1001,1002,1003]}]");
            // Logs in only when the socket is closed, so tests that share the fixture reuse one
            // open session.
            if (!G.Do(() => WebSocketService.Inst.IsOpen)) G.LoginAsGuest();
            // The server-side lobby records the character as owned and wearing 1001; the refusal
            // test removes this entry so that the server rejects the try-out.
            G.Lobby.Characters[Char] = 1001;
            G.Do(() =>
            {
                CharacterTable.Inst.SaveData(GameServer.Spec["Character"].ToString());
                SkinTable.Inst.SaveData("[{\"SKIN_ID\":1003,\"SKIN_LANGUAGE_ID\":\"8402\"}]");
                CacheData.Inst.CharacterListInfo = new CharacterListInfo { Characters = { new CharacterDataInfo { CharacterID = Char, SkinID = 1001 } } };
                // The try-out deck is the SkillList of the entry marked isUsing, so OpenWardrobe()
                // with no arguments yields a deck with no cards.
                RemarkCharacterGetComment.Last = JObject.FromObject(new { CharacterID = Char, SkillDatas = new[] { new { isUsing = true, SkillList = deck } } });
                // Cleared so that the wait below succeeds only once the wardrobe has loaded a
                // fresh skin list.
                CacheData.Inst.SkinListInfo = null;
                LobbyCharacterEvent.Trigger(LobbyCharacterEventType.SetCharacterSkin, characterID: Char, characterSkin: 1001);
                LobbyCharacterEvent.Trigger(LobbyCharacterEventType.ShowSkinSet);
                EventMGR.Subscribe<TipEvent>(this);
            });
            Assert.True(G.RunUntil(() => CacheData.Inst.SkinListInfo != null));
            // A short extra run lets the wardrobe content lay out before its cell is tapped.
            G.Run(0.8f);
            // skin_2 is the third entry, skin 1003, the only skin given a SKIN_LANGUAGE_ID; E5
            // expects both its id and its label.
            G.Tap("CanvasSetSkin/Swtich/WardrobeScrollView/Viewport/Content/skin_2");
        }

        /// <summary>
        /// Resets what a try-out can leave behind: the subscription, the match screen, the game
        /// room, the skin screen and the trial fields of CacheData.
        /// </summary>
        void Close() => G.Do(() =>
        {
            EventMGR.UnSubscribe<TipEvent>(this);
            FightMatchCharacterEvent.Trigger(FightMatchCharacterEventType.CloseFightMatchCharacter);
            QUAMEDOR.GameRequestEvent.Trigger(QUAMEDOR.GameRequestEventType.Quit);
            BackEvent.Trigger(BackEventType.CloseCharacterSkin);
            CacheData.Inst.IsEnterSkinTryFight = false;
            CacheData.Inst.TrialSkinID = 0;
        });

        [Fact]
        public void E5_TryOutOpensTheMatchScreenWithTheTrialSkinAndDeck()
        {
            OpenWardrobe(11, 12, 13);
            try
            {
                G.Tap("CanvasSetSkin/Swtich/btn_TryOut");
                // the server opens the try-out room: matching ends on the match screen
                Assert.True(G.RunUntil(() => Active("CanvasFightMatchCharacter/txt_Deck") && !Active("CanvasFightMatchCharacter/img_Loading")));
                var room = RoomPVEComment.Last;
                // Formatting.None serializes the deck compactly, so the text matches "[11,12,13]"
                // exactly.
                Assert.Equal((2, 1003, "[11,12,13]"), ((int)room["MatchType"], (int)room["SkinID"], room["SkillList"].ToString(Newtonsoft.Json.Formatting.None)));
                // The deck label shows the card count: three for cards 11, 12 and 13.
                Assert.Equal("3", G.Text("CanvasFightMatchCharacter/txt_Deck"));
                Assert.Equal(G.Do(() => Utility.Localization.LocalizationMGR.Inst.GetLocalizedString("8402")), G.Text("CanvasFightMatchCharacter/img_Character/txt_Skin"));
                Assert.Equal((1003, true, NowPosition.MatchFight), G.Do(() => (CacheData.Inst.TrialSkinID, CacheData.Inst.IsEnterSkinTryFight, CacheData.Inst.GetNowPosition())));
            }
            finally { Close(); }
        }

        [Fact]
        public void E5_TryOutRefusedWithoutADeckOrByTheServer()
        {
            OpenWardrobe();
            try
            {
                // no deck: the minimum-cards tip, no match screen (past the repeat-tap guard of an earlier try-out)
                G.Run(5.1f);
                G.Tap("CanvasSetSkin/Swtich/btn_TryOut");
                // Localized string 4 is the tip that an empty deck raises.
                Assert.Contains(G.Do(() => Utility.Localization.LocalizationMGR.Inst.GetLocalizedString("4")), tips);
                Assert.False(G.Do(() => Active("CanvasFightMatchCharacter/txt_Deck")));

                // the server refuses a character the account does not own: tip, the match screen closes, the try-out ends
                G.Do(() => RemarkCharacterGetComment.Last = JObject.FromObject(new { CharacterID = Char, SkillDatas = new[] { new { isUsing = true, SkillList = new[] { 11 } } } }));
                G.Lobby.Characters.Remove(Char);
                G.Run(1.1f);
                G.Tap("CanvasSetSkin/Swtich/btn_TryOut");
                Assert.True(G.RunUntil(() => tips.Contains("character not owned")));
                // A short run after the tip lets the match screen finish closing before it is
                // checked.
                G.Run(0.1f);
                Assert.False(G.Do(() => Active("CanvasFightMatchCharacter/txt_Deck")));
                Assert.False(CacheData.Inst.IsEnterSkinTryFight);
            }
            finally { Close(); }
        }

        /// <summary>A loop scroll's view of assets/Addressables, initialized and fed as its owner would; its rows as shown.</summary>
        string[] Show<T>(System.Action<T, List<AchieveItemInfo>> feed, params (string Name, int Count, int Goal)[] items) where T : Component
        {
            // The Addressables key is the component type's name, and WaitForCompletion loads the
            // asset synchronously.
            var view = G.Do(() => Object.Instantiate(Addressables.LoadAssetAsync<GameObject>(typeof(T).Name).WaitForCompletion()));
            try
            {
                G.Do(() =>
                {
                    feed(view.GetComponent<T>(), items.Select(i => new AchieveItemInfo { name = i.Name, currentQuantity = i.Count, achievedQuantity = i.Goal }).ToList());
                });
                // One short run lets the loop scroll build its cells from the fed list.
                G.Run(0.1f);
                return G.Do(() =>
                {
                    var content = view.transform.Find("Viewport/Content");
                    // Each active Content child becomes one string: a header gives its text, and a
                    // row joins the names of its active slots with commas, each with ? added while
                    // its lock image shows.
                    return Enumerable.Range(0, content.childCount).Select(content.GetChild).Where(c => c.gameObject.activeSelf)
                        .Select(c => c.name == "header" ? c.GetComponentInChildren<Text>().text
                            : string.Join(",", Enumerable.Range(0, c.childCount).Select(c.GetChild).Where(s => s.gameObject.activeSelf)
                                .Select(s => s.Find("txt_Name").GetComponent<Text>().text + (s.Find("img_Lock").gameObject.activeSelf ? "?" : ""))))
                        .ToArray();
                });
            }
            finally { G.Do(() => Object.Destroy(view)); }
        }

        [Fact]
        public void E7_E8_AchievementListsOwnedFirstInRowsOfTwoAndThree()
        {
            // owned (goal reached, goal > 0) first in input order; a goal of 0 stays locked; rows of two
            Assert.Equal(new[] { "Unlocked", "B,C", "E", "Locked", "A?,D?" }, Show<SkinAchieveLoopScrollInitialize>((l, d) => { l.Initialize(); l.SetListBank(d); },
                ("A", 0, 1), ("B", 1, 1), ("C", 3, 2), ("D", 5, 0), ("E", 2, 2)));
            // nothing owned: no owned header; rows of three
            Assert.Equal(new[] { "Locked", "x?,y?,z?", "w?" }, Show<TextureAchieveLoopScrollInitialize>((l, d) => { l.Initialize(); l.SetListBank(d); },
                ("x", 0, 1), ("y", 0, 1), ("z", 0, 1), ("w", 0, 1)));
        }

        [Fact]
        public void E9_PortraitFadesItsBottomInsideTheViewportBand()
        {
            var image = G.Do(() =>
            {
                var viewport = new GameObject("vp", typeof(RectTransform)).GetComponent<RectTransform>();
                // The 100 by 400 viewport is centred, so it spans y from -200 to 200, and the card
                // has the same size so the quad fills it.
                viewport.sizeDelta = new Vector2(100, 400);
                var card = new GameObject("card", typeof(RectTransform));
                card.transform.SetParent(viewport, false);
                ((RectTransform)card.transform).sizeDelta = new Vector2(100, 400);
                var img = card.AddComponent<Image>();
                card.AddComponent<SkinPortraitBottomFade>();
                return img;
            });
            // A short run lets the canvas build the image's mesh before its vertices are read.
            G.Run(0.05f);
            try
            {
                // viewport -200..200: the band is -200..-100; the quad is cut at -100, bottom transparent, above opaque
                var rows = G.Do(() => image.lastVertices.Select(v => ((int)v.position.y, (int)v.color.a)).ToArray());
                // Vertices come in pairs: the bottom edge at -200 is transparent, while the cut at
                // -100 and the top at 200 are opaque.
                Assert.Equal(new[] { (-200, 0), (-200, 0), (-100, 255), (-100, 255), (200, 255), (200, 255) }, rows);
                // moved above the band: left whole and opaque on the next rebuild
                G.Do(() => { ((RectTransform)image.transform).anchoredPosition = new Vector2(0, 300); image.SetVerticesDirty(); });
                G.Run(0.05f);
                // Left uncut, the quad has only four vertices, all opaque.
                Assert.Equal(new[] { 255, 255, 255, 255 }, G.Do(() => image.lastVertices.Select(v => (int)v.color.a).ToArray()));
            }
            finally { G.Do(() => Object.Destroy(image.transform.parent.gameObject)); }
        }
    }
}
