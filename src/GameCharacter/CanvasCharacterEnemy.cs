namespace GameCharacter
{
    /// <summary>
    /// 敵方角色 HUD：顯示 GameData.EnemyPlayerData；我方放的傷害、敵方自己放的回復
    /// </summary>
    public class CanvasCharacterEnemy : CanvasCharacterUser
    {
        protected override bool IsUser => false;
    }
}
