namespace Utility
{
    /// <summary>
    /// 大廳背景：積分版（與 LobbyBackgroundRankActor 擇一播放，播放方式相同）
    /// </summary>
    public class LobbyBackgroundScoreActor : LobbyBackgroundRankActor
    {
    }
}
