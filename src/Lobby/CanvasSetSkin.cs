/*
 * Drives the character outfit panel: a strip of cards lists a character's skins (or, on other
 * appearance tabs, appearance items), selecting a card previews it on the model, and one action
 * button equips, buys or sends the player to where the item can be obtained. State arrives mostly
 * through events: LobbyCharacterEvent sets the character, reloads ownership and reopens the panel,
 * while StoreEvent, WalletEvent and reconnect events settle a purchase. A purchase runs as a
 * confirm loop, then a keyed request with a timeout, then a resync of the skin list and ticket
 * balance; while that resync is pending, new purchases are refused. _selection holds ownership and
 * equip state and is shared by card building, button updates and the buy checks. InitializeUI must
 * run before any event arrives, because nearly every handler uses _selection or _view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.Event;
using Utility.Localization;
using Utility.Singleton;

namespace Lobby {
    /// <summary>
    /// [類型] 角色時裝介面。
    /// </summary>
    public class CanvasSetSkin : BaseUIController, IEventListener<LobbyCharacterEvent>, IEventListener<LobbyEvent>,
        IEventListener<BackEvent>, IEventListener<InviteEvent>, IEventListener<StoreEvent>,
        IEventListener<BaseService.BaseServiceEvent>, IEventListener<WalletEvent> {
        /// <summary>
        /// SkinBuyKeyPrefix starts each purchase request key. SkinBuySyncKey tags both resync
        /// requests, the skin list and the ticket balance.
        /// </summary>
        private const string SkinBuyKeyPrefix = "SetSkinBuy";
        private const string SkinBuySyncKey = "SetSkinBuySync";
        /// <summary>
        /// A purchase with no finish or fail event after this many unscaled seconds is abandoned
        /// and followed by a resync.
        /// </summary>
        private const float SkinBuyTimeoutSeconds = 15f;
        /// <summary>
        /// A click during a pending resync re-sends the resync only when the last request is at
        /// least this old. With a request at t=10, a click at t=14 does nothing and a click at t=16
        /// re-sends.
        /// </summary>
        private const float SkinBuySyncStaleSeconds = 5f;
        /// <summary>
        /// Ownership data last fed into _selection. It is replaced either from the SetSkinListInfo
        /// event or from CacheData.
        /// </summary>
        private SkinListInfo _skinListInfo = new SkinListInfo();
        /// <summary>
        /// After ShowCanvas, the general block is hidden this many milliseconds later, unless
        /// HideCanvas cancels _cts first.
        /// </summary>
        private const int ShowCanvasBlockDelayMs = 700;
        /// <summary>
        /// Seconds during which a repeat try-out click is ignored once a try-out has started.
        /// </summary>
        private const float TryOutGuardTimeout = 5f;
        /// <summary>
        /// Unscaled time of the last try-out start. It is only read while _isEnteringTryOut is
        /// true.
        /// </summary>
        private float _enterTryOutTime = float.MinValue;
        /// <summary>
        /// Target id passed with every "SkinTicket" item lookup, store and balance request.
        /// </summary>
        private const string TicketTargetId = "0";
        /// <summary>
        /// Rich-text colour of the not-enough line in the confirm dialog.
        /// </summary>
        private const string NotEnoughColor = "#FF4B4B";
        /// <summary>
        /// Source tag passed when ShowCanvas requests invite info that CacheData does not hold yet.
        /// </summary>
        private const string InviteInfoCacheSource = "CacheData";
        /// <summary>
        /// The purchase awaiting a server reply. A null or empty Key means none is in flight, so
        /// assigning default ends it.
        /// </summary>
        private PendingSkinBuy _pendingBuy;
        /// <summary>
        /// Counter built into each purchase key, so two purchases from the same store id still get
        /// distinct keys.
        /// </summary>
        private int _skinBuySeq;
        /// <summary>
        /// Cancels the timeout of the current purchase. It is null when no timeout is running.
        /// </summary>
        private CancellationTokenSource _skinBuyTimeoutCts;
        /// <summary>
        /// True while the confirm dialog loop in OnClickBuyAsync runs, so a second click cannot
        /// open another loop.
        /// </summary>
        private bool _isConfirmingSkinBuy;
        /// <summary>
        /// Cleared when ReloadCharacterSkin arrives.
        /// </summary>
        private bool _awaitSkinListSync;
        /// <summary>
        /// Cleared when a WalletUpdate event arrives.
        /// </summary>
        private bool _awaitTicketSync;
        /// <summary>
        /// Unscaled time of the last skin list resync request, compared against
        /// SkinBuySyncStaleSeconds.
        /// </summary>
        private float _skinBuySyncTime;
        [SerializeField] private ScrollRect _skinScrollView;
        [SerializeField] private Utility.Character _character;
        [SerializeField] private Sprite _equippedMarkSprite;
        [SerializeField] private Sprite _lockMarkSprite;

        /// <summary>
        /// Card actors found under the scroll view at init. The same pool is reused for skins and
        /// appearance items, and cards beyond the data count are deactivated.
        /// </summary>
        private readonly List<SkinItemActor> _skinItemList = new List<SkinItemActor>();
        /// <summary>
        /// Items of the current non-skin tab, indexed in the same order as the cards.
        /// </summary>
        private List<AppearanceItemData> _appearanceItems = new List<AppearanceItemData>();

        /// <summary>
        /// Zero means no character is set, and most handlers then do nothing.
        /// </summary>
        private int _characterID;
        /// <summary>
        /// Equipped skin id. OnSetSkin sets it as soon as the equip request is sent, before the
        /// server answers.
        /// </summary>
        private int _skinID;
        /// <summary>
        /// Index into the character table's CHARACTERS_SKINS list, not a skin id.
        /// </summary>
        private int _selectedSkinIndex;
        /// <summary>
        /// Skin id to focus, taken from ShowSkinSet. It is cleared when the player picks a card and
        /// when the canvas hides.
        /// </summary>
        private int _returnFocusSkinID;
        /// <summary>
        /// True between OpenSkinPanel and HideCanvas. It gates resyncs after reconnect, timeout and
        /// failure, and also the post-sync refresh.
        /// </summary>
        private bool _isOpenSkinInfo;
        /// <summary>
        /// Counts CloseSetSkinBlock events since the last hide, used to decide when to re-enable
        /// the card layout.
        /// </summary>
        private int _currentSkinListCount;
        /// <summary>
        /// Last selection applied to the action button. OnSetSkin and the buy flow act on it only
        /// after checking that it still matches the selected card.
        /// </summary>
        private SkinSelectionController.SelectionResult _skinResult;
        private bool _isEnteringTryOut;
        private Utility.SkinSelectionController _selection;
        private Utility.CanvasSetSkinView _view;
        private Utility.AppearanceTabBar _tabBar;
        private Utility.AppearanceTab _tab;
        /// <summary>
        /// Index into _appearanceItems of the highlighted card on non-skin tabs.
        /// </summary>
        private int _appearanceSelectedIndex;

        /// <summary>
        /// Localization keys for the panel title, the invalid try-out deck tip and the not-owned
        /// label. FallbackSkinTitle is shown when the title lookup returns empty.
        /// </summary>
        private const string LocKeySkinTitle = "8402";
        private const string FallbackSkinTitle = "皮膚";
        private const string LocKeyMinCards = "4";
        private const string LocKeyNotOwned = "8160";

        /// <summary>
        /// Labels for the action button on appearance tabs.
        /// </summary>
        private static string TextAppearanceEquip => FallbackText.Get("", "裝備", "装备", "Equip");
        private static string TextAppearanceUnequip => FallbackText.Get("", "卸下", "卸下", "Unequip");
        private static string TextAppearanceEquipped => FallbackText.Get("", "已裝備", "已装备", "Equipped");

        /// <summary>
        /// Labels of the purchase confirm dialog built in BuildConfirmBody.
        /// </summary>
        private static class SkinBuyText {
            public static string Title => FallbackText.Get("", "購買造型", "购买造型", "Purchase Outfit");
            public static string Skin => FallbackText.Get("", "造型", "造型", "Outfit");
            public static string Price => FallbackText.Get("", "價格", "价格", "Price");
            public static string Holding => FallbackText.Get("", "持有時裝券", "持有时装券", "Owned Fashion Tickets");
            public static string After => FallbackText.Get("", "購買後", "购买后", "After Purchase");
            public static string NotEnough => FallbackText.Get("727", "時裝券不足", "时装券不足", "Not enough Fashion Tickets");
        }

        /// <summary>
        /// Snapshot of one purchase request. Only Key is compared later, against the SourceKey of
        /// store events.
        /// </summary>
        private struct PendingSkinBuy {
            public string Key;
            public int CharacterId;
            public int SkinId;
            public int StoreId;
            public int Price;
        }

        /// <summary>
        /// A purchase counts as in flight exactly while _pendingBuy carries a key.
        /// </summary>
        private bool IsSkinBuyInFlight => !string.IsNullOrEmpty(_pendingBuy.Key);

        /// <summary>
        /// True until both the skin list and the ticket balance have been confirmed after a resync
        /// request.
        /// </summary>
        private bool IsSkinBuySyncPending => _awaitSkinListSync || _awaitTicketSync;

        /// <summary>
        /// Store results are matched to the in-flight purchase by key in the two handlers, so
        /// results for other requests are ignored.
        /// </summary>
        public void OnEventTrigger(StoreEvent e) {
            switch (e.Type) {
                case StoreType.SkinBuyFinish:
                    HandleSkinBuyFinish(e);
                    break;
                case StoreType.SkinBuyFail:
                    HandleSkinBuyFail(e);
                    break;
            }
        }

        /// <summary>
        /// After a room reconnect, the reply to an in-flight purchase is not awaited any longer.
        /// The purchase is dropped and, if the panel is open, state is fetched fresh.
        /// </summary>
        public void OnEventTrigger(BaseService.BaseServiceEvent e) {
            if (e.Type != BaseService.BaseServiceEventType.RoomReconnect) {
                return;
            }
            EndSkinBuy();
            if (_isOpenSkinInfo) {
                RequestSkinBuySync();
            }
        }

        public void OnEventTrigger(WalletEvent e) {
            if (e.Type == WalletEventType.WalletUpdate) {
                _awaitTicketSync = false;
            }
        }

        /// <summary>
        /// Runs the confirm-then-buy flow. A dialog shows the live price and balance. After Confirm
        /// it re-checks that the panel, tab, character and skin are unchanged and that offer and
        /// balance still hold. A changed offer or a balance that dropped loops back and shows the
        /// dialog again, while any other mismatch or a cancel ends the flow without buying.
        /// </summary>
        private async UniTaskVoid OnClickBuyAsync() {
            if (IsSkinBuyInFlight || _isConfirmingSkinBuy) {
                return;
            }
            // While a resync is pending, the click never buys. It only re-sends the resync once
            // the previous request is stale.
            if (IsSkinBuySyncPending) {
                if (Time.unscaledTime - _skinBuySyncTime >= SkinBuySyncStaleSeconds) {
                    RequestSkinBuySync();
                }
                return;
            }
            // The character and skin are captured here, so the checks after the await can tell
            // whether the player switched away while the dialog was open.
            var characterId = _characterID;
            var skinId = _skinResult.SelectedSkinId;
            var messageBox = MonoSingleton<BaseServiceLocator>.Inst.GetService<CanvasMessageBox>();
            if (messageBox == null) {
                return;
            }
            _isConfirmingSkinBuy = true;
            try {
                SkinAcquireInfo liveOffer;
                while (true) {
                    if (!TryGetLiveBuyOffer(characterId, skinId, out var offer)) {
                        RefreshSkinSelectionAfterSync(false);
                        return;
                    }
                    // When the live offer differs from the one the button was built from, the
                    // button is refreshed, but the dialog still shows the live offer.
                    if (offer.StoreId != _skinResult.Acquire.StoreId || offer.Price != _skinResult.Acquire.Price) {
                        RefreshSkinSelectionAfterSync(false);
                    }
                    var balance = Singleton<ItemTool>.Inst.GetItem("SkinTicket", TicketTargetId);
                    var enough = balance >= offer.Price;
                    var message = BuildConfirmBody(skinId, offer.Price, balance, enough);
                    var box = messageBox.ShowSubmitWindow(SkinBuyText.Title, message);
                    if (box == null) {
                        return;
                    }
                    // With too few tickets, the dialog still opens and shows the shortfall, but
                    // Confirm is disabled.
                    box.SetConfirmInteractable(enough);
                    MessageBox.BoxResult result;
                    try {
                        result = await box.GetReplyAsync();
                    } catch (OperationCanceledException) {
                        return;
                    }
                    messageBox.Close(box);
                    if (result != MessageBox.BoxResult.Confirm) {
                        return;
                    }
                    // The object may have been destroyed, or the panel closed or moved to another
                    // tab, while the dialog awaited a reply.
                    if (this == null || !_isOpenSkinInfo || _tab != Utility.AppearanceTab.Skin) {
                        return;
                    }
                    if (_characterID != characterId || _skinResult.SelectedSkinId != skinId) {
                        return;
                    }
                    if (!TryGetLiveBuyOffer(characterId, skinId, out liveOffer)) {
                        RefreshSkinSelectionAfterSync(false);
                        return;
                    }
                    // Price or store changed while the dialog was up, so the new offer is shown
                    // for a fresh confirmation instead of buying at an unseen price.
                    if (liveOffer.StoreId != offer.StoreId || liveOffer.Price != offer.Price) {
                        RefreshSkinSelectionAfterSync(false);
                        continue;
                    }
                    // Balance fell below the price during the dialog, so the loop reopens it,
                    // where Confirm is now disabled.
                    if (Singleton<ItemTool>.Inst.GetItem("SkinTicket", TicketTargetId) < liveOffer.Price) {
                        continue;
                    }
                    break;
                }
                // A purchase or resync may have started during the await, so it is checked again
                // before sending.
                if (IsSkinBuyInFlight || IsSkinBuySyncPending) {
                    return;
                }
                StartSkinBuy(characterId, skinId, liveOffer);
            } finally {
                // Always cleared, including on every early return, so later clicks are not blocked
                // for good.
                _isConfirmingSkinBuy = false;
            }
        }

        /// <summary>
        /// Succeeds only for the current non-zero character, a skin that is in its table list and
        /// not owned, and an acquisition that resolves to Buy with a positive store id. Otherwise
        /// offer stays default.
        /// </summary>
        private bool TryGetLiveBuyOffer(int characterId, int skinId, out SkinAcquireInfo offer) {
            offer = default;
            if (characterId == 0 || characterId != _characterID) {
                return false;
            }
            var data = Singleton<CharacterTable>.Inst.FindDataByID(characterId)?.CHARACTERS_SKINS;
            if (data == null) {
                return false;
            }
            var index = data.IndexOf(skinId);
            if (index < 0 || _selection.IsOwnedByIndex(data, index)) {
                return false;
            }
            offer = SkinAcquireResolver.Resolve(skinId);
            return offer.Type == SkinAcquireType.Buy && offer.StoreId > 0;
        }

        /// <summary>
        /// Builds the dialog text: skin name, price, holding and balance after purchase, one per
        /// line. With balance 500 and price 300, "after" reads 200. With balance 200, "after" is
        /// "-" and a coloured not-enough line is appended.
        /// </summary>
        private static string BuildConfirmBody(int skinId, int price, long balance, bool enough) {
            var skinClass = Singleton<SkinTable>.Inst?.FindDataByID(skinId.ToString());
            var skinName = skinClass != null
                ? MonoSingleton<LocalizationMGR>.Inst.GetLocalizedString($"{skinClass.SKIN_LANGUAGE_ID}")
                : string.Empty;
            var after = enough ? Singleton<CurrencyConverter>.Inst.FormatConversion(balance - price) : "-";
            var text = $"{SkinBuyText.Skin}：{skinName}\n{SkinBuyText.Price}：{Singleton<CurrencyConverter>.Inst.FormatConversion(price)}\n{SkinBuyText.Holding}：{Singleton<CurrencyConverter>.Inst.FormatConversion(balance)}\n{SkinBuyText.After}：{after}";
            return enough ? text : $"{text}\n<color={NotEnoughColor}>{SkinBuyText.NotEnough}</color>";
        }

        /// <summary>
        /// Marks the purchase as in flight and shows the transaction block before sending. If the
        /// send fails, EndSkinBuy at once undoes both. Otherwise a timeout keyed to this purchase
        /// starts.
        /// </summary>
        private void StartSkinBuy(int characterId, int skinId, SkinAcquireInfo offer) {
            // The sequence is pre-incremented, so store id 301 on the first purchase gives the key
            // "SetSkinBuy_301_1".
            var key = $"{SkinBuyKeyPrefix}_{offer.StoreId}_{++_skinBuySeq}";
            _pendingBuy = new PendingSkinBuy {
                Key = key,
                CharacterId = characterId,
                SkinId = skinId,
                StoreId = offer.StoreId,
                Price = offer.Price
            };
            BlockEvent.Trigger(BlockEventType.ShowTransactionBlock);
            if (!Singleton<ClientSend>.Inst.StoreSkinBuy(offer.StoreId, key)) {
                UnityEngine.Debug.LogWarning($"[CanvasSetSkin] skin|buy 送出失敗 StoreID={offer.StoreId}");
                EndSkinBuy();
                return;
            }
            _skinBuyTimeoutCts = new CancellationTokenSource();
            SkinBuyTimeoutAsync(key, _skinBuyTimeoutCts.Token).Forget();
        }

        /// <summary>
        /// The timeout is always cancelled. The transaction block is hidden only when a purchase
        /// was in flight, which keeps each show matched by exactly one hide.
        /// </summary>
        private void EndSkinBuy() {
            CancelSkinBuyTimeout();
            if (!IsSkinBuyInFlight) {
                return;
            }
            _pendingBuy = default;
            BlockEvent.Trigger(BlockEventType.HideTransactionBlock);
        }

        /// <summary>
        /// Fires only if the purchase with this key is still pending after the timeout. A newer
        /// purchase has a different key and is left alone.
        /// </summary>
        private async UniTaskVoid SkinBuyTimeoutAsync(string key, CancellationToken token) {
            try {
                await UniTask.Delay(TimeSpan.FromSeconds(SkinBuyTimeoutSeconds), DelayType.UnscaledDeltaTime, cancellationToken: token);
            } catch (OperationCanceledException) {
                return;
            }
            // Unity's null check is true once the component is destroyed.
            if (this == null || _pendingBuy.Key != key) {
                return;
            }
            UnityEngine.Debug.LogWarning($"[CanvasSetSkin] skin|buy 逾時 s={key}");
            EndSkinBuy();
            if (_isOpenSkinInfo) {
                RequestSkinBuySync();
            }
        }

        /// <summary>
        /// Cancels, disposes and clears the timeout source, so a second call does nothing.
        /// </summary>
        private void CancelSkinBuyTimeout() {
            if (_skinBuyTimeoutCts == null) {
                return;
            }
            _skinBuyTimeoutCts.Cancel();
            _skinBuyTimeoutCts.Dispose();
            _skinBuyTimeoutCts = null;
        }

        /// <summary>
        /// A matching finish ends the purchase and stores e.Amount as the new ticket balance. It
        /// then announces the wallet change and re-requests the skin list so ownership catches up.
        /// </summary>
        private void HandleSkinBuyFinish(StoreEvent e) {
            if (!IsSkinBuyInFlight || e.SourceKey != _pendingBuy.Key) {
                return;
            }
            EndSkinBuy();
            Singleton<ItemTool>.Inst.SetItem("SkinTicket", TicketTargetId, e.Amount);
            WalletEvent.Trigger(WalletEventType.WalletUpdate);
            RequestSkinListSync();
        }

        /// <summary>
        /// A matching failure ends the purchase. Both list and balance are resynced only while the
        /// panel is open.
        /// </summary>
        private void HandleSkinBuyFail(StoreEvent e) {
            if (!IsSkinBuyInFlight || e.SourceKey != _pendingBuy.Key) {
                return;
            }
            EndSkinBuy();
            if (_isOpenSkinInfo) {
                RequestSkinBuySync();
            }
        }

        /// <summary>
        /// Requests both the skin list and the ticket balance. Each answer clears one of the two
        /// pending flags.
        /// </summary>
        private void RequestSkinBuySync() {
            RequestSkinListSync();
            _awaitTicketSync = true;
            Singleton<ClientSend>.Inst.SelfPrizeType(new List<PrizesTypeItemInput> {
                new PrizesTypeItemInput { PrizeType = "SkinTicket", TargetID = TicketTargetId }
            }, SkinBuySyncKey);
        }

        /// <summary>
        /// Records the request time used by the stale check in OnClickBuyAsync.
        /// </summary>
        private void RequestSkinListSync() {
            _awaitSkinListSync = true;
            _skinBuySyncTime = Time.unscaledTime;
            Singleton<ClientSend>.Inst.GetCharacterSkin(null, SkinBuySyncKey);
        }

        /// <summary>
        /// Drops any purchase and both pending flags. Replies that arrive later no longer block
        /// buying.
        /// </summary>
        private void ResetSkinBuyState() {
            EndSkinBuy();
            _awaitSkinListSync = false;
            _awaitTicketSync = false;
        }

        /// <summary>
        /// Re-runs the current skin selection after fresh data arrives. When ownership may have
        /// changed, the cards are rebuilt only if one of them shows ownership different from
        /// _selection.
        /// </summary>
        private void RefreshSkinSelectionAfterSync(bool ownedMayChange) {
            if (!_isOpenSkinInfo || _tab != Utility.AppearanceTab.Skin || _characterID == 0) {
                return;
            }
            var skinData = Singleton<CharacterTable>.Inst.FindDataByID(_characterID)?.CHARACTERS_SKINS;
            // An out-of-range index means there is no valid selection to refresh.
            if (skinData == null || _selectedSkinIndex < 0 || _selectedSkinIndex >= skinData.Count) {
                return;
            }
            if (ownedMayChange && OwnedChangedOnCards(skinData)) {
                SetSkinData(skinData.Count, _selectedSkinIndex);
            }
            var result = _selection.Select(skinData, _selectedSkinIndex);
            if (result.IsValid) {
                ApplySkinActionButton(result);
            }
        }

        /// <summary>
        /// Compares each visible card with _selection up to the shorter of the two lists, and stops
        /// at the first difference.
        /// </summary>
        private bool OwnedChangedOnCards(List<int> skinData) {
            for (var i = 0; i < skinData.Count && i < _skinItemList.Count; i++) {
                if (_skinItemList[i].IsShownOwned != _selection.IsOwnedByIndex(skinData, i)) {
                    return true;
                }
            }
            return false;
        }

        public void OnEventTrigger(BackEvent e) {
            if (e.Type == Utility.BackEventType.CloseCharacterSkin) {
                DoClose();
            }
        }

        /// <summary>
        /// Main entry for character and panel state. It sets ownership, character and equipped
        /// skin, opens the panel, reloads after server changes, re-enables the card layout and
        /// refreshes appearance tabs.
        /// </summary>
        public void OnEventTrigger(LobbyCharacterEvent e) {
            switch (e.Type) {
                case Utility.LobbyCharacterEventType.SetSkinListInfo:
                    _skinListInfo = e.SkinListInfo;
                    StoreSkinOwnedSync.Sync(_skinListInfo, _selection);
                    break;
                // Builds the cards for the new character and selects the equipped skin.
                // TryFocusTrialSkin may then move the selection to a trial or return-focus skin.
                case Utility.LobbyCharacterEventType.SetCharacterSkin: {
                    _characterID = e.CharacterID;
                    _skinID = e.CharacterSkin;
                    _selection.SetCharacter(_characterID, _skinID);
                    SyncOwnedSkinsFromCache();
                    var skins = Singleton<CharacterTable>.Inst.FindDataByID(_characterID).CHARACTERS_SKINS;
                    var equippedIndex = skins.IndexOf(_skinID);
                    SetSkinData(skins.Count, equippedIndex);
                    if (equippedIndex >= 0) {
                        _selectedSkinIndex = equippedIndex;
                        var result = _selection.Select(skins, equippedIndex);
                        if (result.IsValid) {
                            ApplySelectionResult(result, skins.Count);
                        }
                    }
                    TryFocusTrialSkin();
                    break;
                }
                case Utility.LobbyCharacterEventType.ShowSkinSet: {
                    Singleton<CacheData>.Inst.SetNowPosition(Utility.NowPosition.CharacterSkin);
                    _returnFocusSkinID = e.CharacterSkin;
                    OpenSkinPanel();
                    break;
                }
                // A skin reload answers the list half of a purchase resync, so that pending flag
                // is cleared here before the selection is refreshed.
                case Utility.LobbyCharacterEventType.ReloadCharacterSkin:
                    SyncOwnedSkinsFromCache();
                    _awaitSkinListSync = false;
                    RefreshSkinSelectionAfterSync(ownedMayChange: true);
                    break;
                case Utility.LobbyCharacterEventType.ReloadCharacterList: {
                    if (_characterID == 0) {
                        break;
                    }
                    var characterInfo = Singleton<CacheData>.Inst.CharacterListInfo.Characters.Find(x => x.CharacterID == _characterID);
                    if (characterInfo == null) {
                        break;
                    }
                    _skinID = characterInfo.SkinID;
                    _selection.SetCharacter(_characterID, _skinID);
                    SyncOwnedSkinsFromCache();
                    var skinData = Singleton<CharacterTable>.Inst.FindDataByID(_characterID);
                    if (skinData == null) {
                        break;
                    }
                    var skins = skinData.CHARACTERS_SKINS;
                    var equippedIndex = skins.IndexOf(_skinID);
                    SetSkinData(skins.Count, equippedIndex);
                    // If the equipped skin is not in the list, IndexOf gives -1 and the selection
                    // falls back to index 0.
                    _selectedSkinIndex = Mathf.Clamp(equippedIndex, 0, skins.Count - 1);
                    var result = _selection.Select(skins, _selectedSkinIndex);
                    if (result.IsValid) {
                        ApplySelectionResult(result, skins.Count);
                    }
                    break;
                }
                // ShowCanvas disabled the card layout. It is enabled and rebuilt once this counter
                // reaches the skin count minus one. With 5 skins, that happens on the 4th event.
                case Utility.LobbyCharacterEventType.CloseSetSkinBlock:
                    _currentSkinListCount++;
                    var cfg = Singleton<CharacterTable>.Inst.FindDataByID(_characterID);
                    if (cfg != null && _currentSkinListCount == cfg.CHARACTERS_SKINS.Count - 1) {
                        var cardLayout = _skinItemList[0].transform.parent.GetComponent<HorizontalLayoutGroup>();
                        cardLayout.enabled = true;
                        LayoutRebuilder.ForceRebuildLayoutImmediate(cardLayout.GetComponent<RectTransform>());
                    }
                    break;
                // Refreshes only for the current character, or for every character when the event
                // carries id 0, and only on a server-backed tab.
                case Utility.LobbyCharacterEventType.ReloadAppearance:
                    if (_characterID != 0
                        && AppearanceService.IsServerTab(_tab)
                        && (e.CharacterID == 0 || e.CharacterID == _characterID)) {
                        RefreshAppearanceTab(keepSelection: true);
                    }
                    break;
            }
        }

        /// <summary>
        /// Leaving the lobby view hides the panel. TiroFinish and SystemCondition only re-evaluate
        /// the action button for the selected skin.
        /// </summary>
        public void OnEventTrigger(LobbyEvent e) {
            if (e.Type == Utility.LobbyEventType.GoTo || e.Type == Utility.LobbyEventType.CloseLobbyEntry) {
                HideCanvas();
                return;
            }
            if (e.Type == Utility.LobbyEventType.TiroFinish || e.Type == Utility.LobbyEventType.SystemCondition) {
                RefreshSelectedSkinAction();
            }
        }

        public void OnEventTrigger(InviteEvent e) {
            if (e.Type == InviteEventType.ReloadInviteData) {
                RefreshSelectedSkinAction();
            }
        }

        /// <summary>
        /// Fills the first count cards with skin data for the current character and hides the rest.
        /// Only on the skin tab. selectedIndex -1 highlights no card. count is expected not to
        /// exceed the table's skin list, which is indexed by card position.
        /// </summary>
        public void SetSkinData(int count, int selectedIndex) {
            if (_tab != Utility.AppearanceTab.Skin) {
                return;
            }
            var cfg = Singleton<CharacterTable>.Inst.FindDataByID(_characterID);
            if (cfg == null) {
                return;
            }
            var skinData = cfg.CHARACTERS_SKINS;
            var list = Enumerable.Range(0, count).Select(i => new SkinItemData(
                "Skin " + i,
                _selection.IsOwnedByIndex(skinData, i),
                _characterID,
                skinData[i])).ToArray();
            for (var i = 0; i < _skinItemList.Count; ++i) {
                if (i < list.Length) {
                    _skinItemList[i].gameObject.SetActive(true);
                    _skinItemList[i].Index = i;
                    _skinItemList[i].UpdateContent(list[i]);
                    _skinItemList[i].SelectCell(selectedIndex == i, false);
                } else {
                    _skinItemList[i].gameObject.SetActive(false);
                }
            }
            RefreshEquippedMarks();
        }

        /// <summary>
        /// Prepares a show. It creates a new cancellation source first, because DelayHideBlockAsync
        /// takes its token at the end. It then refreshes ownership from cache, starts a buy resync
        /// and fetches invite info if missing. Finally it disables the card layout and plays the
        /// model and card entry movements.
        /// </summary>
        public override void ShowCanvas() {
            ResetCts();
            _isEnteringTryOut = false;
            SyncOwnedSkinsFromCache();
            RequestSkinBuySync();
            if (Singleton<CacheData>.Inst.InviteInfo == null) {
                Singleton<ClientSend>.Inst.InviteInfo(InviteInfoCacheSource);
            }
            if (_view?.TxtTitle != null) {
                var title = MonoSingleton<LocalizationMGR>.Inst.GetLocalizedString(LocKeySkinTitle);
                // An empty localized title falls back to the built-in text.
                _view.TxtTitle.text = string.IsNullOrEmpty(title) ? FallbackSkinTitle : title;
            }
            _tabBar?.RefreshLabels();
            _tabBar?.SetSelected(_tab);
            base.ShowCanvas();
            if (_skinItemList.Count > 0) {
                var skinLayout = _skinItemList[0].transform.parent.GetComponent<HorizontalLayoutGroup>();
                if (skinLayout != null) {
                    skinLayout.enabled = false;
                }
            }
            foreach (var model in _character.FindModules<CharacterMovement>()) {
                model.DoMovement();
            }
            foreach (var skinItem in _skinItemList) {
                skinItem.DoMovement();
            }
            DelayHideBlockAsync(_cts.Token).Forget();
        }

        /// <summary>
        /// Cancels the delayed block hide and purchase state, then resets the panel to the skin
        /// tab. The trial skin is kept only when the panel was open and a try-out fight is being
        /// entered.
        /// </summary>
        public override void HideCanvas() {
            CancelCts();
            ResetSkinBuyState();
            base.HideCanvas();
            _view.SetBlockVisible(false);
            HideSourceBox();
            if (_isOpenSkinInfo && !Singleton<CacheData>.Inst.IsEnterSkinTryFight) {
                Singleton<CacheData>.Inst.TrialSkinID = 0;
            }
            _currentSkinListCount = 0;
            _isOpenSkinInfo = false;
            _returnFocusSkinID = 0;
            // Returning to the skin tab replays the skin preview action and shows the try-out
            // button again, matching what OnSelectTab does.
            if (_tab != Utility.AppearanceTab.Skin) {
                _tab = Utility.AppearanceTab.Skin;
                _tabBar?.SetSelected(_tab);
                _view.BtnTryOut.SetActive(true);
                LobbyCharacterEvent.Trigger(Utility.LobbyCharacterEventType.PlaySkinPreviewAction);
            }
            foreach (var model in _character.FindModules<CharacterMovement>()) {
                model.ResetModule();
            }
            foreach (var skinItem in _skinItemList) {
                skinItem.DoResetMoudle();
            }
        }

        /// <summary>
        /// Binds the view and its buttons, optionally builds the tab bar, and collects every card
        /// under the scroll view, inactive ones included. Each card gets its mark sprites and the
        /// selection callback. The selection controller resolves acquisition through
        /// SkinAcquireResolver and character ownership through IsCharacterOwned.
        /// </summary>
        protected override void InitializeUI() {
            base.InitializeUI();
            _view = new Utility.CanvasSetSkinView();
            _view.Bind(transform, RootTransformCache);
            _view.BindButtons(DoClose, OnSetSkin, OnTryOut);
            _view.BindShopSale(OnClickShopSale);
            if (AppearanceTabBar.Enabled) {
                _tabBar = new Utility.AppearanceTabBar();
                _tabBar.Build(_view.TxtTitle, OnSelectTab);
            }
            _character.Initialization();
            _skinItemList.Clear();
            foreach (var skin in _skinScrollView.GetComponentsInChildren<SkinItemActor>(true)) {
                skin.Initialize();
                skin.CreateMarks(_equippedMarkSprite, _lockMarkSprite);
                skin.OnSelectionChanged(OnSelectionChanged);
                _skinItemList.Add(skin);
            }
            _selection = new Utility.SkinSelectionController(
                SkinAcquireResolver.Resolve,
                IsCharacterOwned);
        }

        /// <summary>
        /// Subscribes to the same seven event types that UnregisterEvent removes.
        /// </summary>
        protected override void RegisterEvent() {
            base.RegisterEvent();
            EventMGR.Subscribe<LobbyCharacterEvent>(this);
            EventMGR.Subscribe<LobbyEvent>(this);
            EventMGR.Subscribe<BackEvent>(this);
            EventMGR.Subscribe<InviteEvent>(this);
            EventMGR.Subscribe<StoreEvent>(this);
            EventMGR.Subscribe<BaseService.BaseServiceEvent>(this);
            EventMGR.Subscribe<WalletEvent>(this);
        }

        protected override void UnregisterEvent() {
            base.UnregisterEvent();
            EventMGR.UnSubscribe<LobbyCharacterEvent>(this);
            EventMGR.UnSubscribe<LobbyEvent>(this);
            EventMGR.UnSubscribe<BackEvent>(this);
            EventMGR.UnSubscribe<InviteEvent>(this);
            EventMGR.UnSubscribe<StoreEvent>(this);
            EventMGR.UnSubscribe<BaseService.BaseServiceEvent>(this);
            EventMGR.UnSubscribe<WalletEvent>(this);
        }

        /// <summary>
        /// Starts hidden, with the set-skin button off and the try-out button on.
        /// </summary>
        protected override void InitializeData() {
            base.InitializeData();
            _view.BtnSetSkin.SetActive(false);
            _view.BtnTryOut.SetActive(true);
            HideCanvas();
        }

        /// <summary>
        /// Hides the general block after the delay, unless the token is cancelled first, in which
        /// case the block is left alone.
        /// </summary>
        private async UniTaskVoid DelayHideBlockAsync(CancellationToken token) {
            try {
                await UniTask.Delay(ShowCanvasBlockDelayMs, cancellationToken: token);
                BlockEvent.Trigger(BlockEventType.HideBlock);
            } catch (OperationCanceledException) {
            }
        }

        /// <summary>
        /// Card click. On non-skin tabs it forwards to appearance selection. On the skin tab it
        /// stores the selected index, drops any return focus, previews the skin through a TrialSkin
        /// event, highlights the card and updates the action button.
        /// </summary>
        private void OnSelectionChanged(int index) {
            if (_characterID == 0) {
                return;
            }
            if (_tab != Utility.AppearanceTab.Skin) {
                OnAppearanceSelected(index);
                return;
            }
            var cfg = Singleton<CharacterTable>.Inst.FindDataByID(_characterID);
            if (cfg == null) {
                return;
            }
            var skins = cfg.CHARACTERS_SKINS;
            var result = _selection.Select(skins, index);
            if (!result.IsValid) {
                return;
            }
            _selectedSkinIndex = result.SelectedIndex;
            _returnFocusSkinID = 0;
            LobbyCharacterEvent.Trigger(Utility.LobbyCharacterEventType.TrialSkin, 0, 0, null, null, null, null, 0, result.SelectedSkinId);
            for (var i = 0; i < _skinItemList.Count; ++i) {
                _skinItemList[i].SelectCell(i == index, false);
            }
            ApplySelectionResult(result, skins.Count);
        }

        /// <summary>
        /// Scrolls to the selection only for index 0 or index 3 and above. Indices 1 and 2 leave
        /// the scroll position unchanged.
        /// </summary>
        private void ApplySelectionResult(SkinSelectionController.SelectionResult result, int count) {
            if (_tab != Utility.AppearanceTab.Skin) {
                return;
            }
            ApplySkinActionButton(result);
            if (result.SelectedIndex == 0 || result.SelectedIndex >= 3) {
                _view.SetScrollNormalizedByIndex(result.SelectedIndex, count);
            }
        }

        /// <summary>
        /// Recomputes the action button for the selected skin when the panel is visible on the skin
        /// tab with a valid index.
        /// </summary>
        private void RefreshSelectedSkinAction() {
            if (!IsShow || _characterID == 0 || _tab != Utility.AppearanceTab.Skin) {
                return;
            }
            var cfg = Singleton<CharacterTable>.Inst.FindDataByID(_characterID);
            if (cfg == null) {
                return;
            }
            var skins = cfg.CHARACTERS_SKINS;
            if (_selectedSkinIndex < 0 || _selectedSkinIndex >= skins.Count) {
                return;
            }
            var result = _selection.Select(skins, _selectedSkinIndex);
            if (!result.IsValid) {
                return;
            }
            ApplySkinActionButton(result);
        }

        /// <summary>
        /// The one place _skinResult is assigned. The last flag tells the view that the button is a
        /// buy action.
        /// </summary>
        private void ApplySkinActionButton(SkinSelectionController.SelectionResult result) {
            if (_tab != Utility.AppearanceTab.Skin) {
                return;
            }
            _skinResult = result;
            _view.SetActionButton(
                result.ShowActionButton,
                result.ActionText,
                result.IsActionInteractable,
                result.IsActionDimmed,
                result.Action == SkinActionKind.Buy);
            RefreshSourceBox(result);
        }

        /// <summary>
        /// Shows the source tip for the selected skin. A second line with the shop price is added
        /// only for an unowned buy that has a shop sale offer at the same price.
        /// </summary>
        private void RefreshSourceBox(SkinSelectionController.SelectionResult result) {
            if (_tab != Utility.AppearanceTab.Skin || !result.IsValid) {
                HideSourceBox();
                return;
            }
            var skinClass = Singleton<SkinTable>.Inst?.FindDataByID(result.SelectedSkinId.ToString());
            var tip = SkinSourceText.SourceTip(skinClass?.SOURCE_TIP_ID ?? 0);
            string sub = null;
            if (!result.IsOwned && result.Action == SkinActionKind.Buy) {
                var store = SkinAcquireResolver.FindShopSaleOffer(result.SelectedSkinId, result.Acquire.Price);
                if (store != null) {
                    sub = SkinSourceText.ShopSale(store.ITEM_PRICE);
                }
            }
            _view.SetSourceBox(SkinSourceText.SourceTitle, tip, sub);
        }

        private void HideSourceBox() {
            _view?.SetSourceBox(string.Empty, null, null);
        }

        /// <summary>
        /// Goes to the shop only for an unowned buy with a shop sale offer, and not while a
        /// purchase or its confirm dialog is active. The action is refreshed first so that the
        /// check uses current data.
        /// </summary>
        private void OnClickShopSale() {
            if (_tab != Utility.AppearanceTab.Skin || IsSkinBuyInFlight || _isConfirmingSkinBuy) {
                return;
            }
            RefreshSelectedSkinAction();
            if (!_skinResult.IsValid || _skinResult.IsOwned || _skinResult.Action != SkinActionKind.Buy) {
                return;
            }
            var storeClass = SkinAcquireResolver.FindShopSaleOffer(_skinResult.SelectedSkinId, _skinResult.Acquire.Price);
            if (storeClass == null) {
                return;
            }
            GoShopSkinTab();
        }

        /// <summary>
        /// A locked store shows its locked message instead. Otherwise the panel is left with a
        /// recorded return, and the store opens on the skin target.
        /// </summary>
        private void GoShopSkinTab() {
            if (!MallRoom.IsUnlocked(MallTab.Store)) {
                MallRoom.ShowStoreLocked();
                return;
            }
            LeaveForAcquire(recordReturn: true, LobbyTarget.Shop);
            WaitingEvent.Trigger(WaitingEventType.StartWaiting, false);
            Singleton<UICreationService>.Inst.OpenStore(StoreTarget.BuyDiamondSkin, isDelayStartWait: true);
        }

        /// <summary>
        /// Counts a character as owned when it appears in the cached character list. A missing list
        /// means not owned.
        /// </summary>
        private static bool IsCharacterOwned(int characterId) {
            var list = Singleton<CacheData>.Inst.CharacterListInfo?.Characters;
            return list != null && list.Exists(x => x.CharacterID == characterId);
        }

        /// <summary>
        /// Closes back to character info: clears the trial skin, resets skin movement and
        /// re-applies the equipped skin _skinID to the model. It then returns to character info,
        /// clears the action button, hides the canvas and plays the model exit movement.
        /// </summary>
        private void DoClose() {
            BlockEvent.Trigger(BlockEventType.ShowBlock);
            Singleton<CacheData>.Inst.TrialSkinID = 0;
            LobbyCharacterEvent.Trigger(Utility.LobbyCharacterEventType.SkinMoveDefual);
            LobbyCharacterEvent.Trigger(Utility.LobbyCharacterEventType.SetCharacterSkin, 0, 0, null, null, null, null, _characterID, _skinID);
            LobbyCharacterEvent.Trigger(Utility.LobbyCharacterEventType.BackCharacterInfo, 0, 0, null, null, null, null, _characterID, 0,
                Utility.CharacterMode.None, 0, SkillEditorType.TrailEditor, false, false, true);
            Singleton<CacheData>.Inst.SetNowPosition(Utility.NowPosition.CharacterInfo);
            _view.ResetSwitchInteractable();
            _view.SetActionButton(false, string.Empty, true, false, false);
            HideCanvas();
            foreach (var model in _character.FindModules<CharacterMovement>()) {
                model.DoOutMovement();
            }
        }

        /// <summary>
        /// Leaves the panel for another screen. The ids are captured before any cleanup. Any older
        /// return is cleared, the lobby home is entered through CanvasLobby if present, else by a
        /// GoTo event, and the canvas is hidden. The return entry is recorded last, only when asked
        /// and with a non-zero character.
        /// </summary>
        private void LeaveForAcquire(bool recordReturn, LobbyTarget destination) {
            var characterId = _characterID;
            var skinId = _skinResult.SelectedSkinId;
            Singleton<CacheData>.Inst.ClearSkinAcquireReturn();
            Singleton<CacheData>.Inst.TrialSkinID = 0;
            LobbyCharacterEvent.Trigger(Utility.LobbyCharacterEventType.SkinMoveDefual);
            _view.ResetSwitchInteractable();
            _view.SetActionButton(false, string.Empty, true, false, false);
            if (MonoSingleton<LobbyServiceLocator>.Inst.TryGetService<CanvasLobby>(out var canvasLobby)) {
                canvasLobby.LeaveToLobbyHome();
            } else {
                Singleton<CacheData>.Inst.SetNowPosition(Utility.NowPosition.Lobby);
                LobbyEvent.Trigger(Utility.LobbyEventType.GoTo, LobbyTarget.Lobby, StoreTarget.None, null, null, null, 0, 0f, null, true);
            }
            if (IsShow) {
                HideCanvas();
            }
            if (recordReturn && characterId != 0) {
                Singleton<CacheData>.Inst.RecordSkinAcquireReturn(characterId, skinId, destination);
            }
        }

        /// <summary>
        /// Action button. Other tabs go to OnAppearanceAction. On the skin tab, _skinResult must
        /// match the selected skin id. An unowned skin is then bought or sent to its source, and an
        /// owned, unequipped skin is equipped through a server request.
        /// </summary>
        private void OnSetSkin() {
            if (_tab != Utility.AppearanceTab.Skin) {
                OnAppearanceAction();
                return;
            }
            var cfg = Singleton<CharacterTable>.Inst.FindDataByID(_characterID);
            if (cfg == null) {
                return;
            }
            var skins = cfg.CHARACTERS_SKINS;
            if (_selectedSkinIndex < 0 || _selectedSkinIndex >= skins.Count) {
                return;
            }
            if (!_skinResult.IsValid || _skinResult.SelectedSkinId != skins[_selectedSkinIndex]) {
                return;
            }
            if (!_skinResult.IsOwned && _skinResult.Acquire.Type == SkinAcquireType.Buy) {
                OnClickBuyAsync().Forget();
                return;
            }
            if (!_skinResult.IsOwned) {
                GoAcquire(_skinResult.Acquire);
                return;
            }
            var characterInfo = Singleton<CacheData>.Inst.CharacterListInfo.Characters.Find(x => x.CharacterID == _characterID);
            if (characterInfo == null) {
                // Owning a skin is not enough when the character itself is missing from the cached
                // list, so a tip is shown instead.
                TipEvent.Trigger(TipEventType.Fade, MonoSingleton<LocalizationMGR>.Inst.GetLocalizedString("52"));
                return;
            }
            if (_selection.IsEquippedByIndex(skins, _selectedSkinIndex)) {
                return;
            }
            if (!_selection.IsOwnedByIndex(skins, _selectedSkinIndex)) {
                return;
            }
            // The local equipped id changes before the reply, and the button is hidden while
            // waiting.
            _skinID = skins[_selectedSkinIndex];
            _view.SetActionButton(false, string.Empty, true, false, false);
            WaitingEvent.Trigger(WaitingEventType.StartWaiting, false);
            Singleton<ClientSend>.Inst.SetCharacterSkin(_characterID, skins[_selectedSkinIndex]);
        }

        /// <summary>
        /// Routes an unowned skin to where it can be got: shop, club shop, a season navigation
        /// target or just a source tip.
        /// </summary>
        private void GoAcquire(SkinAcquireInfo acquire) {
            switch (acquire.Type) {
                case SkinAcquireType.Shop:
                    GoShopSkinTab();
                    break;
                case SkinAcquireType.ClubShop: {
                    // Players in a club return to the club screen, others to the shop.
                    var clubDestination = SocietiesDefine.MyClubID > 0
                        ? LobbyTarget.Clubs
                        : LobbyTarget.Shop;
                    LeaveForAcquire(recordReturn: true, clubDestination);
                    OpenClubShop(acquire.ClubShopTab);
                    break;
                }
                case SkinAcquireType.Navigation:
                    // A closed navigation target does not navigate. The action is refreshed, and
                    // if the skin now resolves to no acquisition route, its source tip is shown.
                    if (!ThemeSeasonNavigation.IsOpen(acquire.Navigation, SeasonTime.NowMs())) {
                        RefreshSelectedSkinAction();
                        if (_skinResult.IsValid
                            && !_skinResult.IsOwned
                            && _skinResult.Acquire.Type == SkinAcquireType.None) {
                            ShowSourceTip(_skinResult.Acquire.SourceTipId);
                        }
                        return;
                    }
                    var hasReturn = ThemeSeasonNavigation.TryGetAcquireReturnTarget(acquire.Navigation, out var destination);
                    // LeaveForAcquire runs as the navigation callback, recording a return only
                    // when a return target exists.
                    ThemeSeasonNavigation.Go(acquire.Navigation,
                        () => LeaveForAcquire(hasReturn, destination),
                        msg => TipEvent.Trigger(TipEventType.Fade, msg));
                    break;
                case SkinAcquireType.None:
                    ShowSourceTip(acquire.SourceTipId);
                    break;
            }
        }

        /// <summary>
        /// Opens the club entry first. Without a club it stops there. The race tab opens the race
        /// shop. Otherwise the red dot is marked seen and the club shop opens once it has been
        /// cloned, with the club info captured beforehand.
        /// </summary>
        private static void OpenClubShop(SocietiesShopTab tab) {
            SocietiesEntry.Open();
            if (SocietiesDefine.MyClubID <= 0) {
                return;
            }
            if (tab == SocietiesShopTab.Race) {
                CanvasSocietiesRaceGroup.OpenRaceShop();
                return;
            }
            SocietiesShopRedDot.MarkSeen();
            var info = SocietiesCache.MyInfo;
            Singleton<LobbyCreate>.Inst.CloneSocietiesShop(() => {
                SocietiesShopEvent.Trigger(SocietiesShopEventType.OpenShop, info, null, null, SocietiesShopTab.Club);
            });
        }

        /// <summary>
        /// Shows nothing for a non-positive id or a blank localized text.
        /// </summary>
        private static void ShowSourceTip(int sourceTipId) {
            if (sourceTipId <= 0) {
                return;
            }
            var value = MonoSingleton<LocalizationMGR>.Inst.GetLocalizedString($"{sourceTipId}");
            if (string.IsNullOrWhiteSpace(value)) {
                return;
            }
            TipEvent.Trigger(TipEventType.Fade, value);
        }

        /// <summary>
        /// Starts a try-out fight with the selected skin. A repeat within TryOutGuardTimeout
        /// seconds of the last start is ignored, and ShowCanvas resets the guard. The deck must be
        /// non-empty with positive ids, or a tip is shown. The trial skin, character and try-fight
        /// flag are stored in CacheData before the fight match screen opens.
        /// </summary>
        private void OnTryOut() {
            if (_isEnteringTryOut && Time.unscaledTime - _enterTryOutTime < TryOutGuardTimeout) {
                return;
            }
            if (_tab != Utility.AppearanceTab.Skin) {
                return;
            }
            var cfg = Singleton<CharacterTable>.Inst.FindDataByID(_characterID);
            if (cfg == null) {
                return;
            }
            var skins = cfg.CHARACTERS_SKINS;
            if (_selectedSkinIndex < 0 || _selectedSkinIndex >= skins.Count) {
                return;
            }
            var deck = GetTryOutDeck();
            if (deck.Count == 0 || deck.Exists(id => id <= 0)) {
                TipEvent.Trigger(TipEventType.Fade, MonoSingleton<LocalizationMGR>.Inst.GetLocalizedString(LocKeyMinCards));
                return;
            }
            SoundEvent.Trigger(SoundEventType.PlayButton, SceneType.Lobby, SoundStateType.Effect, "BattleButton");
            Singleton<CacheData>.Inst.TrialSkinID = skins[_selectedSkinIndex];
            Singleton<CacheData>.Inst.RecordTryFightCharacter = _characterID;
            Singleton<CacheData>.Inst.IsEnterSkinTryFight = true;
            Singleton<CacheData>.Inst.SetCardGameType(2);
            _isEnteringTryOut = true;
            _enterTryOutTime = Time.unscaledTime;
            Singleton<BaseCreate>.Inst.CloneFightMatchCharacter(() => {
                FightMatchCharacterEvent.Trigger(FightMatchCharacterEventType.OpenFightMatchCharacter, _characterID, false, false, true, 0, false, 0, deck);
            });
        }

        /// <summary>
        /// Uses a copy of the character's in-use skill set when it has cards, otherwise the default
        /// deck.
        /// </summary>
        private List<int> GetTryOutDeck() {
            var remark = Singleton<CharacterRemarkTool>.Inst.GetCharacterRemarkData(_characterID)?.SkillDatas?.Find(x => x.isUsing);
            if (remark?.SkillList != null && remark.SkillList.Count > 0) {
                return new List<int>(remark.SkillList);
            }
            return Singleton<NewCharacterTool>.Inst.GetDefaultDeckSkills(_characterID);
        }

        /// <summary>
        /// Selects the trial skin if one is set, otherwise the return-focus skin, when it is in the
        /// current character's list on the skin tab. The preview event is deferred one frame.
        /// </summary>
        private void TryFocusTrialSkin() {
            var id = Singleton<CacheData>.Inst.TrialSkinID != 0
                ? Singleton<CacheData>.Inst.TrialSkinID
                : _returnFocusSkinID;
            if (id == 0 || _characterID == 0 || _tab != Utility.AppearanceTab.Skin) {
                return;
            }
            var cfg = Singleton<CharacterTable>.Inst.FindDataByID(_characterID);
            if (cfg == null) {
                return;
            }
            var skins = cfg.CHARACTERS_SKINS;
            var index = skins.IndexOf(id);
            if (index < 0) {
                return;
            }
            _selectedSkinIndex = index;
            for (var i = 0; i < _skinItemList.Count; ++i) {
                _skinItemList[i].SelectCell(i == index, false);
            }
            var result = _selection.Select(skins, index);
            if (!result.IsValid) {
                return;
            }
            FireTrialSkinNextFrameAsync(result.SelectedSkinId).Forget();
            ApplySelectionResult(result, skins.Count);
        }

        /// <summary>
        /// Sends the preview a frame later, but only if the object still exists and the skin is
        /// still the trial or return-focus skin.
        /// </summary>
        private async UniTaskVoid FireTrialSkinNextFrameAsync(int skinId) {
            await UniTask.NextFrame();
            if (this == null || (Singleton<CacheData>.Inst.TrialSkinID != skinId && _returnFocusSkinID != skinId)) {
                return;
            }
            LobbyCharacterEvent.Trigger(Utility.LobbyCharacterEventType.TrialSkin, 0, 0, null, null, null, null, 0, skinId);
        }

        /// <summary>
        /// Switches tabs. The card layout is forced on, because the CloseSetSkinBlock count may not
        /// have finished. Leaving the skin tab hides the source box and try-out button and restores
        /// the equipped skin on the model. Server tabs also request the owned list, whose reply
        /// arrives as ReloadAppearance.
        /// </summary>
        private void OnSelectTab(Utility.AppearanceTab tab) {
            if (_characterID == 0 || tab == _tab) {
                return;
            }
            var previousTab = _tab;
            _tab = tab;
            _tabBar?.SetSelected(tab);
            EnsureCardLayoutEnabled();
            if (tab == Utility.AppearanceTab.Skin) {
                _view.BtnTryOut.SetActive(true);
                LobbyCharacterEvent.Trigger(Utility.LobbyCharacterEventType.PlaySkinPreviewAction);
                RefreshSkinTab();
                return;
            }
            _view.BtnTryOut.SetActive(false);
            HideSourceBox();
            if (previousTab == Utility.AppearanceTab.Skin) {
                RestoreEquippedSkinPreview();
            }
            RefreshAppearanceTab();
            if (AppearanceService.IsServerTab(tab)) {
                AppearanceService.RequestOwnedList();
            }
        }

        /// <summary>
        /// Rebuilds the skin cards around the equipped skin. If that skin is missing, the cards are
        /// shown with no selection and the button is left unchanged.
        /// </summary>
        private void RefreshSkinTab() {
            var cfg = Singleton<CharacterTable>.Inst.FindDataByID(_characterID);
            if (cfg == null) {
                return;
            }
            var skins = cfg.CHARACTERS_SKINS;
            var index = skins.IndexOf(_skinID);
            SetSkinData(skins.Count, index);
            if (index < 0) {
                return;
            }
            _selectedSkinIndex = index;
            var result = _selection.Select(skins, index);
            if (result.IsValid) {
                ApplySelectionResult(result, skins.Count);
            }
        }

        /// <summary>
        /// Only triggers when the previewed skin differs from the equipped one.
        /// </summary>
        private void RestoreEquippedSkinPreview() {
            var cfg = Singleton<CharacterTable>.Inst.FindDataByID(_characterID);
            if (cfg == null) {
                return;
            }
            var skins = cfg.CHARACTERS_SKINS;
            if (_selectedSkinIndex < 0 || _selectedSkinIndex >= skins.Count) {
                return;
            }
            if (skins[_selectedSkinIndex] == _skinID) {
                return;
            }
            LobbyCharacterEvent.Trigger(Utility.LobbyCharacterEventType.TrialSkin, 0, 0, null, null, null, null, 0, _skinID);
        }

        /// <summary>
        /// Reloads the tab's items and picks a selection. With keepSelection, the same item id is
        /// kept if it still exists. Otherwise the equipped item is picked, or index 0 when it is
        /// not found, because Mathf.Max turns -1 into 0. The preview is replayed only when the
        /// selection was not kept.
        /// </summary>
        private void RefreshAppearanceTab(bool keepSelection = false) {
            var keepId = keepSelection && _appearanceSelectedIndex >= 0 && _appearanceSelectedIndex < _appearanceItems.Count
                ? _appearanceItems[_appearanceSelectedIndex].Id
                : -1;
            _appearanceItems = AppearanceService.GetItems(_tab, _characterID);
            var equippedId = AppearanceService.GetEquippedId(_tab, _characterID);
            var keptIndex = keepId < 0 ? -1 : _appearanceItems.FindIndex(x => x.Id == keepId);
            var kept = keptIndex >= 0;
            _appearanceSelectedIndex = kept
                ? keptIndex
                : Mathf.Max(0, _appearanceItems.FindIndex(x => x.Id == equippedId));
            for (var i = 0; i < _skinItemList.Count; ++i) {
                if (i < _appearanceItems.Count) {
                    _skinItemList[i].gameObject.SetActive(true);
                    _skinItemList[i].Index = i;
                    _skinItemList[i].UpdateAppearanceContent(_appearanceItems[i], _characterID, _skinID);
                    _skinItemList[i].SelectCell(i == _appearanceSelectedIndex, false);
                } else {
                    _skinItemList[i].gameObject.SetActive(false);
                }
            }
            RefreshEquippedMarks();
            ApplyAppearanceSelection();
            if (!kept) {
                PlayAppearancePreview();
            }
        }

        /// <summary>
        /// On the skin tab, each card's mark comes from _selection. On other tabs, the equipped
        /// item is marked, or the default item when the equipped id is not listed, or nothing when
        /// neither exists.
        /// </summary>
        private void RefreshEquippedMarks() {
            if (_tab == Utility.AppearanceTab.Skin) {
                var skins = Singleton<CharacterTable>.Inst.FindDataByID(_characterID)?.CHARACTERS_SKINS;
                for (var i = 0; i < _skinItemList.Count; ++i) {
                    _skinItemList[i].SetEquipped(skins != null && _selection.IsEquippedByIndex(skins, i));
                }
                return;
            }
            var equippedId = AppearanceService.GetEquippedId(_tab, _characterID);
            var equippedIndex = _appearanceItems.FindIndex(x => x.Id == equippedId);
            if (equippedIndex < 0) {
                equippedIndex = _appearanceItems.FindIndex(x => x.IsDefault);
            }
            for (var i = 0; i < _skinItemList.Count; ++i) {
                _skinItemList[i].SetEquipped(i == equippedIndex);
            }
        }

        private void OnAppearanceSelected(int index) {
            if (index < 0 || index >= _appearanceItems.Count) {
                return;
            }
            _appearanceSelectedIndex = index;
            for (var i = 0; i < _skinItemList.Count; ++i) {
                _skinItemList[i].SelectCell(i == index, false);
            }
            ApplyAppearanceSelection();
            PlayAppearancePreview();
        }

        /// <summary>
        /// Button states: not owned is disabled with the not-owned label. The equipped default item
        /// shows Equipped, disabled. Another equipped item shows Unequip. Otherwise it shows Equip.
        /// An invalid index hides the button.
        /// </summary>
        private void ApplyAppearanceSelection() {
            if (_appearanceSelectedIndex < 0 || _appearanceSelectedIndex >= _appearanceItems.Count) {
                _view.SetActionButton(false, string.Empty, true, false, false);
                return;
            }
            var item = _appearanceItems[_appearanceSelectedIndex];
            var equippedId = AppearanceService.GetEquippedId(_tab, _characterID);
            if (!item.Owned) {
                _view.SetActionButton(true, MonoSingleton<LocalizationMGR>.Inst.GetLocalizedString(LocKeyNotOwned), false, false, false);
            } else if (item.Id == equippedId) {
                _view.SetActionButton(true, item.IsDefault ? TextAppearanceEquipped : TextAppearanceUnequip, !item.IsDefault, false, false);
            } else {
                _view.SetActionButton(true, TextAppearanceEquip, true, false, false);
            }
            if (_appearanceSelectedIndex == 0 || _appearanceSelectedIndex >= 3) {
                _view.SetScrollNormalizedByIndex(_appearanceSelectedIndex, _appearanceItems.Count);
            }
        }

        /// <summary>
        /// Pressing on the equipped item unequips by sending target 0, except for the default item,
        /// where nothing happens. Server tabs start waiting and rely on a later ReloadAppearance.
        /// Local tabs refresh marks and button only when Equip reports success.
        /// </summary>
        private void OnAppearanceAction() {
            if (_appearanceSelectedIndex < 0 || _appearanceSelectedIndex >= _appearanceItems.Count) {
                return;
            }
            var item = _appearanceItems[_appearanceSelectedIndex];
            if (!item.Owned) {
                return;
            }
            var equippedId = AppearanceService.GetEquippedId(_tab, _characterID);
            if (item.Id == equippedId && item.IsDefault) {
                return;
            }
            var target = item.Id == equippedId ? 0 : item.Id;
            if (AppearanceService.IsServerTab(_tab)) {
                WaitingEvent.Trigger(WaitingEventType.StartWaiting, false);
                AppearanceService.Equip(_tab, _characterID, target);
                return;
            }
            if (!AppearanceService.Equip(_tab, _characterID, target)) {
                return;
            }
            RefreshEquippedMarks();
            ApplyAppearanceSelection();
        }

        /// <summary>
        /// Plays the selected item's preview and loop animations through the shared preview event.
        /// </summary>
        private void PlayAppearancePreview() {
            if (_appearanceSelectedIndex < 0 || _appearanceSelectedIndex >= _appearanceItems.Count) {
                return;
            }
            var item = _appearanceItems[_appearanceSelectedIndex];
            LobbyCharacterEvent.Trigger(
                Utility.LobbyCharacterEventType.PlaySkinPreviewAction,
                perSkinAnimations: item.PreviewAnimation,
                perSkinLoopAnimations: item.PreviewLoopAnimation);
        }

        /// <summary>
        /// Enables and rebuilds the card layout only when it is currently disabled.
        /// </summary>
        private void EnsureCardLayoutEnabled() {
            if (_skinItemList.Count == 0) {
                return;
            }
            var layout = _skinItemList[0].transform.parent.GetComponent<HorizontalLayoutGroup>();
            if (layout == null || layout.enabled) {
                return;
            }
            layout.enabled = true;
            LayoutRebuilder.ForceRebuildLayoutImmediate(layout.GetComponent<RectTransform>());
        }

        /// <summary>
        /// ShowCanvas runs first, and only then is the panel marked open, which enables resyncs and
        /// focuses the trial or return skin.
        /// </summary>
        private void OpenSkinPanel() {
            ShowCanvas();
            _isOpenSkinInfo = true;
            RefreshSelectedSkinAction();
            TryFocusTrialSkin();
        }

        /// <summary>
        /// Copies the cached ownership list into _selection, so cards and buttons reflect it.
        /// </summary>
        private void SyncOwnedSkinsFromCache() {
            _skinListInfo = Singleton<CacheData>.Inst.SkinListInfo;
            StoreSkinOwnedSync.Sync(_skinListInfo, _selection);
        }

        /// <summary>
        /// Created per show by ResetCts and cancelled on hide. It only guards the delayed block
        /// hide.
        /// </summary>
        private CancellationTokenSource _cts;

        private void ResetCts() {
            CancelCts();
            _cts = new CancellationTokenSource();
        }

        private void CancelCts() {
            if (_cts == null) {
                return;
            }
            _cts.Cancel();
            _cts.Dispose();
            _cts = null;
        }
    }
}
