/*
 * Turns a table result into the local player's result screen. Module picks one of six result
 * canvases from the player's result type and whether the match is a friend PK; once the canvas is
 * cloned, it raises the TableResult game event and starts a timed follow-up. The follow-up
 * vibrates on an HP-zero ending, waits 1 s, triggers the table result event, waits 3 s more, then
 * shows the pass ticket tip and hands the players to the result canvas. It stops early when a
 * QuitRoom event arrives or when RecordEvent.ResetVersion has changed since Module ran.
 */
using Cysharp.Threading.Tasks;
using QUAMEDOR;
using Utility.Localization;
using Utility.Event;
using Utility.Singleton;

namespace Utility
{
    public class ResultModule : IEventListener<GameEvent>
    {
        private const int ResultTypeDefeat  = 0;
        private const int ResultTypeVictory = 1;
        private const int ResultTypeTie     = 2;
        private const int TableResultDelayMs = 1000;
        private const int UserQuitDelayMs    = 3000;
        private const float VibrationDuration = 0.5f;
        private const int VibrationSize = 20;
        private const string LocalizationKeyPassTicketFull = "8370";
        private const float PassTicketBonusThreshold = 1f;
        public const int AgainGameScoreThreshold = 70;

        private bool _isQuitRoom;
    
        public void Module(TableResult info)
        {
            var isFriendPK = Singleton<GameData>.Inst.IsFriendPK;
            // Captured now so callbacks that run later can tell whether the record was reset in
            // the meantime; IsRecordReset compares it with the current value.
            var resetVersion = RecordEvent.ResetVersion;
            foreach (var player in info.Players)
            {
                if (player.Account != Singleton<GameData>.Inst.UserPlayerData.Account) 
                    continue;
                // Result types other than 0, 1 and 2 match no case, and nothing is cloned.
                switch (player.ResultType)
                {
                    case ResultTypeDefeat:
                        if (isFriendPK)
                        {
                            Singleton<GameCreate>.Inst.CloneFriendPKDefeat(() => OnResultCanvasCloned(info,resetVersion));
                        }
                        else
                        {
                            Singleton<GameCreate>.Inst.CloneDefeat(() => OnResultCanvasCloned(info, resetVersion));
                        }
                        break;

                    case ResultTypeVictory:
                        if (isFriendPK)
                        {
                            Singleton<GameCreate>.Inst.CloneFriendPKVictory(() => OnResultCanvasCloned(info, resetVersion));
                        }
                        else
                        {
                            Singleton<GameCreate>.Inst.CloneVictory(() => OnResultCanvasCloned(info, resetVersion));
                        }
                        break;

                    case ResultTypeTie:
                        if (isFriendPK)
                        {
                            Singleton<GameCreate>.Inst.CloneFriendPKTie(() => OnResultCanvasCloned(info, resetVersion));
                        }
                        else
                        {
                            Singleton<GameCreate>.Inst.CloneTie(() => OnResultCanvasCloned(info, resetVersion));
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Only QuitRoom matters here, and WaitAsync reads the flag after each delay. This listener
        /// is subscribed only while WaitAsync is waiting.
        /// </summary>
        public void OnEventTrigger(GameEvent events)
        {
            if (events.Type == GameEventType.QuitRoom)
            {
                _isQuitRoom = true;
            }
        }
        private void OnResultCanvasCloned(TableResult info, int resetVersion)
        {
            if (IsRecordReset(resetVersion))
            {
                return;
            }

            GameEvent.Trigger(GameEventType.TableResult, QuitRoomType.Null, null, null, null, tableResult: info);
            WaitAsync(info, resetVersion).Forget();
        }
        
        private static bool IsRecordReset(int resetVersion)
            => resetVersion != RecordEvent.ResetVersion;

        private async UniTask WaitAsync(TableResult info, int resetVersion)
        {
            var players = info.Players;
            CheckAndVibrate(info);
            
            // The flag is cleared before subscribing so that a quit from an earlier result does
            // not cancel this one. The finally block unsubscribes on every exit, including the
            // early returns.
            _isQuitRoom = false;
            EventMGR.Subscribe<GameEvent>(this);
            try
            {
                await UniTask.Delay(TableResultDelayMs);
                // Checked after each delay, since the player may have left or the record may have
                // been reset while waiting.
                if (_isQuitRoom || IsRecordReset(resetVersion))
                {
                    return;
                }

                TableEvent.Trigger(TableEventType.TableResult, 0d, players);
                await UniTask.Delay(UserQuitDelayMs);
                if (_isQuitRoom || IsRecordReset(resetVersion))
                {
                    return;
                }
            }
            finally
            {
                EventMGR.UnSubscribe<GameEvent>(this);
            }

            foreach (var player in players)
            {
                if (player.Account != Singleton<GameData>.Inst.UserPlayerData.Account)
                {
                    continue;
                }

                // The pass ticket tip is skipped while EnterRecord is set, but the season
                // settlement notice runs either way.
                if (!Singleton<CacheData>.Inst.EnterRecord)
                {
                    TriggerPassTicketTip(player);
                }
                SeasonSettlementBuffer.OnResultShown();
            }
            CanvasResultDataEvent.Trigger(CanvasResultDataEventType.TableResultSetData, players);
            var gameType = Singleton<CacheData>.Inst.GetCardGameType();
            // Game types 2 and 3 also get ShowCanvasTest after the data is set.
            if (gameType is 2 or 3)
            {
                CanvasResultDataEvent.Trigger(CanvasResultDataEventType.ShowCanvasTest);    
            }
        }

        private void CheckAndVibrate(TableResult info)
        {
            if (TableResultComment.IsHpZeroEnd(info))
            {
                VibrationEvent.Trigger(VibrationEventType.CustomVibration, VibrationDuration, VibrationSize);
            }
        }

        private void TriggerPassTicketTip(Player player)
        {
            var ticket = player.FindNormalPassTicket();
            if (ticket == null)
            {
                return;
            }

            // Only a multiplier above 1 counts as a bonus: 1.5 gives 1.5, while 1.0 or 0.8 give 0.
            var bonus = ticket.ExpUpStateValue > PassTicketBonusThreshold ? ticket.ExpUpStateValue : 0f;

            // Once the daily cap is reached, the tip shows a localized text, or an empty string if
            // the lookup returns null. Otherwise it shows progress, such as 30/100 for 30 gained
            // of a 100 cap.
            if (ticket.ExpGained >= ticket.ExpDailyMax)
            {
                Singleton<BaseCreate>.Inst.CloneFastTip(() =>
                {
                    // The level is read when the tip's callback runs, not when this method is
                    // called.
                    var preLv = ticket.ExpLv;
                    FastTipEvent.Trigger(FastTipEventType.PassTicket,
                        MonoSingleton<LocalizationMGR>.Inst.GetLocalizedString(LocalizationKeyPassTicketFull) ?? "",
                        preLv, bonus);
                });
            }
            else
            {
                Singleton<BaseCreate>.Inst.CloneFastTip(() =>
                {
                    var preLv = ticket.ExpLv;
                    FastTipEvent.Trigger(FastTipEventType.PassTicket, $"{ticket.ExpGained}/{ticket.ExpDailyMax}", preLv, bonus);
                });
            }
        }
    }
}
