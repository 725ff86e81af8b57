/*
 * Applies the server's reset snapshot and decides whether the battle resumes, waits for the next
 * round or ends. Each Process call bumps _roundEndWaitSeq, which stops any running next-round
 * wait, and clears any position-state hold. A successful snapshot outside the waiting cases is
 * copied into CacheData and GameData. SetTableInfo then applies the table info and calls back to
 * publish the UserReset, background, board state and position state events. While that apply runs,
 * a hold keyed by the same sequence lets other code park incoming position-state packets through
 * TryHoldPosState, and the callback replays them after the snapshot. Between-rounds and round-end
 * snapshots in group or club race group matches instead start WaitNextRoundAsync, which returns to
 * the lobby after 15 connected seconds without new round data.
 */
using Cysharp.Threading.Tasks;
using Public;
using Utility;
using Utility.Singleton;
using Newtonsoft.Json.Linq;
using Public.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QUAMEDOR
{
    public class UserResetComment : IPacketHandler
    {
        /// <summary>
        /// A hold copies the value of _roundEndWaitSeq, which is at least 1 once Process has run,
        /// so a non-zero value also identifies which reset owns the hold.
        /// </summary>
        private static int _posStateHoldSeq; // Reset 的保留序號；0 = 無保留
        /// <summary>
        /// With 0.5-second steps, the limit is reached after 30 consecutive connected steps.
        /// </summary>
        private const float RoundEndWaitLimitSec = 15f;
        private const float RoundEndWaitStepSec = 0.5f;
        /// <summary>
        /// A wait loop captures this value when it starts and ends silently as soon as the value
        /// changes.
        /// </summary>
        private static int _roundEndWaitSeq;
        /// <summary>
        /// Filled only while a hold is active, then replayed in arrival order by FlushPosStateHold.
        /// </summary>
        private static readonly List<TablePosState> _heldPosStates = new List<TablePosState>();

        public void Process(JObject data)
        {
            var info = data.ToObject<UserResetInfo>();

            _roundEndWaitSeq++; // 任何 Reset 處理都作廢尚在等待中的下一回合等待
            // Clearing the hold here makes any earlier reset's pending callback see a mismatched
            // sequence, so that callback neither pushes its snapshot position state nor flushes.
            CancelPosStateHold();

            if (info.e == 0 && info.ErrString == "")
            {
                AnalyticsBattleTracker.OnUserReset(info.TableState);
                var betweenRoundsReconnect = ReconnectComment.IsBetweenRounds();
                // A reconnect between rounds with a between-rounds table state only restores bot
                // names and waits; no snapshot data is applied.
                if (betweenRoundsReconnect && IsBetweenRoundsTableState(info.TableState))
                {
                    BotNickNameTool.RestoreMatch();
                    WaitNextRoundAsync(_roundEndWaitSeq).Forget();
                    return;
                }

                // A qualifying round end in a group or club race group match waits for the next
                // round; other round ends fall through to the lobby branch below.
                if (info.TableState == "TableRoundEnd" && ShouldWaitNextRound(info.MatchType))
                {
                    BotNickNameTool.RestoreMatch();
                    WaitNextRoundAsync(_roundEndWaitSeq).Forget();
                    return;
                }

                if (info.TableState == "TableRoundEnd")
                {
                    ReconnectComment.BattleEndedBackToLobby(true);
                    if (!CacheData.Inst.GoLobby)
                    {
                        // UserQuit is sent only when the client is not already heading to the
                        // lobby.
                        ClientSend.Inst.UserQuit("");
                    }
                    GameEvent.Trigger(GameEventType.QuitRoom);
                    return;
                }

                if (info.TableState == "TableRoundInit" && info.MatchType == (int)CardGameTypeEnum.MainlandPk)
                {
                    CanvasStartFightEvent.Trigger(CanvasStartFightEventType.ShowCanvas);
                }

                //對戰資訊
                RoomGroupMatch roomObj = info.MatchType == (int)CardGameTypeEnum.ClubRaceGroup && info.RoomCRG != null
                    ? info.RoomCRG
                    : info.RoomGroupMatch;

                // Club race group snapshots use RoomCRG when it is present, otherwise
                // RoomGroupMatch. The result may be null, hence the null-conditional call below.
                CacheData.Inst.RoomGroupMatch = roomObj;
                CacheData.Inst.TableAnimation = info.TableAnimation;
                GameData.Inst.OverTimeArgs = info.TableFight.OverTimeArgs;
                BotNickNameTool.RestoreMatch();
                // Without TableInit, the round ID becomes 0 and the players become null.
                BotNickNameTool.ApplyTableInit(
                    info.TableInit?.RoundID ?? 0L,
                    info.TableInit?.Players,
                    info.MatchType);
                roomObj?.ApplyBotNames();
                GameData.Inst.TableInitInfo = info.TableInit;
                if (info.MatchType == (int)CardGameTypeEnum.ClubRaceGroup)
                {
                    CacheData.Inst.ClubRaceGroupBattleStarted = true;
                }
                // A non-empty inviter account marks a friend match; a missing TableInit clears the
                // flag.
                if (info.TableInit != null && info.TableInit.FriendInviterAccount != "")
                {
                    GameData.Inst.IsFriendPK = true;
                }
                else
                {
                    GameData.Inst.IsFriendPK = false;
                }

                // Chapter keys take priority over the server's MatchType: a main chapter key
                // forces MainlandPk, otherwise a character chapter key forces CharacterStoryPk.
                if (info.TableInit != null && info.TableInit.ChapterMainKey != "")
                {
                    CacheData.Inst.SetCardGameType((int)CardGameTypeEnum.MainlandPk);
                }
                else if (info.TableInit != null && info.TableInit.ChapterCharacterKey != "")
                {
                    CacheData.Inst.SetCardGameType((int)CardGameTypeEnum.CharacterStoryPk);
                }
                else
                {
                    CacheData.Inst.SetCardGameType(info.MatchType);
                }

                GameData.Inst.SceneID = info.SceneID;
                GameData.Inst.ClubDayBossID = info.ClubDayBossID;
                GameData.Inst.ClubWeekBossID = info.ClubWeekBossID;

                if (betweenRoundsReconnect)
                {
                    // Runs before the table apply, so the position is already Game when the reset
                    // events fire.
                    ResumeRoundFromBetweenRounds();
                }

                // If the game scene is not built yet, only the cached data above is updated and no
                // events are sent.
                if (GameCreate.Inst.IsCreateFinish)
                {
                    // The hold starts before SetTableInfo, so position-state packets that arrive
                    // during the apply are parked instead of being applied early.
                    int holdSeq = BeginPosStateHold();
                    GameData.Inst.SetTableInfo(
                    info.TableInit,
                    () =>
                    {
                        // False when a newer reset or a cancel has changed the hold sequence since
                        // this apply began; the snapshot position state is then skipped as stale.
                        bool released = holdSeq == _posStateHoldSeq;
                        try
                        {
                            // info is the 24th positional argument, which is the userResetInfo
                            // parameter.
                            GameEvent.Trigger(GameEventType.UserReset, QuitRoomType.Null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, info);
                            GameBackgroundEvent.Trigger(GameBackgroundEventType.LoadBG, GameData.Inst.SceneID);
                            if (info.TableBoardstate != null)
                            {
                                GameEvent.Trigger(GameEventType.TableBoardstate, QuitRoomType.Null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, info.TableBoardstate);
                            }
                            // Pushed only when this hold is still current and the snapshot has
                            // players; its time arguments are first converted against the current
                            // server time.
                            if (released && info.TablePosstate?.Players != null && info.TablePosstate.Players.Count > 0)
                            {
                                GameEvent.Trigger(GameEventType.TablePosState, QuitRoomType.Null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, ToRemainingPosState(info.TablePosstate));
                            }
                        }
                        finally
                        {
                            // finally makes sure held packets are flushed, or discarded if stale,
                            // even when an event handler throws.
                            FlushPosStateHold(holdSeq);
                        }
                    },
                    ResetCharacterStatus
                    );
                }
            }
            else
            {
                // Any error code or error text on the reset reply ends the battle here.
                HandleResetFailed(info);
            }
        }

        /// <summary>
        /// 重連收到 Reset 後重置角色顯示狀態。
        /// </summary>
        static void ResetCharacterStatus()
        {
            
            // New empty dictionaries replace the kept buffs instead of clearing the old ones.
            GameData.Inst.UserKeepBuffReleaseID = new Dictionary<int, BuffClass>();
            GameData.Inst.PlayerKeepBuffReleaseID = new Dictionary<int, BuffClass>();
            CharacterFormSkin.ClearLayerStacks();
            DeafenController.Reset();

            // Both seats are reset the same way, whatever players the snapshot holds.
            foreach (var posID in new[] { "1p", "2p" })
            {
                // 解除 1P/2P 的暈眩/睡眠表現
                GameCharacter.GameCharacterEvent.Trigger(
                    GameCharacter.GameCharacterEventType.ResetStun, false, GameCharacter.EnergyBarPowerType.Basic, null, false, false, posID);
                GameCharacter.GameCharacterEvent.Trigger(
                    GameCharacter.GameCharacterEventType.ResetSleep, false, GameCharacter.EnergyBarPowerType.Basic, null, false, false, posID);
            }

            // Read before Initialize, so the state from before the reset decides which seats get
            // an Idle skill event.
            bool user1IsSkillAction = CharacterUserStatus.Inst.IsStun() || CharacterUserStatus.Inst.IsSleep();
            bool user2IsSkillAction = CharacterEnemyStatus.Inst.IsStun() || CharacterEnemyStatus.Inst.IsSleep();

            CharacterUserStatus.Inst.Initialize();
            CharacterEnemyStatus.Inst.Initialize();

            if (user1IsSkillAction)
                CharacterSkillEvent.Trigger(CharacterSkillEventType.Idle, 0, 0, 0, 0, true, "1p");

            if (user2IsSkillAction)
                CharacterSkillEvent.Trigger(CharacterSkillEventType.Idle, 0, 0, 0, 0, true, "2p");

            // 清掉技能特效
            CharacterSkillEvent.Trigger(CharacterSkillEventType.ClearBuffEffect);

            GameData.Inst.AnomalyTimer = new Dictionary<int, AnomalyStateTimeInfo>();
        }

        /// <summary>
        /// 位置狀態重推前，把時間參數 [1] 換算為距 [2]（時間點）的剩餘時間，最小為 0。
        /// </summary>
        static TablePosState ToRemainingPosState(TablePosState snapshot)
        {
            // This one server time stamp serves as now for every entry.
            long now = MonoSingleton<GeneralServiceLocator>.Inst
                .GetService<Public.Tools.ServerTimeStamp>().GetTimeStamp();
            for (int i = 0; i < snapshot.Players.Count; i++)
            {
                var statusList = snapshot.Players[i]?.PosStateInfo;
                if (statusList == null) continue;
                for (int j = 0; j < statusList.Count; j++)
                {
                    var conditions = statusList[j]?.Status;
                    if (conditions == null) continue;
                    for (int k = 0; k < conditions.Count; k++)
                    {
                        var timeArgs = conditions[k]?.TimeArgs;
                        // Entries with fewer than three time arguments are left unchanged.
                        if (timeArgs == null || timeArgs.Count < 3) continue;
                        // Only entries whose [0] and [2] are positive are rewritten. For example,
                        // [2] = 10000 and now = 9400 give [1] = 600, while any now past [2] gives
                        // 0.
                        if (timeArgs[0] > 0 && timeArgs[2] > 0)
                            timeArgs[1] = Math.Max(0L, timeArgs[2] - now);
                    }
                }
            }
            // The snapshot is modified in place, and the same object is returned.
            return snapshot;
        }

        // 啟動：重置套用期間的 pos 時序狀態入保留槽
        static int BeginPosStateHold()
        {
            // Clears packets from any earlier hold, so they are never flushed with this one.
            _heldPosStates.Clear();
            _posStateHoldSeq = _roundEndWaitSeq; // 對齊等待作廢，共用一個 seq
            return _posStateHoldSeq;
        }

        // true：已截走（交由 flush 於 reset 套用後推送）；false 無 hold，呼叫端照常推送
        public static bool TryHoldPosState(TablePosState info)
        {
            // Returns false when there is no hold; callers then push the packet themselves.
            if (_posStateHoldSeq == 0)
                return false;
            _heldPosStates.Add(info);
            return true;
        }

        // reset 套用後依序推送保留的位置狀態；過期 seq 直接捨棄
        static void FlushPosStateHold(int seq)
        {
            // A zero or outdated seq means another reset or a cancel took over. Nothing is pushed,
            // and the newer hold's list is left alone.
            if (seq == 0 || seq != _posStateHoldSeq)
                return;
            // Copied before CancelPosStateHold clears the list. Ending the hold first also means
            // that handlers of these events that call TryHoldPosState get false and push directly.
            var held = new List<TablePosState>(_heldPosStates);
            CancelPosStateHold();
            foreach (var info in held)
            {
                GameEvent.Trigger(GameEventType.TablePosState, QuitRoomType.Null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, info);
            }
        }

        // 關閉 hold
        public static void CancelPosStateHold()
        {
            _posStateHoldSeq = 0;
            _heldPosStates.Clear();
        }

        // Reset 失敗關閉戰鬥畫面並回大廳。
        static void HandleResetFailed(UserResetInfo info)
        {
            // Ends any hold, so no parked packet is replayed after leaving.
            CancelPosStateHold();
            BlockEvent.Trigger(BlockEventType.HideBlock);
            FightMatchCharacterEvent.Trigger(FightMatchCharacterEventType.HideLoading);
            AuthLoadingEvent.Trigger(AuthLoadingEventType.HideCanvas);
            // Both lobby paths are called with false, and then the room is left.
            ReconnectComment.BetweenRoundsEndedBackToLobby(false);
            ReconnectComment.BattleEndedBackToLobby(false);
            GameEvent.Trigger(GameEventType.QuitRoom);
        }

        // 只有群組賽/社團賽、未登出未回大廳、非教學且仍在戰鬥畫面時才等待下一回合
        static bool ShouldWaitNextRound(int matchType)
        {
            // Only GroupMatch and ClubRaceGroup go on to the remaining checks.
            switch (matchType)
            {
                case (int)CardGameTypeEnum.GroupMatch:
                case (int)CardGameTypeEnum.ClubRaceGroup:
                    break;
                default:
                    return false;
            }

            if (CacheData.Inst.IsLogOut || CacheData.Inst.GoLobby)
                return false;

            if (TutorialData.Inst.IsTutorial || CacheData.Inst.TutorialPart2Status != 0)
                return false;

            // Waiting also requires the current screen to be the battle.
            return CacheData.Inst.GetNowPosition() == NowPosition.Game;
        }

        // 連線正常累計逾 15 秒仍未進下一回合就回大廳
        // 倒數只在連線正常時前進，斷線時歸零重算。
        static async UniTaskVoid WaitNextRoundAsync(int seq)
        {
            // 快照目前對局資料；有變動代表下一回合已到達
            var match = CacheData.Inst.RoomNormalMatch;
            // References are compared, not contents: any reassignment of these three objects
            // counts as new round data and ends the wait.
            var init = GameData.Inst.TableInitInfo;
            var finish = GameData.Inst.TableFinishInfo;
            float onlineElapsed = 0f;

            while (true)
            {
                // The half-second steps ignore time scale, so slowed or paused game time does not
                // stretch the wait.
                await UniTask.Delay(
                    TimeSpan.FromSeconds(RoundEndWaitStepSec),
                    ignoreTimeScale: true,
                    delayTiming: PlayerLoopTiming.Update);

                if (seq != _roundEndWaitSeq)
                    return;

                if (CacheData.Inst.IsLogOut)
                    return;

                if (match != CacheData.Inst.RoomNormalMatch
                    || init != GameData.Inst.TableInitInfo
                    || finish != GameData.Inst.TableFinishInfo)
                    return;

                // Any disconnection resets the counter. For example, 10 connected seconds followed
                // by a drop still need 15 more connected seconds afterwards.
                if (!MonoSingleton<WebSocketService>.Inst.IsConnectWs
                    || !MonoSingleton<WebSocketService>.Inst.IsOpen)
                {
                    onlineElapsed = 0f;
                    continue;
                }

                onlineElapsed += RoundEndWaitStepSec;
                if (onlineElapsed >= RoundEndWaitLimitSec)
                    break;
            }

            // 逾時回大廳
            if (ReconnectComment.IsBetweenRounds())
            {
                ReconnectComment.BetweenRoundsEndedBackToLobby(true);
            }
            else
            {
                ReconnectComment.BattleEndedBackToLobby(true);
            }
        }

        static bool IsBetweenRoundsTableState(string tableState)
        {
            // Table states treated as between rounds when a between-rounds reconnect is detected.
            return tableState == "TableRoundEnd"
                || tableState == "TableWaittingSingle"
                || tableState == "TableWaittingGroup"
                || tableState == "TableWaittingCRG"
                || tableState == "TableAnimationGroup";
        }

        // 從回合間重連恢復到戰鬥畫面
        static void ResumeRoundFromBetweenRounds()
        {
            // The match character screen is closed only if it is the current position.
            if (CacheData.Inst.GetNowPosition() == NowPosition.MatchFight)
            {
                FightMatchCharacterEvent.Trigger(FightMatchCharacterEventType.CloseFightMatchCharacter, 0, false, false, false, 0);
            }

            CacheData.Inst.SetNowPosition(NowPosition.Game);
        }
    }

    /// <summary>
    /// Deserialized reset snapshot; several fields, such as Now and the Fake values, are not read
    /// by this handler.
    /// </summary>
    [Serializable]
    public class UserResetInfo
    {
        public int e;
        public int MatchType;
        public TableInit TableInit;
        public TableBuff TableBuff;
        public Utility.TableBoardstateInfo TableBoardstate;
        public TablePosState TablePosstate;
        public TableFight TableFight;
        public Utility.TableOverTimeInfo TableOverTime;
        public TableCardInfoPause TableCardInfoPause;
        public RoomNormalMatch RoomNormalMatch;
        public RoomGroupMatch RoomGroupMatch;
        public RoomGroupMatch RoomCRG;
        public TableAnimation TableAnimation;
        //server測試用
        public long Now;
        public string TableState;
        public string SeatState;
        public bool Fake;
        public long FakeNow;
        public long FakeEndTime;
        public int FakePacketIndex;
        public string FakeTimer;
        public string FakeTM;
        public int SceneID;
        public bool AutoFight;
        public long AutoFightID;
        public long ClubDayBossID;
        public long ClubWeekBossID;
        public string s = "";
        public string ErrString = "";
    }
}
