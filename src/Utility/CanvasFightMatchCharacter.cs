/*
 * Drives the match screen for one fight. An open event fills the title, skin and deck texts, sets
 * the shared NowPosition to MatchFight and shows a loading spinner. For a tryout it also sends
 * TryOutFight with the given deck. HideLoading stops the spinner and, if the screen is still up in
 * MatchFight, sends the ready signal. Any NormalMatchEvent other than ErorrReady fills the two
 * player cards, while ErorrReady or a close event backs out. Close reads NowPosition to tell
 * whether the fight was entered.
 */
using System.Collections.Generic;
using QUAMEDOR;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Utility.Event;
using Utility.Localization;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 配對角色畫面（BaseCreate.CloneFightMatchCharacter 建立）：顯示出戰角色與時裝、配對中；
    /// 試打時以帶入的牌組向伺服器開單場房（room|pVE）。HideLoading 結束配對中（試打的房開好時送出準備），Close 關閉畫面。
    /// 配對成功（NormalMatchEvent RoomNormalMatch）以兩個 MatchPlayerInfo 顯示我方與對手；準備失敗時關閉。
    /// </summary>
    public class CanvasFightMatchCharacter : BaseUIController, IEventListener<FightMatchCharacterEvent>, IEventListener<NormalMatchEvent>
    {
        private Text _title;
        private Text _skin;
        private Text _deck;
        private GameObject _loading;
        /// <summary>
        /// Slot 0 holds this player (1P) and slot 1 the opponent (2P); the card names and seat
        /// order follow these indexes.
        /// </summary>
        private readonly MatchPlayerInfoActor[] _players = new MatchPlayerInfoActor[2];

        protected override void InitializeUI()
        {
            _title = GetCachedGameObject("txt_Title").GetComponent<Text>();
            _skin = GetCachedGameObject("txt_Skin").GetComponent<Text>();
            _deck = GetCachedGameObject("txt_Deck").GetComponent<Text>();
            _loading = GetCachedGameObject("img_Loading");
            // Blocks until the MatchPlayerInfo prefab is loaded, then instantiates one card per
            // slot under this canvas and initializes its UI.
            var info = Addressables.LoadAssetAsync<GameObject>("MatchPlayerInfo").WaitForCompletion();
            for (int i = 0; i < _players.Length; i++)
            {
                var go = Instantiate(info, transform);
                go.name = $"MatchPlayerInfo_{i + 1}p";
                _players[i] = go.GetComponent<MatchPlayerInfoActor>();
                _players[i].InitializeUI();
            }
        }

        protected override void RegisterEvent()
        {
            EventMGR.Subscribe<FightMatchCharacterEvent>(this);
            EventMGR.Subscribe<NormalMatchEvent>(this);
        }

        protected override void UnregisterEvent()
        {
            EventMGR.UnSubscribe<FightMatchCharacterEvent>(this);
            EventMGR.UnSubscribe<NormalMatchEvent>(this);
        }

        protected override void InitializeData()
        {
            HideCanvas();
        }

        public void OnEventTrigger(FightMatchCharacterEvent e)
        {
            switch (e.Type)
            {
                case FightMatchCharacterEventType.OpenFightMatchCharacter:
                    Open(e.CharacterID, e.IsTryOut, e.SkillList);
                    break;
                case FightMatchCharacterEventType.HideLoading:
                    _loading.SetActive(false);
                    // Ready is sent only if the screen is still open and the position is still
                    // MatchFight. A Close after a failed room has already switched it to
                    // CharacterSkin.
                    if (IsShow && CacheData.Inst.GetNowPosition() == NowPosition.MatchFight)
                    {
                        ClientSend.Inst.UserReady(CacheData.Inst.GetCardGameType());
                    }
                    break;
                case FightMatchCharacterEventType.CloseFightMatchCharacter:
                    Close();
                    break;
            }
        }

        public void OnEventTrigger(NormalMatchEvent e)
        {
            if (e.Type == NormalMatchEventType.ErorrReady)
            {
                Close();
                return;
            }
            // 我方在 1P，對手在 2P
            var players = e.RoomNormalMatch?.Players ?? new List<Player>();
            var self = CacheData.Inst.Account;
            // Seat 1P is the player whose account is ours, and 2P is the first one whose account
            // differs. With an empty or missing list both seats are null and their cards stay
            // reset.
            var seats = new[] { players.Find(x => x.Account == self), players.Find(x => x.Account != self) };
            for (int i = 0; i < _players.Length; i++)
            {
                _players[i].Reset();
                if (seats[i] == null) continue;
                _players[i].SetNickName(seats[i].NickName);
                _players[i].SetScore(seats[i].Score);
                _players[i].SetTitle(seats[i].TitleID);
                _players[i].SetMatchEffect(seats[i].MatchEffectID);
            }
            _loading.SetActive(false);
            CacheData.Inst.SetNowPosition(NowPosition.MatchFight);
            ShowCanvas();
        }

        private void Open(int characterId, bool isTryOut, List<int> deck)
        {
            // 試打用 CacheData.TrialSkinID；其他對戰用角色目前裝備的時裝
            var skinId = isTryOut
                ? CacheData.Inst.TrialSkinID
                : CacheData.Inst.CharacterListInfo?.Characters.Find(x => x.CharacterID == characterId)?.SkinID ?? 0;
            // A skin with no table row or no language key shows its raw id. For example, it shows
            // 0 when a non-tryout character is not in the cached list.
            var skinKey = Singleton<SkinTable>.Inst.FindDataByID($"{skinId}")?.SKIN_LANGUAGE_ID;
            _title.text = isTryOut ? MonoSingleton<LocalizationMGR>.Inst.GetLocalizedString("8161") : string.Empty;
            _skin.text = string.IsNullOrEmpty(skinKey) ? $"{skinId}" : MonoSingleton<LocalizationMGR>.Inst.GetLocalizedString(skinKey);
            // Only the number of deck cards is shown; a null deck shows 0.
            _deck.text = $"{deck?.Count ?? 0}";
            _loading.SetActive(true);
            foreach (var player in _players) player.Reset();
            // MatchFight is set before showing because Close and HideLoading later test for it.
            CacheData.Inst.SetNowPosition(NowPosition.MatchFight);
            ShowCanvas();
            if (isTryOut)
            {
                ClientSend.Inst.TryOutFight(characterId, skinId, deck);
            }
        }

        private void Close()
        {
            if (!IsShow)
            {
                return;
            }
            // 沒進到戰鬥就關閉（開房失敗）：回到時裝頁的狀態
            if (CacheData.Inst.GetNowPosition() == NowPosition.MatchFight)
            {
                CacheData.Inst.IsEnterSkinTryFight = false;
                CacheData.Inst.SetNowPosition(NowPosition.CharacterSkin);
            }
            HideCanvas();
        }
    }
}
