/*
 * Server play-mode numbers; the explicit values must match the server's codes.
 */
namespace Utility
{
    /// <summary>
    /// 伺服器的對戰模式編號（CacheData 的 CardGameType）。
    /// </summary>
    public static class Ixveto_CardGameEnum
    {
        public enum ECardGame
        {
            PlayMode_ClubBossMatch = 6,
            PlayMode_ClubWeekBossMatch = 7,
        }
    }
}
