/*
 * A HUD for one side of a match. On TableInit or UserReset it takes its own and the opponent's
 * accounts from GameData and shows itself. It hides on QuitRoom and on creation, and hands
 * TableResult to ResetModule. IsUser decides which player counts as "self", which lets the enemy
 * subclass reuse this logic.
 */
using QUAMEDOR;
using Utility;
using Utility.Singleton;

namespace GameCharacter
{
    /// <summary>
    /// 我方角色 HUD：顯示 GameData.UserPlayerData；敵方放的傷害、自己放的回復
    /// </summary>
    public class CanvasCharacterUser : CanvasCharacter
    {
        /// <summary>
        /// The enemy subclass overrides this to false, which swaps the self and opponent players
        /// below.
        /// </summary>
        protected virtual bool IsUser => true;

        protected override void InitializeData()
        {
            base.InitializeData();
            // The HUD stays hidden until a table is initialised.
            HideCanvas();
        }

        public override void OnEventTrigger(GameEvent events)
        {
            switch (events.Type)
            {
                case GameEventType.TableInit:
                case GameEventType.UserReset:
                    var data = Singleton<GameData>.Inst;
                    // With IsUser false, self is the enemy player and opponent is the user.
                    Player self = IsUser ? data.UserPlayerData : data.EnemyPlayerData;
                    Player opponent = IsUser ? data.EnemyPlayerData : data.UserPlayerData;
                    SetAccounts(self.Account, opponent.Account);
                    ShowCanvas();
                    break;
                case GameEventType.QuitRoom:
                    HideCanvas();
                    break;
                case GameEventType.TableResult:
                    // 結算畫面前：收回總傷害與飄字、重置能量條，血量歸零的一方顯示死亡
                    ResetModule(events.TableResult);
                    break;
            }
            // The base class still handles every event type, including the ones handled above.
            base.OnEventTrigger(events);
        }

        /// <summary>
        /// 本 HUD 的帳號與對手帳號
        /// </summary>
        private void SetAccounts(string account, string opponent)
        {
            // Null accounts become empty strings.
            Account = account ?? "";
            ReleaseAccountDamage = opponent ?? "";
            ReleaseAccountIncrease = Account;
        }
    }
}
