namespace QUAMEDOR
{
    /// <summary>
    /// table|result 結算
    /// </summary>
    public class TableResultComment
    {
        /// <summary>
        /// 玩家在結算時血量歸零（陣亡）
        /// </summary>
        public static bool IsHpZeroDead(TableResult tableResult, Player player)
        {
            return tableResult != null && player != null && player.HP <= 0;
        }
    }
}
