/*
 * Drives the in-game settings overlay, which holds a return/give-up button, a rules button and an
 * emoji chat panel whose eight slot actors send emotes through a callback to this controller. The
 * base-class hooks build the UI, wire the clicks, subscribe to EventMGR and set the starting
 * state. After that, game and tutorial events decide which buttons are visible and when the emoji
 * panel resets. Sending an emoji stamps it with a sequence key and locks every slot until a
 * UserEmoji or UserEmojiFailed event carrying that key arrives, or until a timed Invoke of
 * ClearEmojiLock unlocks them. Give-up is sent only after a short cancellable delay, and result,
 * reset, room-exit and destroy paths cancel it through one shared CancellationTokenSource.
 */
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using QUAMEDOR;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Utility.Event;
using Utility.Localization;
using Utility.Other;
using Utility.Singleton;
using Utility.UI;

namespace Utility
{
    /// <summary>
    /// Handles user interactions within the game setting canvas, including exit, conditions, and emote functionalities.
    /// </summary>
    public class CanvasGameSetting : BaseUIController, IEventListener<BaseTutorialEvent>, IEventListener<GameEvent>
    {
        /// <summary>
        /// Number of emoji slots: InitializeUI expects objects named btn_Emoji_1 through
        /// btn_Emoji_8, and UpdateEmojiData fills at most this many.
        /// </summary>
        private const int TOTAL_EMOJI_COUNT = 8;
        /// <summary>
        /// Short cooldown applied after a matching UserEmoji event confirms the send.
        /// </summary>
        private const float EMOJI_LOCK_DURATION_SEC = 1.0f;
        /// <summary>
        /// Longer wait applied right after sending; if no matching reply arrives in time, the slots
        /// unlock anyway.
        /// </summary>
        private const float EMOJI_RESPONSE_TIMEOUT_SEC = 5.0f;
        private const int GIVEUP_DELAY_MS = 500;
        private const string NODE_CHAT_RESULT_ICON = "img_ChatResult";
        private GameObject _btnReturn;
        private GameObject _btnConditions;

        private GameObject _btnBlock;
        private Image _btnChat;
        private GameObject _imgChatResult;
        private Color _btnChatColor;
        private GameObject _emojiLayout;
        private RectTransform[] _emojiRects;
        private List<SendEmojiActor> _sendEmojiActors = new List<SendEmojiActor>();
        private bool _isEmojiPanelOpen = false;
        /// <summary>
        /// Blocks repeat clicks in OnClickReturn; it is cleared on UserReset, TableFight and
        /// UserGiveupFailed.
        /// </summary>
        private bool _isReturning = false;
        /// <summary>
        /// Increasing counter, so each send gets a new key such as "emoji_3", and a late reply to
        /// an earlier send no longer matches _pendingEmojiKey.
        /// </summary>
        private int _emojiSendSeq;
        /// <summary>
        /// Key of the emoji request awaiting a reply. It is null when nothing is pending, and
        /// IsPendingEmojiResponse then returns false for every event.
        /// </summary>
        private string _pendingEmojiKey;
        /// <summary>
        /// Source for the give-up delay in progress, or null when none is running; CancelGiveup or
        /// OnClickReturn disposes it, whichever finishes with it first.
        /// </summary>
        private CancellationTokenSource _giveupCts;
        
        #region IEventListener

        /// <summary>
        /// Handles events from the GameProcess, particularly for managing slot game states
        /// </summary>
        /// <param name="events">Game events with associated type and objects</param>
        public void OnEventTrigger(GameEvent events)
        {
            // Each case restores the widgets for one game phase. Cases with empty bodies are
            // listed but change nothing here.
            switch (events.Type)
            {
                // A reset clears the return guard, any pending give-up and the emoji lock before
                // visibility is recomputed and the slots are reloaded.
                case GameEventType.UserReset:
                    _isReturning = false;
                    CancelGiveup();
                    ClearEmojiLock();
                    UpdateReturnButtonVisibility();
                    UpdateConditionsButtonVisibility();
                    UpdateEmoji();
                    break;
                case GameEventType.TableInit:
                    SetResultChatIcon(false); // TableInit 시점에도 결과 상태에서 벗어나야 한다.
                    UpdateReturnButtonVisibility();
                    UpdateConditionsButtonVisibility();
                    UpdateEmoji();
                    break;
                case GameEventType.TableFight:
                    _isReturning = false;
                    UpdateReturnButtonVisibility();
                    UpdateConditionsButtonVisibility();
                    UpdateEmoji();
                    break;
                // The buttons are hidden directly instead of recomputed. A give-up still inside
                // its delay is cancelled so it is not sent after the result.
                case GameEventType.TableResult:
                    CancelGiveup();
                    _btnReturn.SetActive(false);
                    _btnConditions.SetActive(false);
                    SetResultChatIcon(true); // 결과 화면에서는 Emoji 대신 일러스트 표시
                    break;
                case GameEventType.UserGiveup:
                    break;
                case GameEventType.UserGiveupFailed:
                    _isReturning = false;
                    break;
                case GameEventType.QuitRoom:
                    CancelGiveup();
                    _btnConditions.SetActive(false);
                    SetResultChatIcon(false);
                    ResetEmojiPanel();
                    ClearEmojiLock();
                    break;
                case GameEventType.UserEmoji:
                    // A matching confirmation clears the key first, so a duplicate echo cannot
                    // match again. LockSendEmoji then replaces the 5-second timeout with the
                    // 1-second cooldown. When the condition fails, the key stays set and the
                    // original timeout still runs.
                    if (!IsPVEMode() && !TutorialData.Inst.IsTutorial && IsPendingEmojiResponse(events))
                    {
                        _pendingEmojiKey = null;
                        LockSendEmoji();
                        ResetEmojiPanel();
                    }
                    break;
                case GameEventType.UserEmojiFailed:
                    // A matching failure unlocks at once instead of waiting out the timeout.
                    if (IsPendingEmojiResponse(events))
                    {
                        ClearEmojiLock();
                    }
                    break;
                case GameEventType.ResultButtonShow:
                    break;
                case GameEventType.ResultFractionDone:
                    break;
            }
        }

        public void OnEventTrigger(BaseTutorialEvent events)
        {
            switch (events.Type)
            {
                case BaseTutorialType.StartBaseTutorial:
                    // The hide is followed by a recompute. In a tutorial the button stays hidden;
                    // outside one with EnterRecord set, the recompute leaves the button alone, so
                    // this hide stands.
                    _btnReturn.SetActive(false);
                    UpdateReturnButtonVisibility();
                    UpdateConditionsButtonVisibility();
                    break;
            }
        }

        #endregion

        #region Initialize - UI, Component, Event

        /// <summary>
        /// Initializes the UI components for the game setting canvas. This method sets up all UI buttons and events in the settings 
        /// </summary>
        protected override void InitializeUI()
        {
            base.InitializeUI();

            _btnReturn = Utilities.Select(RootTransformCache, transform, "btn_Return");
            _btnConditions = Utilities.Select(RootTransformCache, transform, "btn_Conditions");

            _btnBlock = Utilities.Select(RootTransformCache, transform, "btn_Block");
            _btnChat = Utilities.Select(RootTransformCache, transform, "btn_Chat").GetComponent<Image>();
            // Keeps the original tint so SetResultChatIcon can restore it after turning the image
            // clear.
            _btnChatColor = _btnChat.color;
            // The result icon is optional. A missing node leaves this field null, and
            // SetResultChatIcon then does nothing.
            _imgChatResult = _btnChat.transform.Find(NODE_CHAT_RESULT_ICON)?.gameObject;
            _emojiLayout = Utilities.Select(RootTransformCache, transform, "EmojiLayout");
            _emojiRects = new RectTransform[TOTAL_EMOJI_COUNT];
            for (int i = 0; i < TOTAL_EMOJI_COUNT; i++)
            {
                string gameObjectName = $"btn_Emoji_{i + 1}";
                // Index i maps to btn_Emoji_{i+1}, so index 0 is btn_Emoji_1. Its actor is added
                // at the same position, which keeps _emojiRects and _sendEmojiActors aligned for
                // UpdateEmojiData.
                _emojiRects[i] = Utilities.Select(RootTransformCache, transform, gameObjectName)
                    .GetComponent<RectTransform>();
                SendEmojiActor actor = _emojiRects[i].GetComponent<SendEmojiActor>();
                // Routing actor clicks through SendEmoji lets this controller attach the sequence
                // key and lock every slot at once.
                actor.SetOnSend(SendEmoji);
                _sendEmojiActors.Add(actor);
            }
        }

        /// <summary>
        /// Initializes click event handlers for the UI elements in the game settings. This method adds click events to buttons using the ClickEventWithSound class, 
        /// </summary>
        protected override void InitializeUIClickEvent()
        {
            base.InitializeUIClickEvent();
            _btnReturn.AddComponent<ClickEventWithSound>().OnClickCall = OnClickReturn;
            _btnConditions.AddComponent<ClickEventWithSound>().OnClickCall = OnClickConditions;

            _btnChat.gameObject.AddComponent<ClickEventWithSound>().OnClickCall = OnClickEmojiToggle;
            // The block is active only while the panel is open, so clicking it toggles the panel
            // closed.
            _btnBlock.AddComponent<ClickEventWithSound>().OnClickCall = OnClickEmojiToggle;
        }
        
        /// <summary>
        /// Registers the event listener for various game events. This method subscribes to events such as BaseTutorialEvent, GameEvent
        /// </summary>
        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            
            EventMGR.Subscribe<BaseTutorialEvent>(this);
            EventMGR.Subscribe<GameEvent>(this);
        }

        /// <summary>
        /// Unregisters event listeners for specific game events. This method is responsible for removing the subscription
        /// </summary>


        protected override void UnregisterEvent()
        {
            base.UnregisterEvent();
            
            EventMGR.UnSubscribe<BaseTutorialEvent>(this);
            EventMGR.UnSubscribe<GameEvent>(this);
        }

        /// <summary>
        /// Initializes and sets up the necessary UI components and data for game settings. This method handles
        /// </summary>
        protected override void InitializeData()
        {
            base.InitializeData();

            // 버튼을 처음에 비활성화 상태로 만들어 username 바에 이벤트를 받아 올바른 화면을 띄우는 용도
            _btnChat.gameObject.SetActive(false);
            SetResultChatIcon(false);
            // Sets the button straight from ShouldShowReturnButton, without the tutorial check
            // used in UpdateReturnButtonVisibility; later events recompute it.
            _btnReturn.SetActive(ShouldShowReturnButton());
            UpdateConditionsButtonVisibility();
            ResetEmojiPanel();
            ResetActor();
            // Cancels any leftover unlock timer and unlocks every slot so the screen starts able
            // to send.
            ClearEmojiLock();
        }

        private void SetResultChatIcon(bool isResult)
        {
            // Both references are required; without the icon node the chat button keeps its normal
            // look.
            if (_imgChatResult == null || _btnChat == null) return;

            _imgChatResult.SetActive(isResult);
            // Color.clear makes the chat image transparent so only the result icon shows; the
            // stored color brings the image back.
            _btnChat.color = isResult ? Color.clear : _btnChatColor;
        }

        private void UpdateEmoji()
        {
            // Order matters here. The panel closes, every actor is blanked, then UpdateEmojiData
            // sets data only on the slots it keeps visible.
            ResetEmojiPanel();
            ResetActor();
            UpdateEmojiData();
        }

        private void LockSendEmoji()
        {
            foreach (SendEmojiActor actor in _sendEmojiActors)
            {
                actor.Lock(true);
            }

            // Cancelling first keeps only one unlock timer alive, so an older timer cannot unlock
            // the slots early.
            CancelInvoke(nameof(ClearEmojiLock));
            Invoke(nameof(ClearEmojiLock), EMOJI_LOCK_DURATION_SEC);
        }

        private void SendEmoji(string emojiName)
        {
            // The counter increments before the key is built, so no two sends share a key.
            _emojiSendSeq++;
            _pendingEmojiKey = $"emoji_{_emojiSendSeq}";
            // The matching reply event is expected to carry this key in its "s" field, which
            // IsPendingEmojiResponse compares.
            ClientSend.Inst.UserEmoji(emojiName, _pendingEmojiKey);
            foreach (SendEmojiActor actor in _sendEmojiActors)
            {
                actor.Lock(true);
            }

            CancelInvoke(nameof(ClearEmojiLock));
            // If neither a matching UserEmoji nor a matching UserEmojiFailed event arrives within
            // 5 seconds, ClearEmojiLock drops the key and unlocks the slots.
            Invoke(nameof(ClearEmojiLock), EMOJI_RESPONSE_TIMEOUT_SEC);
        }

        private bool IsPendingEmojiResponse(GameEvent events)
        {
            if (_pendingEmojiKey == null) return false;

            // A missing payload or field yields null, which never equals the non-null pending key.
            string eventKey = (string)events.JObject?["s"];
            return eventKey == _pendingEmojiKey;
        }

        private void ClearEmojiLock()
        {
            // Also stops any scheduled call to itself, so an event-driven clear cancels the
            // pending timeout.
            CancelInvoke(nameof(ClearEmojiLock));
            _pendingEmojiKey = null;
            UnLockSendEmoji();
        }

        private void UnLockSendEmoji()
        {
            foreach (SendEmojiActor actor in _sendEmojiActors)
            {
                actor.Lock(false);
            }
        }

        private async void OnClickReturn()
        {
            if (_isReturning) return; // 용사의 신전 쉘 진입 중 중복 호출 차단
            if (CanvasAutoFight.IsAutoRunning) return;
            // Set before the await, so a second click during the delay is rejected.
            _isReturning = true;

            // AutoSkill Record
            if (CacheData.Inst.EnterRecord)
            {
                // With EnterRecord set, the room is left at once with no server give-up. Recording
                // stops, skills and packets are cleared, the flag is reset, then QuitRoom fires.
                RecordEvent.Trigger(RecordEventType.Quit);
                CharacterSkillEvent.Trigger(CharacterSkillEventType.ClearAll);
                RecordEvent.Trigger(RecordEventType.ClearAllPackets);

                CacheData.Inst.EnterRecord = false;

                SoundMGR.Inst.StopTrack(SoundMGR.SoundManagerTracks.Sound3);
                SoundMGR.Inst.PauseTrack(SoundMGR.SoundManagerTracks.Sound2);

                GameEvent.Trigger(GameEventType.QuitRoom);
            }
            else
            {
                // 즉시 서버로 giveup을 보내면 random 결과(Draw/패배)가 미리 결정되어
                // 사용자가 뒤로가기로 숙고할 기회를 잃음. 500ms 숙고 딜레이 후 전송.
                CancelGiveup();
                // Linked to the destroy token, so destroying this object also cancels the delay.
                // CancelGiveup above discards any earlier source first.
                _giveupCts = CancellationTokenSource.CreateLinkedTokenSource(SafeGetDestroyToken());
                // This local copy is kept because CancelGiveup may clear or replace the field
                // during the await. The identity check below then tells whether this code still
                // owns the source.
                var cts = _giveupCts;
                // The Realtime delay ignores time scale. SuppressCancellationThrow returns true on
                // cancellation instead of throwing.
                bool canceled = await UniTask.Delay(GIVEUP_DELAY_MS, DelayType.Realtime,
                    PlayerLoopTiming.Update, cts.Token).SuppressCancellationThrow();
                // If CancelGiveup already ran, it has disposed and cleared the source, so disposal
                // happens here only when the field still holds cts.
                if (ReferenceEquals(_giveupCts, cts))
                {
                    _giveupCts = null;
                    cts.Dispose();
                }

                // A cancelled delay sends nothing, and _isReturning stays as it is until a later
                // event resets it.
                if (canceled) return;

                // A null account is sent as an empty string.
                ClientSend.Inst.UserGiveup(GameData.Inst.UserPlayerData.Account ?? "");
            }
        }

        private void CancelGiveup()
        {
            // Does nothing when no delay is pending, so every reset path can call it.
            if (_giveupCts == null) return;
            _giveupCts.Cancel();
            _giveupCts.Dispose();
            _giveupCts = null;
        }

        private void OnClickConditions()
        {
            GameRuleTipEvent.Trigger(GameRuleTipEventType.ShowCanvas);
        }

        /// <summary>
        /// Toggles the visibility of the conditions button.
        /// Conditions are hidden when no game rules exist for the current state.
        /// </summary>
        private void UpdateConditionsButtonVisibility()
        {
            _btnConditions.SetActive(HasRuleToShow());
        }

        /// <summary>
        /// Whether the game has at least one rule to display in the conditions modal.
        /// Tutorial always hides the button (per product policy — tutorial has no rule panel).
        /// For regular games, rules are tied to the current scene ID via SceneTable.
        /// </summary>
        private static bool HasRuleToShow()
        {
            if (TutorialData.Inst.IsTutorial) return false;

            int gameType = CacheData.Inst.GetCardGameType();
            switch (gameType)
            {
                case (int)CardGameTypeEnum.MainlandPk:
                case (int)CardGameTypeEnum.CharacterStoryPk:
                    // The button shows only when the current scene has at least one rule; an empty
                    // list hides it.
                    return SceneTable.Inst.GetRules(GameData.Inst.SceneID).Count > 0;
                default:
                    return false;
            }
        }

        private void OnClickEmojiToggle()
        {
            // The flag flips first, and the block and layout follow its new value.
            _isEmojiPanelOpen = !_isEmojiPanelOpen;

            _btnBlock.SetActive(_isEmojiPanelOpen);

            if (_isEmojiPanelOpen)
            {
                OpenEmojiPanel();
            }
            else
            {
                CloseEmojiPanel();
            }
        }

        private bool ShouldShowReturnButton()
        {
            // Outside the Prd environment the button always shows. In Prd it shows for game type
            // 2, for friend PK, or for the room types IsProdReturnPveRoom accepts.
            return Environment.Prd != StaticData.Inst.Environment
                   || CacheData.Inst.GetCardGameType() == 2
                   || GameData.Inst.IsFriendPK
                   || IsProdReturnPveRoom(CacheData.Inst.GetCardGameType());
        }

        private static bool IsProdReturnPveRoom(int gameType)
        {
            // Accepts MainlandPk, CharacterStoryPk, 6 or 7, and only while no guide is running.
            bool isTargetMode = gameType == (int)CardGameTypeEnum.MainlandPk || gameType == (int)CardGameTypeEnum.CharacterStoryPk || gameType == 6 || gameType == 7;
            return isTargetMode && !CacheData.Inst.IsGuideRunning;
        }

        private void UpdateReturnButtonVisibility()
        {
            // A tutorial hides the button regardless of the other conditions. Outside a tutorial
            // with EnterRecord set, the button's current state is left unchanged.
            if (TutorialData.Inst.IsTutorial)
            {
                _btnReturn.SetActive(false);
            }
            else if (!CacheData.Inst.EnterRecord)
            {
                _btnReturn.SetActive(ShouldShowReturnButton());
            }

            // Chat is hidden in a tutorial, with EnterRecord set, and for every type IsPVEMode
            // lists. Hiding it also hides an open layout without clearing _isEmojiPanelOpen.
            bool canShowChatButton = !CacheData.Inst.EnterRecord && !TutorialData.Inst.IsTutorial && !IsPVEMode();
            _btnChat.gameObject.SetActive(canShowChatButton);
            if (_emojiLayout != null)
            {
                _emojiLayout.SetActive(canShowChatButton && _isEmojiPanelOpen);
            }
        }

        private static bool IsPVEMode()
        {
            // ReSharper disable once InconsistentNaming
            int gameType = CacheData.Inst.GetCardGameType();
            // These types also decide whether a matching UserEmoji event applies the cooldown.
            switch (gameType)
            {
                case 2:
                case (int)CardGameTypeEnum.GroupMatch:
                case (int)CardGameTypeEnum.MainlandPk:
                case (int)CardGameTypeEnum.CharacterStoryPk:
                case 6:
                case 7:
                case 9:
                    return true;
            }

            return false;
        }

        private void ResetEmojiPanel()
        {
            CloseEmojiPanel();
            // Clearing the flag and hiding the block together means the next toggle opens the
            // panel.
            _isEmojiPanelOpen = false;
            _btnBlock.SetActive(false);
        }

        private void UpdateEmojiData()
        {
            int characterID = GameData.Inst.UserPlayerData.CharacterID;
            // Asks for up to TOTAL_EMOJI_COUNT slots for the current character; a null result
            // leaves every slot hidden.
            List<EmojiData> emojiSlots = CharacterRemarkTool.Inst.GetAccountEmojiSlots(characterID, TOTAL_EMOJI_COUNT);
            List<EmojiData> emojiData = new List<EmojiData>();
            if (emojiSlots != null)
            {
                foreach (EmojiData emoji in emojiSlots)
                {
                    // Entries are skipped if null, not playable, of PrizeType "Emoji", or with no
                    // positive character ID. The survivors are packed to the front, so each
                    // skipped entry shifts the later ones left.
                    if (emoji == null) continue;
                    if (!ItemTable.IsPlayableEmojiTarget(emoji.TargetID)) continue;
                    if (emoji.PrizeType == "Emoji") continue;
                    if (ItemTable.GetEmojiCharacterID(emoji.TargetID) <= 0) continue;

                    emojiData.Add(emoji);
                }
            }

            for (int i = 0; i < TOTAL_EMOJI_COUNT; i++)
            {
                // For example, three kept entries fill slots 0–2 and hide slots 3–7, and entries
                // beyond the eighth are ignored.
                bool hasData = i < emojiData.Count;
                _emojiRects[i].gameObject.SetActive(hasData);
                if (hasData)
                {
                    _sendEmojiActors[i].SetData(emojiData[i]);
                }
            }
        }
        
        /// <summary>
        /// Closes the emoji panel by setting the emoji layout to inactive.
        /// </summary>
        private void CloseEmojiPanel()
        {
            _emojiLayout.SetActive(false);
        }

        /// <summary>
        /// Opens the emoji layout panel in the user interface.
        /// </summary>
        /// <remarks>
        /// This method activates the emoji layout, making it visible to the user.
        /// </remarks>
        private void OpenEmojiPanel()
        {
            _emojiLayout.SetActive(true);
        }

        private void ResetActor()
        {
            foreach (SendEmojiActor actor in _sendEmojiActors)
            {
                // Clears each actor's data and restores its default sprite, so stale emojis never
                // show in hidden or refilled slots.
                actor.Reset();
            }
        }

        protected override void OnDestroy()
        {
            // Cancels and disposes any pending give-up delay before the base teardown runs.
            CancelGiveup();
            base.OnDestroy();
        }

        #endregion
    }
}
