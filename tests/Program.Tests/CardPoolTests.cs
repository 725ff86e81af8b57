using System.Collections.Generic;
using System.Linq;
using GameNormal;
using UnityEngine;
using Utility;
using Utility.Singleton;
using Xunit;

namespace ProgramTests
{
    [Collection("Game")]
    public class CardPoolTests
    {
        readonly GameFixture G;
        public CardPoolTests(GameFixture g) => G = g;

        static List<CardInfo> Cards(params int[] posIDs)
        {
            var list = new List<CardInfo>(new CardInfo[16]);
            foreach (var p in posIDs) list[p] = new CardInfo { PosID = p, AttributesType = p % 3 };
            return list;
        }

        CanvasUserCardPool UserPool() => G.Do(() =>
        {
            var pool = MonoSingleton<GameNormalServiceLocator>.Inst.GetService<CanvasUserCardPool>();
            for (int i = 0; i < 16; i++) pool.TargetPool.CloseOneCard(i);
            return pool;
        });

        static float Alpha(TargetCardPoolCharacter pool, int slot) => pool.transform.GetChild(slot).GetComponent<CanvasGroup>().alpha;

        [Fact]
        public void H6_NewCardsDropIntoSlots_ScaleInSettles_CallbackOnce()
        {
            int calls = 0;
            var pool = UserPool();
            var target = pool.TargetPool;
            var empty = Cards();
            G.Do(() => { GameData.Inst.SelectCardIndex = -1; pool.CreateCard.PlayCreateCardAni(Cards(1, 2, 5), empty, target.gameObject, () => calls++); });
            G.Run(0.1f);
            Assert.Equal(3, G.Do(() => pool.CreateCard.transform.Find("cardCreateAni").childCount));
            Assert.Equal(0f, G.Do(() => Alpha(target, 5)));
            G.Run(1f);
            Assert.Equal(1, calls);
            Assert.Equal(new[] { 1, 2, 5 }, G.Do(() => Enumerable.Range(0, 16).Where(i => Alpha(target, i) == 1f).ToArray()));
            Assert.Equal(0, G.Do(() => pool.CreateCard.transform.Find("cardCreateAni").childCount));
            Assert.True(G.Do(() => pool.SelectCard.transform.GetChild(5).gameObject.activeSelf));

            // 替換卡片：放大出現後落定，callback 一次
            G.Do(() => pool.CreateCard.ChangeNormalCardAni(Cards(1, 2, 5, 6), target.gameObject, new List<int> { 6 }, () => calls++));
            G.Run(1f);
            Assert.Equal(2, calls);
            Assert.Equal(1f, G.Do(() => Alpha(target, 6)));

            // 中途結束：FinishInPlace 讓原地動畫的卡直接落在格位
            G.Do(() => pool.CreateCard.ChangeNormalCardAni(Cards(1, 2, 5, 6, 9), target.gameObject, new List<int> { 9 }, () => calls++));
            G.Run(0.05f);
            G.Do(() => pool.CreateCard.FinishInPlaceCardAni(Cards(1, 2, 5, 6, 9), target.gameObject));
            Assert.Equal(1f, G.Do(() => Alpha(target, 9)));
            Assert.Equal(0, G.Do(() => pool.CreateCard.transform.Find("cardCreateAni").childCount));
        }

        [Fact]
        public void H6_SameAttributeHighlight_GreysOthers()
        {
            var pool = UserPool();
            G.Do(() =>
            {
                foreach (var c in Cards(0, 3, 4).Where(c => c != null)) pool.TargetPool.SetCard(c.PosID, c);
                pool.SetSameCardColor(0, true);
            });
            // 0 與 3 同屬性（0），4 不同
            Assert.False(G.Do(() => pool.TargetPool.IsGray(0)));
            Assert.False(G.Do(() => pool.TargetPool.IsGray(3)));
            Assert.True(G.Do(() => pool.TargetPool.IsGray(4)));
            Assert.Equal(0, G.Do(() => pool.SelectedIndex));
        }

        [Fact]
        public void H7_OpponentPoolDropsIntoSlots_HiddenRowStaysHiddenInFlight_ResetClears()
        {
            int calls = 0;
            var root = G.Do(() => Object.Instantiate(UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<GameObject>("EmenyCardPool").WaitForCompletion()));
            G.Run(0.05f);
            var creator = G.Do(() => root.GetComponentInChildren<EmenyCreateCardCharacter>());
            var target = G.Do(() => root.GetComponentInChildren<TargetCardPoolCharacter>());
            var ani = G.Do(() => creator.transform.Find("cardCreateAni"));
            G.Do(() => { creator.SetHideLayer(1); creator.PlayCreateCardAni(Cards(0, 4), Cards(), target.gameObject, () => calls++); });
            G.Run(0.1f);
            var alphas = G.Do(() => ani.GetComponentsInChildren<CardActor>().ToDictionary(a => a.index, a => a.GetComponent<CanvasGroup>().alpha));
            Assert.Equal(1f, alphas[0]);
            Assert.Equal(0f, alphas[4]);
            G.Run(1f);
            Assert.Equal(1, calls);
            Assert.Equal(1f, G.Do(() => Alpha(target, 0)));
            Assert.Equal(1f, G.Do(() => Alpha(target, 4)));

            G.Do(() => { creator.ShowAll(); creator.PlayCreateCardAni(Cards(0, 4, 8), Cards(0, 4), target.gameObject, () => calls++); });
            G.Run(0.1f);
            G.Do(() => creator.ResetCardList());
            Assert.Equal(0, G.Do(() => ani.childCount));
            G.Do(() => Object.Destroy(root));
        }
    }
}
