/*
 * Handles a ranked table result. If the local player is among the players, it raises the
 * TableResult game event and vibrates on an HP-zero ending. After one second it triggers the table
 * result event, unless the battle scope was cancelled or the record was reset in the meantime.
 */
using Cysharp.Threading.Tasks;
using QUAMEDOR;

namespace Utility
{
    public class ResultRankModule
    {
        private const int TableResultDelayMs  = 1000;
        private const float VibrationDuration = 0.5f;
        private const int VibrationSize = 20;

        public void Module(TableResult info)
        {
            foreach (var player in info.Players)
            {
                if (player.Account != Singleton.Singleton<GameData>.Inst.UserPlayerData.Account)
                {
                    continue;
                }

                GameEvent.Trigger(GameEventType.TableResult, QuitRoomType.Null, null, null, null, tableResult: info);
                WaitQualifyAsync(info, RecordEvent.ResetVersion).Forget();
                return;
            }
        }

        private async UniTask WaitQualifyAsync(TableResult info, int resetVersion)
        {
            if (TableResultComment.IsHpZeroEnd(info))
            {
                VibrationEvent.Trigger(VibrationEventType.CustomVibration, VibrationDuration, VibrationSize);
            }
            // SuppressCancellationThrow returns true instead of throwing when BattleScope.Token is
            // cancelled, so a cancellation and a changed ResetVersion both end the wait silently.
            if (await UniTask.Delay(TableResultDelayMs, cancellationToken: BattleScope.Token).SuppressCancellationThrow() ||
                resetVersion != RecordEvent.ResetVersion)
            {
                return;
            }
            TableEvent.Trigger(TableEventType.TableResult, 0d, info.Players);
        }
    }
}
