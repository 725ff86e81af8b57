/*
 * Handles a PvE table result. It always raises the TableResult game event and sends the players to
 * the result canvas; then, while rounds remain, it asks the battle plot to check its end condition
 * if the local player did not lose.
 */
using QUAMEDOR;

namespace Utility
{
    public class ResultPveModule
    {
        private const int ResultTypeDefeat  = 0;
        
        public void Module(TableResult info)
        {
            GameEvent.Trigger(GameEventType.TableResult, QuitRoomType.Null, null, null, null, tableResult: info);
            CanvasResultDataEvent.Trigger(CanvasResultDataEventType.TableResultSetData, info.Players);
            
            // For example, at round 3 of 3 the method ends here.
            if (info.CurRoundCount >= info.MaxRoundCount)
                return;
            
            foreach (var player in info.Players)
            {
                if (player.Account != Singleton.Singleton<GameData>.Inst.UserPlayerData.Account) 
                    continue;
                
                if (player.ResultType != ResultTypeDefeat)
                {
                    BattlePlotEvent.Trigger(BattlePlotEventType.CheckEndCondition, null, 0, 0, null, null, null, null);
                    return;
                }
            }
        }
    }
}
